/*
 * Shop popup with three tabs (diamond packs and free rewards, VIP levels, car gifts), each shown
 * or hidden by its toggle. Button clicks go through commonClick by object name. Some items are
 * paid for with diamonds directly in LocalDB, others are handed to XGlobal.DoBilling or the
 * free-reward calls, and diamond purchases broadcast UpdateNums through MsgFacade. The VIP tab
 * pages through five items cached on first show, and the car gift tab removes buttons whose gift
 * state in LocalDB is false.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShopDlg : BasePopupUI {

    public enum ShopTabState {
        None,
        Diamond,
        Vip,
        CarGift,
    }

    public Toggle diamondTg;
    public Toggle vipTg;
    public Toggle carGiftTg;

    public Transform diamondContent;
    public Transform vipContent;
    public Transform carGiftContent;

    public GameObject vipLeftBtn;
    public GameObject vipRightBtn;
    public Text vipOldPriceTxt;
    public Text vipNewPriceTxt;
    public Text vipExtraGetDiamondTxt;
    public Text curVipLvTxt;

    /// <summary>
    /// Index into vipItems of the page on screen, 0 to 4; onVipTab sets it to -1 before choosing a
    /// page.
    /// </summary>
    private int curVipPage = 0;
    private GameObject[] vipItems;
    private Text cardVipLvTxt;

    /// <summary>
    /// Seconds left before the free gold and free diamond rewards are due, recomputed in
    /// onDiamondTab.
    /// </summary>
    private float goldRemainTime = 0;
    private float diamondRemainTime = 0;
    private bool diamondCounting = false;

    void Update () {
    }

    public override void show(System.Action showCompleteEvent = null, object data = null)
    {
        base.show(showCompleteEvent, data);

        // The five VIP items and the card label are looked up once and cached; later shows reuse
        // them, and updateVipPage needs them, so show must run before any VIP paging.
        if (vipItems == null) {

            vipItems = new GameObject[5];
            for (int i = 0; i < 5; ++i) {
                // Children BG/Vip1 to BG/Vip5 fill indices 0 to 4, and each title is set to VIP1
                // to VIP5 to match.
                vipItems[i] = vipContent.Find("BG/Vip" + (i + 1)).gameObject;
                vipItems[i].transform.Find("Title").GetComponent<Text>().text = "VIP" + (i + 1);
            }
            cardVipLvTxt = vipContent.Find("Card/VipLv").GetComponent<Text>();
        }
    }

    public override void ShowAnimationEnd()
    {
        base.ShowAnimationEnd();
    }

    public override void hide(System.Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);
    }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();
    }

    public void setShopTab (ShopTabState state) {
        // foce to refresh content.
        carGiftTg.isOn = true;
        vipTg.isOn = true;
        diamondTg.isOn = true;

        // After the forced pass the requested tab's toggle is set on again; None leaves the result
        // of the forced pass, where the diamond toggle was set last.
        switch (state) {
        case ShopTabState.Diamond:
            diamondTg.isOn = true;
            break;
        case ShopTabState.Vip:
            vipTg.isOn = true;
            break;
        case ShopTabState.CarGift:
            carGiftTg.isOn = true;
            break;
        default :
            break;
        }
    }

    public void commonClick (GameObject btn) {
        var name = btn.name;
        switch (name) {
            case "Box 1":
                // Diamond-to-gold exchanges run locally: Box 1 spends 5 diamonds for 2500 gold and
                // Box 5 spends 50 for 25000. With too few diamonds nothing happens.
                if (LocalDB.diamond >= 5f) {
                    LocalDB.updateDiamond(-5f);
                    LocalDB.updateGold(2500f);
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null);
                }
                break;
            case "Box 2":
                // Other boxes and some cars pass a fixed id to XGlobal.DoBilling; the id is not
                // the box number, for example Box 6 sends 4.
                XGlobal.DoBilling(1);
                break;
            case "Box 3":
                XGlobal.DoBilling(2);
                break;
            case "Box 4":
                XGlobal.DoBilling(3);
                break;
            case "Box 5":
                if (LocalDB.diamond >= 50f) {
                    LocalDB.updateDiamond(-50f);
                    LocalDB.updateGold(25000f);
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null);
                }
                break;
            case "Box 6":
                XGlobal.DoBilling(4);
                break;
            case "Box 7":
                XGlobal.DoBilling(5);
                break;
            case "Box 8":
                XGlobal.DoBilling(6);
                break;
                
            // Arrows step one page; updateVipPage hides the left arrow on page 0 and the right on
            // page 4.
            case "Btn-ArrowL":
                updateVipPage(curVipPage - 1);
                break;
            case "Btn-ArrowR":
                updateVipPage(curVipPage + 1);
                break;
            case "VipBuy":
                // Each VIP purchase costs 220 diamonds and raises the level by one; without enough
                // diamonds the diamond toggle is turned on instead.
                if (LocalDB.diamond >= 220f) {
                    LocalDB.updateDiamond(-220f);
                    LocalDB.updateVipLevel(LocalDB.vipLv + 1);
                    buyVipSuccess();
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null);
                } else {
                    diamondTg.isOn = true;
                }
                break;
                
            case "Car1":
                XGlobal.DoBilling(7);
                break;
            case "Car2":
                XGlobal.DoBilling(8);
                break;
            case "Car3":
                // Car3 and Car4 are bought with 999 and 1999 diamonds and report PaySuccess with
                // 11 or 12; when diamonds are short, setShopTab switches to the diamond tab.
                if (LocalDB.diamond >= 999f) {
                    LocalDB.updateDiamond(-999f);
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null);
                    MsgFacade.sendMsg(MsgFacade.MsgType.PaySuccess, 11);
                } else {
                    setShopTab(ShopTabState.Diamond);
                }
                break;
            case "Car4":
                if (LocalDB.diamond >= 1999f) {
                    LocalDB.updateDiamond(-1999f);
                    MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums, null);
                    MsgFacade.sendMsg(MsgFacade.MsgType.PaySuccess, 12);
                } else {
                    setShopTab(ShopTabState.Diamond);
                }
                break;
            case "Car5":
                XGlobal.DoBilling(13);
                break;
                
            case "WatchGold":
                XGlobal.getFreeGold();
                break;
            case "WatchDia":
                XGlobal.getFreeDiamond();
                break;
            default:
                break;
        }
    }

    public void onDiamondTab (bool state) {
        diamondContent.gameObject.SetActive(state);

        if (LocalDB.freeCoinCount < 99999) {
            // Seconds since 1970 in local time: DateTime ticks are 100 ns, so dividing the tick
            // difference by 10,000,000 gives whole seconds.
            var now = (DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000;
            float delta = now - LocalDB.getFreeCoinStartTime();
            // Free gold is due 120 seconds after its stored start time. If it started 30 seconds
            // ago, 90 remain and false is passed; at 120 or more, true is passed.
            goldRemainTime = 120f - delta;
            if (goldRemainTime > 0) {
                updateFreeCoinState(false);
            } else {
                updateFreeCoinState(true);
            }
        }

        if (LocalDB.freeCoinCount < 99999) {
            var now = (DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000;
            float delta = now - LocalDB.getFreeDiamondStartTime();
            // Free diamonds use a 240-second wait from their own start time, so 100 seconds after
            // starting 140 remain.
            diamondRemainTime = 240f - delta;
            if (diamondRemainTime > 0) {
                updateFreeDiamondState(false);
            } else {
                updateFreeDiamondState(true);
            }
        }
    }

    public void onVipTab (bool state) {
        vipContent.gameObject.SetActive(state);

        if (state) {
            // Starting from -1 makes a player with no VIP level open on page 0; with vipLv 2 the
            // page shown is index 2, the VIP3 item.
            curVipPage = -1;
            if (LocalDB.vipLv > 0) {
                updateVipPage(LocalDB.vipLv);
            } else {
                updateVipPage(curVipPage + 1);
            }
        }
    }

    public void onCarGiftTab (bool state) {
        carGiftContent.gameObject.SetActive(state);

        if (state) {
            checkCarGiftState();
        }
    }

    private void updateVipPage (int page) {
        // The buy button is hidden from VIP level 4, the index of the last of the five items.
        if (LocalDB.vipLv >= 4) {
            vipContent.Find("BG/Btn").gameObject.SetActive(false);
        } else {
            vipContent.Find("BG/Btn").gameObject.SetActive(true);
        }


        // Only the item at page is shown; a page outside 0 to 4 hides all of them.
        for (int i = vipItems.Length - 1; i >= 0; --i) {
            if (i == page) {
                vipItems[i].SetActive(true);
            } else {
                vipItems[i].SetActive(false);
            }
        }
        // The label shows vipLv + 1 (vipLv 2 shows 3), and the card copies the same text.
        curVipLvTxt.text = (LocalDB.vipLv + 1).ToString();
        curVipLvTxt.gameObject.SetActive(LocalDB.vipLv >= 0);
        cardVipLvTxt.text = curVipLvTxt.text;

        vipLeftBtn.SetActive(page != 0);
        vipRightBtn.SetActive(page != vipItems.Length - 1);

        curVipPage = page;
    }

    public void buyVipSuccess () {
        // Moves to the page matching vipLv after a purchase has raised it.
        updateVipPage(LocalDB.vipLv);
    }

    public void checkCarGiftState () {
        var content = carGiftContent.Find("MatchList/Content");
        Transform btn = null;

        // Gift indices 0 to 4 map to buttons Car1 to Car5, and a false state destroys that button.
        // Once it is gone Find returns null, so the checks let this run each time the tab opens.
        if (!LocalDB.getCarGiftState(0)) {
            btn = content.Find("Car1");
            if (btn != null) {
                GameObject.Destroy(btn.gameObject);
            }
        } 
        if (!LocalDB.getCarGiftState(1)) {
            btn = content.Find("Car2");
            if (btn != null) {
                GameObject.Destroy(btn.gameObject);
            }
        } 
        if (!LocalDB.getCarGiftState(2)) {
            btn = content.Find("Car3");
            if (btn != null) {
                GameObject.Destroy(btn.gameObject);
            }
        } 
        if (!LocalDB.getCarGiftState(3)) {
            btn = content.Find("Car4");
            if (btn != null) {
                GameObject.Destroy(btn.gameObject);
            }
        } 
        if (!LocalDB.getCarGiftState(4)) {
            btn = content.Find("Car5");
            if (btn != null) {
                GameObject.Destroy(btn.gameObject);
            }
        } 
    }

    private void updateFreeCoinState (bool state) {

    }

    private void updateFreeDiamondState (bool state) {

    }

    public void getFreeMoneySuccess () {
        // Timers are refreshed only while the diamond tab's toggle is on.
        if (diamondTg.isOn) {
            onDiamondTab(true);
        }
    }
}
