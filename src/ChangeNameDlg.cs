// The change name dialog: a plain popup.
public class ChangeNameDlg : BasePopupUI
{
}
