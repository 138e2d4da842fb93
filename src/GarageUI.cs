/*
 * Acts as the Garage's message mediator, routing MsgFacade messages to the dialogs it holds. It
 * registers itself in Awake and removes itself in OnDestroy, and it shows the main menu in Start.
 * handleMsg switches on the message type, passing the body to the dialog or cast to int where a
 * count is expected. Types it has no case for are dropped.
 */
using UnityEngine;

// The Garage scene's counterpart of GameUI: shows the main menu and routes the
// scene's messages to its dialogs. Messages for dialogs it does not hold end here.
public class GarageUI : MonoBehaviour, MsgMediator
{
	public UIMainMenu mainMenu;
	public SettingDlg settingDlg;
	public ShopDlg shopDlg;
	public LoginRewardDlg loginRewardDlg;
	public FreeCoinDlg freeCoinDlg;
	public MaintainTimerDlg maintainTimerDlg;

	void Awake ()
	{
		MsgFacade.registorMediator (this);
	}

	void Start ()
	{
		mainMenu.show ();
	}

	void OnDestroy ()
	{
		MsgFacade.removeMediator (this);
		mainMenu.removeMsgListener ();
	}

	public void handleMsg (MsgFacade.MsgType msgId, object body, System.Action action)
	{
		switch (msgId) {
		case MsgFacade.MsgType.ShowSettingDlg:
			settingDlg.show (action);
			break;
		case MsgFacade.MsgType.ShowShopDlg:
			shopDlg.show (action, body);
			// A null body means no tab. Any other body is cast to ShopTabState, and a body of
			// another type would throw here.
			shopDlg.setShopTab (body == null ? ShopDlg.ShopTabState.None : (ShopDlg.ShopTabState) body);
			break;
		case MsgFacade.MsgType.HideLoginRewardDlg:
			loginRewardDlg.hide (action);
			break;
		case MsgFacade.MsgType.GetFreeMoneySuccess:
			if (shopDlg.isShow) {
				shopDlg.getFreeMoneySuccess ();
			}
			if (freeCoinDlg.isShow) {
				freeCoinDlg.getFreeMoneySuccess ();
			}
			break;
		case MsgFacade.MsgType.GetFreeRepairSuccess:
			// The body must be a boxed int, or the cast throws.
			maintainTimerDlg.repairComplete ((int) body);
			break;
		case MsgFacade.MsgType.PaySuccess:
			XGlobal.paySuccess ((int) body);
			// After the payment is applied, UpdateNums is broadcast so that listeners can refresh
			// the displayed counts.
			MsgFacade.sendMsg (MsgFacade.MsgType.UpdateNums);
			if (shopDlg.isShow) {
				shopDlg.buyVipSuccess ();
				shopDlg.checkCarGiftState ();
			}
			break;
		case MsgFacade.MsgType.ShowGuideScene:
			// Event mode is switched off and the first sub-level of the first big level is
			// selected before the current match's scene is loaded.
			XGlobal.eventRacing = false;
			XGlobal.curBigLv = 0;
			XGlobal.curSubLv = 0;
			UILoading.LoadGameLevel (XGlobal.instance.curCfgMatch.scene);
			break;
		}
	}
}
