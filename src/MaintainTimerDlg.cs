/*
 * Countdown-only maintenance dialog. show always treats the current car's repair as running and
 * derives the remaining time from the stored start time, and Update fills the bar toward 100 with
 * the same interpolation as MaintainDlg. The only actions are finishing with 2 diamonds or the
 * free video call. When the repair ends, repairComplete updates tasks and, if maintenance was
 * pending, hides the dialog and sends UpdateCurCar.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MaintainTimerDlg : BasePopupUI
{
    public Transform finishBtn;
    public UIProgressBar maintainProgress;
    public Text maintainTime;
    public Text diamondNum;
    public GameObject freeRepairBtn;
    bool repairing = false;
    float repairTime = 0;

    void Awake()
    {
        maintainProgress.MaxValue = 100;
    }

    bool recordFirstTime = false;
    void OnEnable()
    {
        recordFirstTime = false;
    }

    void OnDisable()
    {
        // The fill is keyed by the XGameConfigs car name and read back with the same key in
        // Update.
        LocalDB.updatecurCarrepairvalue(XGameConfigs.instance.cars[LocalDB.curCarIdx].name, maintainProgress.Value);
    }

    private void OnApplicationPause(bool isPause)
    {
        if (!isPause)
        {
            // Resuming recomputes repairTime from whole wall-clock seconds. The interpolation
            // baseline is not re-taken, so the bar advances in one step.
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
            if (!recordFirstTime)
            {
                recordFirstTime = true;
                oldTime = repairTime;
                float value = LocalDB.getcurCarrepairvalue(XGameConfigs.instance.cars[LocalDB.curCarIdx].name);
                if (value == -1 || value == 100)
                {
                    oldvalue = 100 - maintainProgress.Value;
                }
                else
                {
                    oldvalue = 100 - value;
                }
            }
            // Example: oldvalue 60, oldTime 30 s and 10 s elapsed give 60/30 × 10 + 40 = 60.
            maintainProgress.setValueNoTween(oldvalue / oldTime * (oldTime - repairTime) + (100 - oldvalue), false);

            maintainTime.text = XUtils.Tools.convertToHourTime((int)(repairTime * 1000));

            // Below 0.01 s the repair completes and a full fill of 100 is saved for the car.
            if (repairTime < 0.01f)
            {
                repairComplete();
                recordFirstTime = false;
                LocalDB.updatecurCarrepairvalue(XGameConfigs.instance.cars[LocalDB.curCarIdx].name, 100);
            }
        }
    }

    public override void show(Action showCompleteEvent = null, object data = null)
    {
        base.show(showCompleteEvent, data);
        diamondNum.text = "2";
        double nowSeconds = double.Parse((DateTime.Now.Ticks - (System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).Ticks) / 10000000 + "");
        double lastTimebetween = nowSeconds - LocalDB.getCarStartMaintainTime(LocalDB.curCarIdx);
        float totalTime = LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx) * (LocalDB.curCarIdx + 1) * 3;
        // No start-time check is made here. E.g. a 24 s repair started 10 s ago leaves 14 s, while
        // a start long past gives a negative value that Update completes on its first frame.
        repairTime = (float)(totalTime - lastTimebetween);

        maintainProgress.MaxValue = 100;
        // The bar starts at 100 minus the remaining maintenance amount until Update's first frame
        // replaces it.
        maintainProgress.setValueNoTween(100 - LocalDB.getCarReducedMaintainNum(LocalDB.curCarIdx));
        maintainProgress.transform.Find("light 1").gameObject.SetActive(true);
        repairing = true;

        if (LocalDB.freeRepairCount >= 99999)
        {
            freeRepairBtn.gameObject.SetActive(false);
        }
        else
        {
            freeRepairBtn.gameObject.SetActive(XGlobal.canFreeRepair);
        }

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

    public void onDiamondRepair()
    {

        if (LocalDB.diamond >= 2)
        {
            RiseSdk.Instance.UM_buy("Maintain_FinishNow", 1, 1000);
            LocalDB.updateDiamond(-2);
            repairComplete();
            // Reveals Btn-Next by path from the free button's grandparent, so this depends on that
            // scene hierarchy.
            freeRepairBtn.transform.parent.parent.Find("OperateCarList/Btn-Next").gameObject.SetActive(true);
            MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
        }
        else
        {
            // Unlike MaintainDlg, a shortfall always opens the shop.
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg);
        }
    }

    public void onVedioRepair()
    {
        XGlobal.getFreeRepair(LocalDB.curCarIdx);
    }

    public void repairComplete(int carIdx = -1)
    {
        // Tasks and achievements count only while the dialog is shown.
        if (isShow)
        {
            repairing = false;
            XGlobal.instance.updateTask(XGameConfigs.MissionType.MaintenanceCar, 1);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.MaintenanceCar, 1);
        }
        int carIndex = carIdx;
        if (carIndex < 0)
        {
            carIndex = LocalDB.curCarIdx;
        }
        // Checked before the -100 update below, so the tip and close happen only when maintenance
        // was pending. The hide and UpdateCurCar run 0.15 s later through DelayInvoke.
        if (LocalDB.getCarReducedMaintainNum(carIndex) > 0)
        {
            TipManager.showTip(TipManager.TipMode.Normal,
                "{tmp} Maintenance Complete!".Replace("{tmp}", XGameConfigs.instance.cars[carIndex].name));
            DelayInvoke.delayDo(() => { 
                hide(); 
                MsgFacade.sendMsg(MsgFacade.MsgType.UpdateCurCar); 
            }, 0.15f);
        }
        LocalDB.updateCarReducedMaintainNum(carIndex, -100);
    }
}
