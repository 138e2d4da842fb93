using UnityEngine;
using System;
using System.Collections.Generic;


public class MsgFacade
{

	public enum MsgType
	{
		ShowMainMenu,
		ShowSelectMatch,
		ShowSelectLevel,
		ShowPauseDlg,
		HidePauseDlg,
		ShowRaceOverDlg,
		ShowRatingDlg,
		ShowGarage,
		BackToGarage,
		RestartGame,
		ShowMaintainDlg,
		ShowMissionDlg,
		ShowShopDlg,
		UpdateNums,
		UpdateCurCar,
		Show7DayDlg,
		PaySuccess,
		PayFailed,
		ShowLoginRewardDlg,
		HideLoginRewardDlg,
		ShowUpgradeCar,
		ShowFreeCoinDlg,
		HideFreeCoinDlg,
		ShowInnerShop,
		ShowBuyCarTip,
		ShowGuideScene,
		ShowSettingDlg,
		ShowRankDlg,
		ShowChangeNameDlg,
		GetFreeRepairSuccess,
		ShowWaitMask,
		HideWaitMask,
		ShowNoticeDlg,
		UpdateNewMissionRewardTip,
		HideCDKeyDlg,
		MissionDlgScrollToReward,
		ShowActiveSaleDlg,
		ShowCarSaleDlg,
		GetFreeMoneySuccess,
		OnBack,
		GetFreeColorSuccess,
		GetFreeTailSuccess,
		GetFreeWheelSuccess,
		GetFreeTrialCarSuccess,
		GetExtraDataSuccess,
		ShowAdToolPanel,
		UploadScore,
		SyncServerSuccess,
		ShowEventRatingDlg,
		ShowEventRacingDlg,
		ShowEventDetailDlg,
		ShowEventRewardDlg,
	}
	private static List<MsgMediator> mediators = new List<MsgMediator>();


	public static void sendMsg(MsgType msgId, object body, Action action)
	{
		for(int i = mediators.Count - 1;i >= 0; --i)
		{
			if (mediators[i] == null) {
				mediators.RemoveAt(i);
			} else {
				mediators[i].handleMsg(msgId, body, action);
			}
		}
	}

	public static void registorMediator(MsgMediator mediator){
		if (!mediators.Contains (mediator)) {
			mediators.Add (mediator);
		}
	}

	public static  void removeMediator(MsgMediator mediator){
		mediators.Remove (mediator);
	}

}
