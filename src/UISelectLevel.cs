/*
 * Screen for choosing a big level. Each time it is shown, init closes the unlock popup and fills
 * every level item with its star total, lock badge and "New" marker. Clicking an unlocked level
 * stores it in XGlobal.curBigLv and asks for the match list after the hide finishes. Clicking a
 * locked level remembers it in CurSelectBigLevel and opens the unlock popup. onUnlock then spends
 * gold or diamonds, saves the unlock and refreshes counters, or opens the shop when the player
 * cannot pay.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UISelectLevel : BaseUI
{
    public List<Transform> levelItems;
	//已解锁大关
	public GameObject unlockedBigLevel;
	//开启新大关需要星数量
	public Text NumStartNeed;
	//解锁大关锁需要钻石
	public Text LockNeedDiamond;

	#region ui override
    public override void show(System.Action showCompleteEvent = null, object data = null)
    {
        base.show(showCompleteEvent, data);
        
        init();
    }

    public override void hide(System.Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);
    }
    #endregion ui override

    #region button handle
	public void onClickLevelBtn(int levelId)
    {
        if (LocalDB.isBigLevelUnlocked(levelId))
        {
			XGlobal.curBigLv = levelId;
			// The match selection message is sent from the hide callback, so it follows the end of
			// the hide.
			hide(() => {
				//open match select
				MsgFacade.sendMsg(MsgFacade.MsgType.ShowSelectMatch);
			});
		}
		else
		{
			// onUnlock reads this later, so the popup must be opened through a locked-level click
			// first.
			CurSelectBigLevel = levelId;
			InitUnlockBigLevelData();
		}
	}

	//当前正在选择的大关
	private int CurSelectBigLevel;
	#endregion button handle
	void init() {
		onClose();

		XGameConfigs.MatchLevel[] matchLevels = XGameConfigs.instance.matchLevels;
		int len = matchLevels.Length;
		Transform curLevelIns = null;
		bool unlockState = false;
		int curLv = LocalDB.getCurMaxBigLv();
        // Items beyond the configured level count are left unchanged.
        for (int i = levelItems.Count - 1; i >= 0; i--) {
            if (i < len) {
                curLevelIns = levelItems[i];
                // Shows earned stars against three per match; for example, 5 matches gives "x/15".
                curLevelIns.Find("AllStar/Text").GetComponent<Text>().text = LocalDB.getBigLevelStar(i) + "/" + (matchLevels[i].matches.Length * 3);
                unlockState = LocalDB.isBigLevelUnlocked(i);
                curLevelIns.Find("UnlockStar").gameObject.SetActive(!unlockState);
                curLevelIns.Find("UnlockStar/Text").GetComponent<Text>().text = matchLevels[i].unlockStarNum.ToString();
                // && binds tighter than ||, so "New" shows for the highest unlocked level, or for
                // any unlocked level whose stars are not all collected.
                curLevelIns.Find("New").gameObject.SetActive(i == curLv || LocalDB.getBigLevelStar(i) < XGameConfigs.instance.matchLevels[i].matches.Length * 3 && LocalDB.isBigLevelUnlocked(i));
            }
        }
	}

	public override void HideAnimationEnd()
	{
		base.HideAnimationEnd();
	}

	public void onUnlock()
	{
		XGameConfigs.MatchLevel matchLevel = XGameConfigs.instance.matchLevels[CurSelectBigLevel];
		bool canUnlock = false;
		switch(matchLevel.unlockPrice.priceType) {
		case XGameConfigs.PriceType.Gold:
            // The price is truncated to int for both the check and the deduction.
            if (LocalDB.gold >= (int)matchLevel.unlockPrice.price) {
				canUnlock = true;
                LocalDB.updateGold(-(int)matchLevel.unlockPrice.price);
            }
			break;
		case XGameConfigs.PriceType.Diamond:
            if (LocalDB.diamond >= (int)matchLevel.unlockPrice.price) {
				canUnlock = true;
                LocalDB.updateDiamond(-(int)matchLevel.unlockPrice.price);
            }
			break;
		// Money leaves canUnlock false, so this path opens the shop dialog.
		case XGameConfigs.PriceType.Money:
			break;
		}
		
		if (canUnlock) {
			LocalDB.updateBigLevelUnlocked(CurSelectBigLevel, true);
			// Both the unlocked flag and the force-unlocked flag are saved for the level.
			LocalDB.updateBigLevelForceUnlocked(CurSelectBigLevel, true);
			MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
			onClose();
			
			// Only the lock badge is hidden here; star totals and "New" markers keep their values
			// until init runs again.
			levelItems[CurSelectBigLevel].Find("UnlockStar").gameObject.SetActive(false);
		}
		else
		{
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
		}
	}


	public void onClose() {
		unlockedBigLevel.SetActive(false);
	}

	void showUnlock() {
		unlockedBigLevel.SetActive(true);
	}

    void InitUnlockBigLevelData() {
		XGameConfigs.MatchLevel matchLevel = XGameConfigs.instance.matchLevels[CurSelectBigLevel];
		// Shows the integer price in the diamond label whatever the price type is.
		LockNeedDiamond.text = ((int)matchLevel.unlockPrice.price).ToString();
		NumStartNeed.text = matchLevel.unlockStarNum.ToString();

		showUnlock();
    }
}
