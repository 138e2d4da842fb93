/*
 * Shows in-game tip panels through a static entry point: showTip picks a panel by TipMode, unpacks
 * its untyped arguments, and does nothing until Awake has stored the instance. The modal panels
 * share one mask button, shown with them and hidden when they close, while the normal tip hides
 * itself after three seconds. Button handlers close panels and route to the shop, the rating call
 * or the suggestion panel, and onBack closes all of them at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipManager : MonoBehaviour {

    public enum TipMode {
        None,
        Normal,
        GetCar,
        PayPush,
        RatePush,
    }

    public Transform normalTip;
    public Transform getCarTip;
    public Transform payPushTip;
    public Transform ratePushTip;

    public Transform suggestion;

    public static TipManager instance;

    private GameObject maskBtn;

    void Awake () {
        instance = this;

        var trans = transform.Find("MaskBtn");
        if (trans != null) {
            maskBtn = trans.gameObject;
            maskBtn.SetActive(false);
        }

        // The component disables itself, but instance stays set, so the static showTip still
        // works.
        enabled = false;
    }

    public static void showTip (TipMode type, object obj, object obj2 = null) {
        if (instance == null) {
            return;
        }

        switch (type) {
        case TipMode.Normal:
            // The casts require obj to be a string for Normal and PayPush and an int for GetCar,
            // with obj2 as an optional car name.
            instance.setNormalTip(true, (string)obj);
            break;
        case TipMode.GetCar:
            instance.setGetCarTip(true, (int)obj, (string)obj2);
            break;
        case TipMode.PayPush:
            instance.setPayPushTip(true, (string)obj);
            break;
        case TipMode.RatePush:
            instance.setRatePushTip(true);
            break;
        default :
            break;
        }
    }

    private void setNormalTip (bool show, string content) {
        if (normalTip == null) {
            return;
        }
        Go.killAllTweensWithTarget(normalTip);
        // Deactivating first means a tip already on screen is re-enabled, so its on-enable
        // behaviour runs again for the new text.
        if (normalTip.gameObject.activeSelf) {
            normalTip.gameObject.SetActive(false);
        }
        normalTip.gameObject.SetActive(show);
        if (show && content != null) {
            normalTip.Find("Text").GetComponent<Text>().text = content;
            // A tween on the panel with an empty config serves as a 3-second timer whose
            // completion hides the tip.
            Go.to(normalTip, 3, new GoTweenConfig()).setOnCompleteHandler(c => { normalTip.gameObject.SetActive(false); });
        }
    }

    private void setGetCarTip (bool show, int carIdx, string carName = null) {
        if (getCarTip == null) {
            return;
        }
        if (maskBtn != null) {
            maskBtn.SetActive(show);
        }

        getCarTip.gameObject.SetActive(show);
        if (show) {
            // A non-empty car name overrides carIdx; an index below 0 leaves the panel's image and
            // text unchanged.
            if (!string.IsNullOrEmpty(carName)) {
                carIdx = XGlobal.instance.getCarIdxByName(carName);
            }
            if (carIdx >= 0) {
                getCarTip.Find("carkey/levels").GetComponent<Image>().sprite = XGlobal.instance.carRangeImg[(int)XGameConfigs.instance.cars[carIdx].carRangeId];
                getCarTip.Find("Image/Text").GetComponent<Text>().text  = XGlobal.instance.getCarNameByIdx(carIdx);
            }
        }
    }

    private void setPayPushTip (bool show, string content) {
        if (payPushTip == null) {
            return;
        }
        if (maskBtn != null) {
            maskBtn.SetActive(show);
        }
        payPushTip.gameObject.SetActive(show);
    }

    private void setRatePushTip (bool show) {
        if (ratePushTip == null) {
            return;
        }
        if (maskBtn != null) {
            maskBtn.SetActive(show);
        }
        ratePushTip.gameObject.SetActive(show);
    }

    public void onGetCarTipOk () {
        setGetCarTip(false, -1);
    }

    public void goToGetVip () {
        setPayPushTip(false, null);
        MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg, ShopDlg.ShopTabState.Vip);
    }

    public void goToRate () {
        setRatePushTip(false);
        LocalDB.updatePlayerRated(true);
        RiseSdk.Instance.Rate();
    }

    public void notGoRate () {
        setRatePushTip(false);
        LocalDB.updatePlayerRated(true);

        // Closing the rating panel hid the mask, so it is shown again for the suggestion panel.
        if (maskBtn != null) {
            maskBtn.SetActive(true);
        }
        suggestion.gameObject.SetActive(true);
    }

    public bool onBack () {
        // Visibility is read before everything is closed, so the result tells whether back had
        // anything to dismiss; the normal tip is not counted.
        var anyTipShown = getCarTip.gameObject.activeSelf || payPushTip.gameObject.activeSelf
            || ratePushTip.gameObject.activeSelf || suggestion.gameObject.activeSelf;

        setGetCarTip(false, -1);
        setPayPushTip(false, null);
        setRatePushTip(false);
        submitSuggestion(); // if no choice, close suggestion.
        return anyTipShown;
    }

    public void submitSuggestion () {
        if (maskBtn != null) {
            maskBtn.SetActive(false);
        }
        suggestion.gameObject.SetActive(false);
    }
}
