/*
 * Race-results popup that fills one rankList row per racer in ranked order and hides the unused
 * rows. Show writes each row's name, time and car. The player is labelled "You" in green and AI
 * racers get their names in white. Show also closes the banner and may show an ad. Update re-reads
 * the ranking every frame but refreshes only row visibility and time text. BtnNext plays an out
 * animation, hides after 0.5 s and then requests the rating dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class RaceOverDlg : BasePopupUI {

	public List<Transform> rankList;
	/// <summary>
	/// Blocks repeated BtnNext clicks during the delayed hide; cleared in show and when the delay
	/// ends.
	/// </summary>
	bool hiding = false;


	void Update(){
		XCarController[] racers = RaceScene.instance.getAllRankedRacers ();
		int len = racers.Length;
		for (int i=rankList.Count-1; i>=0 ; i--) {
			if (i < len) {
				rankList[i].gameObject.SetActive (true);
			// Run time in seconds is converted to whole milliseconds; for example 83.456 s becomes
			// 83456.
			rankList[i].Find ("Lab-Time").GetComponent<Text> ().text = XUtils.Tools.convertToMinuteTime ((int)(racers [i].totalRunTime * 1000));
			} else {
				rankList[i].gameObject.SetActive (false);
			}
		}
	}

	public override void show (System.Action showCompleteEvent = null, object data = null)
	{
		base.show (showCompleteEvent, data);
		hiding = false;
		XCarController[] racers = RaceScene.instance.getAllRankedRacers ();
		int len = racers.Length;

		Color color;
		Text txt=null;
		Transform trans=null;
		bool ai=true;
		for (int i=rankList.Count-1; i>=0 ; i--) {
			if (i < len) {
				trans=rankList[i];
				rankList[i].gameObject.SetActive (true);
				ai=racers[i].isAI;
				txt=trans.Find("Lab-Player").GetComponent<Text>();
				if(ai){
					color=Color.white;
					txt.text=racers[i].playerName;
				}else{
					color=Color.green;
					txt.text="You";
				}
				txt.color=color;

				txt=trans.Find("Lab-Time").GetComponent<Text>();
				txt.text = XUtils.Tools.convertToMinuteTime ((int)(racers [i].totalRunTime * 1000));
				txt.color=color;

				txt=trans.Find("Lab-Car").GetComponent<Text>();
				txt.text=racers[i].carName;
				txt.color=color;

				txt=trans.Find("Lab-Rank").GetComponent<Text>();
				txt.color=color;
			} else {
				rankList[i].gameObject.SetActive (false);
			}
		}

		RiseSdk.Instance.CloseBanner();
		if (!LocalDB.hasFreeAd) {
			RiseSdk.Instance.ShowAd ("passlevel");
		}
	}

	public override void hide (System.Action hideCompleteEvent = null)
	{
		// base.hide runs only after the 0.5 s delay, giving the out animation time to play; the
		// caller's callback goes to base.hide.
		transform.GetComponent<Animator> ().Play ("RaceOverOut");
		StartCoroutine (DelayInvoke.start (()=>{
			hiding = false;
			base.hide (hideCompleteEvent);
		}, 0.5f));

	}

	public void onClick(GameObject obj){
		switch (obj.name) {
			case "BtnNext":
				if(hiding){
					return;
				}
				hiding = true;
			// ShowRatingDlg is passed to hide as its completion callback, so it is sent only after
			// the delayed base hide.
			hide (()=>{
				MsgFacade.sendMsg(MsgFacade.MsgType.ShowRatingDlg, null, null);
			});
				break;
		}
	}

	public override void HideAnimationEnd ()
	{
		base.HideAnimationEnd ();
	}
}
