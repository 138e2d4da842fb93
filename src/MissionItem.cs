/*
 * Draws one mission row, a daily task or an achievement, with its name, description, clamped
 * progress and a gold or diamond reward scaled by the player's VIP bonus. updateState reads the
 * config entry and LocalDB progress and collected flags. It then decides whether the reward icon
 * with the button, or the collected marker, is shown, and the button is clickable only once the
 * mission is complete. onGetReward grants the scaled reward, records it as collected in LocalDB
 * and broadcasts UpdateNums. It then redraws the row using the id, index and type that updateState
 * stored, so updateState must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionItem : BasePopupUI
{
	public Transform gold;
	public Transform diamond;
	public Text nameTxt;
	public Text describTxt;
	public Text progressTxt;
	public GameObject gettedObj;
	public GameObject completeObj;
	public GameObject getRewardBtn;
	/// <summary>
	/// Set by every updateState call.
	/// </summary>
	[HideInInspector]
	public bool completed;
	[HideInInspector]
	public bool rewardGetted;
	/// <summary>
	/// Remembered from the last updateState so onGetReward knows which config entry and LocalDB
	/// slot to use.
	/// </summary>
	MissionDlg.ContentType type=MissionDlg.ContentType.None;
	int itemId;
	int itemIndex;

	public override void show (System.Action showCompleteEvent = null, object data = null)
	{
		base.show (showCompleteEvent, data);
	}
	
	public override void ShowAnimationEnd ()
	{
		base.ShowAnimationEnd ();
	}
	
	public override void hide (System.Action hideCompleteEvent = null)
	{
		base.hide (hideCompleteEvent);
	}
	
	public override void HideAnimationEnd()
	{
		base.HideAnimationEnd ();
	}

	public void onGetReward(){
		// Achievements use the VIP level's achievementReward and tasks replace it with taskReward;
		// a negative vipLv means no bonus.
		float vipReward=0;
		if (LocalDB.vipLv>=0) {
			vipReward = XGlobal.instance.vipSet[LocalDB.vipLv].achievementReward;
		}
		XGameConfigs.MissionSet ms = type == MissionDlg.ContentType.Task ? XGameConfigs.instance.dailyTasks[itemId] : XGameConfigs.instance.achievements[itemId];
		if(type==MissionDlg.ContentType.Task){
			ms=XGameConfigs.instance.dailyTasks[itemId];
			if (LocalDB.vipLv>=0) {
				vipReward=XGlobal.instance.vipSet[LocalDB.vipLv].taskReward;
			}
		}
		if(ms.reward.priceType==XGameConfigs.PriceType.Gold){
			// Granted amount is round(price*(1+bonus)); for example, price 100 with bonus 0.2
			// gives 120 gold.
			RiseSdk.Instance.UM_bonus("Gold", Mathf.RoundToInt(ms.reward.price*(1+vipReward)), 1, 4);
			LocalDB.updateGold(Mathf.RoundToInt(ms.reward.price*(1+vipReward)));
		}else if(ms.reward.priceType==XGameConfigs.PriceType.Diamond){
			// For diamonds, the SDK call receives the scaled amount times 500 under "Gold", while
			// the wallet gains the plain scaled amount.
			RiseSdk.Instance.UM_bonus("Gold", Mathf.RoundToInt(ms.reward.price*(1+vipReward)*500), 1, 4);
			LocalDB.updateDiamond(Mathf.RoundToInt(ms.reward.price*(1+vipReward)));
		}
		MsgFacade.sendMsg (MsgFacade.MsgType.UpdateNums, null, null);
		// Recorded before the redraw, so the redraw reads the flag just written and switches the
		// row to its collected state.
		LocalDB.updateMissionRewardGetted (ms.type, type, itemId, true);
		updateState (itemId, itemIndex, type);
	}

	public void updateState(int id, int index, MissionDlg.ContentType tp){
		itemId = id;
		itemIndex = index;
		type = tp;
		// Same bonus selection as onGetReward, so the shown reward matches the amount granted.
		float vipReward=0;
		if (LocalDB.vipLv>=0) {
			vipReward = XGlobal.instance.vipSet[LocalDB.vipLv].achievementReward;
		}
		XGameConfigs.MissionSet ms = tp == MissionDlg.ContentType.Task ? XGameConfigs.instance.dailyTasks[id] : XGameConfigs.instance.achievements[id];
		if(tp==MissionDlg.ContentType.Task){
			ms=XGameConfigs.instance.dailyTasks[id];
			if (LocalDB.vipLv>=0) {
				vipReward=XGlobal.instance.vipSet[LocalDB.vipLv].taskReward;
			}
		}
		XGameConfigs.MissionType mt = ms.type;
		int progress=LocalDB.getMissionProgress (mt, tp, id);
		XGameConfigs.CarPrice rw = ms.reward;
		nameTxt.text = ms.missionName;
		// Example: describe "Win {num} races" with completeNum 5 shows "Win 5 races".
		describTxt.text = ms.describe.Replace ("{num}", ms.completeNum.ToString ()) ;
		// Progress above the target is clamped for display; progress 12 with completeNum 10 shows
		// "10/10".
		progressTxt.text = (progress<=ms.completeNum?progress:ms.completeNum)+"/"+ms.completeNum;
		rewardGetted = LocalDB.isMissionRewardGetted (mt, tp, id);
		completed = (progress >= ms.completeNum);
		// The checkmark child "Hook" must exist under completeObj.
		completeObj.transform.Find("Hook").gameObject.SetActive (completed);
		if (rewardGetted) {
			gold.gameObject.SetActive (false);
			diamond.gameObject.SetActive (false);
			gettedObj.SetActive (true);
			getRewardBtn.SetActive (false);
		} else {
			gold.gameObject.SetActive (rw.priceType == XGameConfigs.PriceType.Gold);
			diamond.gameObject.SetActive (rw.priceType == XGameConfigs.PriceType.Diamond);
			// Both icon labels get the same value; only the icon matching the reward type is
			// visible.
			gold.Find ("Text").GetComponent<Text> ().text =  Mathf.RoundToInt(rw.price*(1+vipReward)).ToString();
			diamond.Find ("Text").GetComponent<Text> ().text = Mathf.RoundToInt(rw.price*(1+vipReward)).ToString();
			gettedObj.SetActive (false);
			getRewardBtn.SetActive (true);
			// Until the mission is complete, the button is shown but cannot be clicked.
			getRewardBtn.GetComponent<Button>().interactable = completed;
		}
	}

}
