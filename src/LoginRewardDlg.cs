/*
 * Seven-day login reward popup driven by LocalDB. show picks the claim or continue button from
 * hasLoginReward, caches the seven day items once and redraws them. Claiming grants the rewardSet
 * entry for loginDay, swapping to the second reward if that day's car is already unlocked. It then
 * records per day whether the car was given, clears the pending flag and closes through a
 * HideLoginRewardDlg message. updateRewardState uses that record to show what past days paid out.
 */
using UnityEngine;
using System;

public class LoginRewardDlg : BasePopupUI
{
    public enum LoginRewardType
    {
        Gold = 0,
        Diamond,
        Car,
    }
    [Serializable]
    public class LoginRewardSet
    {
        public LoginRewardType reward1Type;
        public int reward1Num;
        public string rewardCarName;
        public LoginRewardType reward2Type;
        public int reward2Num;
    }
    /// <summary>
    /// Filled in the inspector, one entry per day at index loginDay - 1. updateRewardState reads
    /// indexes 0-6, so fewer than seven entries throw there.
    /// </summary>
    public LoginRewardSet[] rewardSet = new LoginRewardSet[7];


    private Transform[] rewardItems;

    public override void show(Action showCompleteEvent = null, object data = null)
    {
        transform.Find("Btn-Reward").gameObject.SetActive(LocalDB.hasLoginReward);
        transform.Find("Btn-Continue").gameObject.SetActive(!LocalDB.hasLoginReward);
        base.show(showCompleteEvent, data);
        // Built on the first show only, from children "Day 1" to "Day 7" under Day; later shows
        // reuse the cached transforms.
        if (rewardItems == null)
        {
            rewardItems = new Transform[7];
            Transform days = trans.Find("Day");
            for (int i = 0; i < 7; ++i)
            {
                rewardItems[i] = days.Find("Day " + (i + 1));
            }
        }
        updateRewardState();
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
        switch (btn.name)
        {
            case "Btn-Close":
                MsgFacade.sendMsg(MsgFacade.MsgType.HideLoginRewardDlg);
                break;
            case "Btn-Reward":
                // E.g. loginDay 8 gives index 7, outside the seven entries, so nothing is granted
                // but the claim is still consumed below.
                if(LocalDB.loginDay-1 < rewardSet.Length)
                {
                    LoginRewardSet set = rewardSet[LocalDB.loginDay - 1];
                    LoginRewardType type = set.reward1Type;
                    int num = set.reward1Num;
                    // An owned car is never granted again; the day pays reward2Type and reward2Num
                    // instead.
                    if(type == LoginRewardType.Car && LocalDB.isCarUnlocked(num, set.rewardCarName))
                    {
                        type = set.reward2Type;
                        num = set.reward2Num;
                    }
                    switch(type)
                    {
                        case LoginRewardType.Car:
                            LocalDB.updateCarUnlocked(num, set.rewardCarName, true);
                            // true records that the car itself was given, and the other cases
                            // store false. updateRewardState uses this to pick Reward1 or Reward2
                            // for past car days.
                            LocalDB.updateLoginRewardCar(LocalDB.loginDay - 1, true);
                            break;
                        case LoginRewardType.Diamond:
                            // The analytics call logs diamonds under the "Gold" label multiplied
                            // by 500, e.g. 3 diamonds are reported as 1500.
                            RiseSdk.Instance.UM_bonus("Gold", num * 500, 1, 5);
                            LocalDB.updateDiamond(num);
                            LocalDB.updateLoginRewardCar(LocalDB.loginDay - 1, false);
                            break;
                        case LoginRewardType.Gold:
                            RiseSdk.Instance.UM_bonus("Gold", num, 1, 5);
                            LocalDB.updateGold(num);
                            LocalDB.updateLoginRewardCar(LocalDB.loginDay - 1, false);
                            break;
                    }

                }
                LocalDB.updateLoginReward(false);
                MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
                transform.Find("Btn-Reward").gameObject.SetActive(false);
                transform.Find("Btn-Continue").gameObject.SetActive(true);
                updateRewardState();
                MsgFacade.sendMsg(MsgFacade.MsgType.HideLoginRewardDlg);
                break;
            case "Btn-Continue":
                MsgFacade.sendMsg(MsgFacade.MsgType.HideLoginRewardDlg);
                break;
        }
    }

    /// <summary>
    /// Days before index loginDay - 1 get the Get mark and, for car days, the reward recorded at
    /// claim time. The current and later days are unmarked and preview Reward2 once their car is
    /// unlocked. With loginDay 3, days 1 and 2 are marked, and day 3 stays unmarked even right
    /// after its claim.
    /// </summary>
    void updateRewardState()
    {
        int dayIdx = LocalDB.loginDay - 1;
        for(int i = 0; i < 7; ++i)
        {
            LoginRewardSet set = rewardSet[i];
            if(i < dayIdx)
            {
                rewardItems[i].Find("Get").gameObject.SetActive(true);
                if (rewardSet[i].reward1Type == LoginRewardType.Car)
                {
                    rewardItems[i].Find("Reward1").gameObject.SetActive(LocalDB.loginRewardCar(i));
                    rewardItems[i].Find("Reward2").gameObject.SetActive(!LocalDB.loginRewardCar(i));
                }
            }
            else
            {
                if (set.reward1Type == LoginRewardType.Car)
                {
                    rewardItems[i].Find("Reward1").gameObject.SetActive(!LocalDB.isCarUnlocked(set.reward1Num, set.rewardCarName));
                    rewardItems[i].Find("Reward2").gameObject.SetActive(LocalDB.isCarUnlocked(set.reward1Num, set.rewardCarName));
                }
                rewardItems[i].Find("Get").gameObject.SetActive(false);
            }
        }
        
    }
}
