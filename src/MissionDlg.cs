/*
 * Shows a two-tab scrollable list of mission rows: one tab holds the daily tasks chosen by
 * XGlobal.instance.taskIdxes, the other holds every configured achievement. Rows are cloned from a
 * template once, on Awake, so the row count is fixed for the dialog's lifetime. Each show redraws
 * every row through MissionItem.updateState. Hide turns both panels off and saves LocalDB. Turning
 * a tab on points the scroll view at that tab's panel. The achievement tab also scrolls, after a
 * short delay, to the first achievement whose reward is still uncollected.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MissionDlg : BasePopupUI
{

	/// <summary>
	/// Tells MissionItem which config array its id indexes: Task indexes dailyTasks and Achieve
	/// indexes achievements.
	/// </summary>
	public enum ContentType{
		Task,Achieve,None
	}

	public ScrollRect scroll;
	public RectTransform taskPanel;
	public RectTransform achievePanel;
	
	public MissionItem originItem;

	public Toggle taskBtn;
	public Toggle achieveBtn;

	/// <summary>
	/// Filled once by initItems; taskItems[i] corresponds to taskIdxes[i] and achieveItems[i] to
	/// achievements[i].
	/// </summary>
	List<MissionItem> taskItems=new List<MissionItem>();
	List<MissionItem> achieveItems=new List<MissionItem>();

	void Awake(){
		initItems ();
	}

	public override void show (System.Action showCompleteEvent = null, object data = null)
	{
		base.show (showCompleteEvent, data);
		achieveBtn.isOn = true;
		taskBtn.isOn = true;

		for (int i=taskItems.Count-1; i>=0 ; --i) {
			// Task rows pass the config index from taskIdxes as the id and their row position as
			// the index, which relies on taskIdxes being at least as long as it was at Awake.
			taskItems[i].updateState(XGlobal.instance.taskIdxes[i], i, ContentType.Task);
		}
		for (int i=achieveItems.Count-1; i>=0 ; --i) {
			// Achievement rows map one-to-one onto the achievements array, so id and index are the
			// same.
			achieveItems[i].updateState(i, i, ContentType.Achieve);
		}
	}

	public override void ShowAnimationEnd ()
	{
		base.ShowAnimationEnd ();
	}

	public override void hide (System.Action hideCompleteEvent = null)
	{
		base.hide (hideCompleteEvent);
		onTaskTab (false);
		onAchieveTab (false);
		// Persists LocalDB state changed while the dialog was open.
		LocalDB.save ();
	}

	public override void HideAnimationEnd()
	{
		base.HideAnimationEnd ();
	}

	void initItems(){
		XGameConfigs.MissionSet[] sets = null;

		// The template is active while cloning so that the clones start active; it is deactivated
		// again at the end so the template itself stays hidden.
		originItem.gameObject.SetActive (true);
		for (int i=0; i<2; ++i) {
			ContentType type=ContentType.None;
			Transform p=taskPanel;
			if(i==0){
				type=ContentType.Task;
				p=taskPanel;
				// Example: taskIdxes {4,1,7} produces three rows showing dailyTasks[4], [1] and
				// [7].
				sets=new XGameConfigs.MissionSet[XGlobal.instance.taskIdxes.Length];
				for(int n=0, len=sets.Length; n<len; ++n){
					sets[n] = XGameConfigs.instance.dailyTasks[XGlobal.instance.taskIdxes[n]];
				}
			}else{
				type=ContentType.Achieve;
				p=achievePanel;
				sets=XGameConfigs.instance.achievements;
			}
			if(sets!=null){
				for(int j=0, len=sets.Length; j<len; ++j){
					MissionItem item=Instantiate(originItem);
					// SetParent keeps world placement by default, so local scale, rotation and
					// depth are reset to keep each clone flush with its panel.
					item.transform.SetParent(p);
					item.transform.localScale=Vector3.one;
					item.transform.localRotation=Quaternion.identity;
					Vector3 vp=item.transform.localPosition;
					vp.z=0;
					item.transform.localPosition=vp;
					if(type==ContentType.Task){
						taskItems.Add(item);
					}else{
						achieveItems.Add(item);
					}
				}
			}
		}
		originItem.gameObject.SetActive (false);
	}

	public void onTaskTab(bool state){
		taskPanel.gameObject.SetActive (state);
		if (state) {
			scroll.content = taskPanel;
		}
	}

	public void onAchieveTab(bool state){
		achievePanel.gameObject.SetActive (state);
		if (state) {
			scroll.content = achievePanel;
			scrollToRewardItem ();
		}
	}

	public void scrollToRewardItem(){
		DelayInvoke.delayDo (()=>{
			// Runs 0.15 s later and does nothing if, by then, the dialog was hidden, the user
			// switched tabs or no uncollected reward exists (negative index).
			if(isShow && scroll.content==achievePanel && XGlobal.firstAchieveRewardNoGettedIdx>=0){
				Vector2 p=achievePanel.anchoredPosition;
				// Assumes rows of equal height. Example: a panel 2000 high with 20 achievements
				// and index 5 gives y = 500, which shifts the panel by five rows.
				p.y = achievePanel.rect.height/XGameConfigs.instance.achievements.Length*XGlobal.firstAchieveRewardNoGettedIdx;
				achievePanel.anchoredPosition=p;
			}
		}, 0.15f);
	}
}
