// The car upgrade dialog of the race scene: a plain popup.
public class UpgradeCarDlg : BasePopupUI
{
}
