/*
 * Enumerates the message kinds passed to MsgFacade.sendMsg, which the dialogs here use to request
 * other screens, such as the rating dialog or the garage, and to announce events such as updated
 * currency totals, payments, free rewards and server syncs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public partial class MsgFacade
{

	/// <summary>
	/// Members take implicit integer values in declaration order, so inserting one shifts every
	/// later value wherever these are stored or compared as numbers.
	/// </summary>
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

}
