/*
 * Main menu that blocks Start until extra data has been fetched. show sets isDelay and the wait
 * mask from LocalDB.extraDataGetted. The GetExtraDataSuccess message, received through MsgFacade
 * registration, clears isDelay and refreshes the mask. onStart then hides the menu and opens
 * either the guide or the garage.
 */
using UnityEngine;

/// <summary>
/// Main menu.
/// </summary>
public class UIMainMenu : BaseUI, MsgMediator
{
    void Awake() {
        // Registers with MsgFacade so handleMsg receives messages; removeMsgListener undoes this.
        MsgFacade.registorMediator(this);
    }

    // --- 用户界面 ---
    public override void show(System.Action showCompleteEvent = null, object data = null)
    {
        base.show(showCompleteEvent, data);
        RiseSdk.Instance.CloseBanner();
        // While the extra data is missing, onStart ignores taps and the sibling WaitMask covers
        // the menu.
        isDelay = !LocalDB.extraDataGetted;
        transform.parent.Find("WaitMask").gameObject.SetActive(!LocalDB.extraDataGetted);
    }

    public override void hide(System.Action hideCompleteEvent = null) { base.hide(hideCompleteEvent); }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();
    }

    public void handleMsg(MsgFacade.MsgType msgId, object body, System.Action action)
    {
        if (msgId == MsgFacade.MsgType.GetExtraDataSuccess)
        {
            // isDelay is cleared unconditionally, but the mask still follows the stored flag.
            isDelay = false;
            transform.parent.Find("WaitMask").gameObject.SetActive(!LocalDB.extraDataGetted);
        }
    }

    public void removeMsgListener()
    {
        MsgFacade.removeMediator(this);
    }

    // --- 按钮响应 ---
    /// <summary>
    /// 着陆界面  退出
    /// </summary>
    public void onBack() {

        // Saves local data before the platform exit call.
        LocalDB.save();
        RiseSdk.Instance.OnExit();
    }

    /// <summary>
    /// 着陆界面  打开Garage界面
    /// </summary>
    public void onStart() {
        if (isDelay)
        {
            return;
        }

        hide();

        // While the forced guide is pending it replaces the garage as the next screen.
        if (LocalDB.hasForceGuide)
        {
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowGuideScene);
        }
        else
        {
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowGarage);
        }
    }

    public void onSetting() { MsgFacade.sendMsg(MsgFacade.MsgType.ShowSettingDlg); }
}
