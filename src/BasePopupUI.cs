// Base of the popup dialogs: a BaseUI shown over the current screen.
public class BasePopupUI : BaseUI
{
}
