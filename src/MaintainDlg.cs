/*
 * Car maintenance popup with a real-time countdown. A repair lasts getCarReducedMaintainNum × (car
 * index + 1) × 3 seconds. show uses the stored start time to decide whether a repair is running
 * and derives the remaining time from the clock. Update counts that time down and fills the
 * progress bar, and repairComplete resets the view and passes -100 to the maintenance amount. Gold
 * starts a repair, and 2 diamonds finish it at once. The bar's fill is saved on disable so a
 * reopened dialog resumes from it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MaintainDlg : BasePopupUI
{
    public Transform repairBtn;
    public Transform finishBtn;
    public UIProgressBar maintainProgress;
    public Text maintainTime;
    public Transform gold;
    public Transform diamond;
    public GameObject freeRepairBtn;
    bool repairing = false;
    float repairTime = 0;

    void Awake()
	{
        maintainProgress.MaxValue = 100;
	}
    /// <summary>
    /// Reset on every enable so Update re-takes its interpolation baseline on the first frame after
    /// the dialog reappears.
    /// </summary>
    bool recordFirstTime = false;
    void OnEnable()
    {
        recordFirstTime = false;
    }

    void OnDisable()
    {
        // Saves the bar's current fill for the current car; Update reads a saved fill back as its
        // starting point.
        LocalDB.updatecurCarrepairvalue(XGameConfigs.instance.cars[LocalDB.curCarIdx].name, maintainProgress.Value);
    }

    private void OnApplicationPause(bool isPause)
    {
        // On resume the remaining time is recomputed from the clock, since Update does not run
        // while paused. The interpolation baseline is kept, so the bar jumps ahead in one step.
        if (!isPause)
        {
            // The long tick difference divided by 10,000,000 ticks per second truncates to whole
            // seconds before the string round-trip to double.
            double nowSeconds = double.Parse((DateTime.Now.Ticks - (System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).Ticks) / 10000000 + "");
            double lastTimebetween = nowSeconds - LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx);
            float totalTime = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx) * (LocalDB.curCarIdx + 1) * 3;
            repairTime = (float)(totalTime - lastTimebetween);
        }
    }

    float oldvalue, oldTime;
	void Update()
	{
		if (repairing)
        {
            repairTime -= Time.deltaTime;
            // First frame only: oldTime is the remaining time and oldvalue is the fill still
            // missing. oldvalue comes from the saved value unless that is -1 or 100, in which case
            // the current bar is used.
            if(!recordFirstTime)
            {
                recordFirstTime = true;
                oldTime = repairTime;
                float value = LocalDB.getcurCarrepairvalue(XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx));
                if (value == -1 || value == 100)
                {
                    oldvalue = 100 - maintainProgress.Value;
                }
                else
                {
                    oldvalue = 100 - value;
                }
            }
            // Linear fill from 100 - oldvalue up to 100 as repairTime falls to 0. Example: saved
            // 40 gives oldvalue 60; with oldTime 30 s, 15 s later the fill is 60/30 × 15 + 40 =
            // 70.
            maintainProgress.setValueNoTween(oldvalue / oldTime * (oldTime - repairTime) + (100 - oldvalue), false);

			maintainTime.text = XUtils.Tools.convertToHourTime((int)(repairTime * 1000));

            // Finishing saves a full fill of 100, so the next run takes its baseline from the bar.
            if (repairTime < 0.01f)
            {
                repairComplete();
                recordFirstTime = false;
                LocalDB.updatecurCarrepairvalue(XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx), 100);
            }
        }
	}

    public override void show(Action showCompleteEvent = null, object data = null)
    {
        XGlobal.instance.setUMPage(XGlobal.UM_PAGE.MaintainCar);
        base.show(showCompleteEvent, data);
        maintainProgress.MaxValue = 100;
        int mutipule = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx);
        if (mutipule > 0)
        {
            // The gold cost uses the car index without the +1 used for duration: mutipule 2 on car
            // 3 costs 18 gold and lasts 2 × 4 × 3 = 24 s.
            gold.Find("Num").GetComponent<Text>().text = (mutipule * LocalDB.curCarIdx * 3).ToString();
            diamond.Find("Num").GetComponent<Text>().text = "2";
            // A start time above zero means a repair is already running. Otherwise repairTime
            // holds the full duration for onGoldRepair to start from.
            bool repair = LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx) > 0;
            gold.gameObject.SetActive(!repair);
            diamond.gameObject.SetActive(repair);
            repairBtn.gameObject.SetActive(!repair);
            finishBtn.gameObject.SetActive(repair);
            this.repairing = repair;
            if (repair)
            {
                double nowSeconds = double.Parse((DateTime.Now.Ticks - (System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).Ticks) / 10000000 + "");
                double lastTimebetween = nowSeconds - LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx);
                float totalTime = mutipule * (LocalDB.curCarIdx + 1) * 3;
                repairTime = (float)(totalTime - lastTimebetween);
                maintainProgress.transform.Find("light").gameObject.SetActive(true);
            }
            else
            {
                repairTime = mutipule * (LocalDB.curCarIdx + 1) * 3;
                repairBtn.GetComponent<Button>().interactable = true;
                maintainProgress.transform.Find("light").gameObject.SetActive(false);
            }
            maintainTime.text = XUtils.Tools.convertToHourTime((int)(repairTime * 1000));


            // At 99999 or more the free button stays hidden; otherwise it follows
            // XGlobal.canFreeRepair.
            if (LocalDB.freeRepairCount >= 99999)
            {
                freeRepairBtn.gameObject.SetActive(false);
            }
            else
            {
                freeRepairBtn.gameObject.SetActive(XGlobal.canFreeRepair);
            }
        }
        else
        {
            repairComplete();
        }
        maintainProgress.setValueNoTween(100 - mutipule);
        RiseSdk.Instance.CloseBanner();
    }


    public override void hide(Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);
    }

    //显示动画播放完
    public override void ShowAnimationEnd()
    {
        base.ShowAnimationEnd();

    }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();

    }

    public void onNext()
    {
        hide();
        MsgFacade.sendMsg(MsgFacade.MsgType.ShowUpgradeCar);
    }

	public void onGoldRepair()
	{
        int mutipule = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx);
        int cost = mutipule * LocalDB.curCarIdx * 3;
        // A shortfall opens the shop only when no GameUI instance exists; otherwise it does
        // nothing.
        if (LocalDB.gold >= cost)
        {
            LocalDB.updateGold(-cost);
            LocalDB.startMaintainCar(LocalDB.curCarIdx);
            repairBtn.gameObject.SetActive(false);
            finishBtn.gameObject.SetActive(true);
            gold.gameObject.SetActive(false);
            diamond.gameObject.SetActive(true);
            maintainProgress.transform.Find("light").gameObject.SetActive(true);
            // Update starts counting down from the full duration that show already set.
            repairing = true;
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        }
        else if (GameUI.instance == null)
        {
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
        }
	}

	public void onDiamondRepair()
	{

        if (LocalDB.diamond >= 2)
        {
            RiseSdk.Instance.UM_buy("Maintain_FinishNow", 1, 1000);
            LocalDB.updateDiamond(-2);
            repairComplete();
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        }
        else if (GameUI.instance == null)
        {
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
        }
	}

	public void onVedioRepair()
	{
        XGlobal.getFreeRepair(LocalDB.curCarIdx);
	}

    /// <summary>
    /// The view reset and the task and achievement updates happen only while the dialog is shown.
    /// The tip and the LocalDB update always run, for carIdx or, when it is negative, the current
    /// car. The tip check comes before the -100 update, so the tip appears only while maintenance
    /// was still pending.
    /// </summary>
    public void repairComplete(int carIdx = -1)
    {
        if (isShow)
        {
            repairing = false;

            maintainTime.text = "00:00:00";
            gold.gameObject.SetActive(true);
            gold.Find("Num").GetComponent<Text>().text = "0";
            diamond.gameObject.SetActive(false);
            repairBtn.gameObject.SetActive(true);
            repairBtn.GetComponent<Button>().interactable = false;
            finishBtn.gameObject.SetActive(false);
            maintainProgress.setValueNoTween(100);
            maintainProgress.transform.Find("light").gameObject.SetActive(false);
            freeRepairBtn.gameObject.SetActive(false);


            XGlobal.instance.updateTask(XGameConfigs.MissionType.MaintenanceCar, 1);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.MaintenanceCar, 1);
        }
        int carIndex = carIdx;
        if (carIndex < 0)
        {
            carIndex = LocalDB.curCarIdx;
        }
        if (LocalDB.getCarReducedMaintainNum(carIndex) > 0)
        {
            TipManager.showTip(TipManager.TipMode.Normal,
                "{tmp} Maintenance Complete!".Replace("{tmp}", XGlobal.instance.getCarNameByIdx(carIndex)));
        }
        LocalDB.updateCarReducedMaintainNum(carIndex, -100);
    }

}
