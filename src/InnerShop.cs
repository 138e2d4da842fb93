/*
 * Shop popup whose buttons all call commonClick, which dispatches on the clicked GameObject's
 * name. Box 1 and Box 5 trade diamonds for gold locally, the other boxes pass a numeric id to
 * XGlobal.DoBilling, and "Button" hides the popup. The show and hide overrides only forward to
 * BasePopupUI.
 */
using UnityEngine;
using System;

public class InnerShop : BasePopupUI
{
    public enum ShopTabState
    {
        None = 0,
        Diamond,
        Vip,
        CarGift,
    }

    public override void show(Action showCompleteEvent = null, object data = null)
    {
        base.show(showCompleteEvent, data);
    }

    //显示动画播放完
    public override void ShowAnimationEnd()
    {
        base.ShowAnimationEnd();
 
    }

    public override void hide(Action hideCompleteEvent = null)
    {

        base.hide(hideCompleteEvent);
    }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();

    }
    public void commonClick(GameObject btn)
    {
        // Matching is by exact object name, so renaming a button disconnects it, and unmatched
        // names do nothing.
        switch (btn.name)
        {
            case "Box 1":
                {
                    // Converts 5 diamonds into 2500 gold only when the balance covers it. A
                    // shortfall does nothing, and UpdateNums is sent only after both balances
                    // change.
                    if(LocalDB.diamond >= 5.0)
                    {
                        LocalDB.updateDiamond(-5);
                        LocalDB.updateGold(2500);
                        MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
                    }
                }
                break;
            case "Box 2":
                {
                    // Boxes 2-4 and 6-8 map to ids 1-6 in order, and no result is checked here.
                    XGlobal.DoBilling(1);
                }
                break;
            case "Box 3":
                {
                    XGlobal.DoBilling(2);
                }
                break;
            case "Box 4":
                {
                    XGlobal.DoBilling(3);
                }
                break;
            case "Box 5":
                {
                    // Ten times Box 1: 50 diamonds for 25000 gold.
                    if (LocalDB.diamond >= 50.0)
                    {
                        LocalDB.updateDiamond(-50);
                        LocalDB.updateGold(25000);
                        MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
                    }
                }
                break;
            case "Box 6":
                {
                    XGlobal.DoBilling(4);
                }
                break;
            case "Box 7":
                {
                    XGlobal.DoBilling(5);
                }
                break;
            case "Box 8":
                {
                    XGlobal.DoBilling(6);
                }
                break;
            case "Button":
                hide();
                break;
        }
    }

}
