/*
 * Runs the shop popup's free-gold and free-diamond buttons, each gated by a cooldown measured from
 * a start time stored in LocalDB: 120 seconds for gold, 240 for diamonds. onDiamondTab works out
 * the remaining seconds, the update state methods switch each button between countdown and
 * claimable, and Update ticks the counters down each frame. show must find the countdown texts
 * before onDiamondTab, which dereferences them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XUtils;

public class FreeCoinDlg : BasePopupUI
{
	// free Shop
	public Transform diamondContent;
	public Button freeCoinBtn;
	public Button freeDiamondBtn;

	private float goldRemainTime = 0f;
	private bool goldCounting;
	private Text goldCountDownTxt;
	
	private float diamondRemainTime = 0f;
	private bool diamondCounting;
	private Text diamondCountDownTxt;
	
	void Update()
	{
		if(goldCounting) {
			goldRemainTime -= Time.deltaTime;
			goldCountDownTxt.text = Tools.convertToHourTime((int)(goldRemainTime * 1000));
			if (goldRemainTime < 0.01f) {
				updateFreeCoinState(true);
			}
		}
		if(diamondCounting) {
			diamondRemainTime -= Time.deltaTime;
			diamondCountDownTxt.text = Tools.convertToHourTime((int)(diamondRemainTime * 1000));
			// For diamonds with no ad ready, counting stays on after zero, so this re-checks ad
			// availability every frame until one loads.
			if (diamondRemainTime < 0.01f) {
				updateFreeDiamondState(true);
			}
		}
	}

	public override void show (System.Action showCompleteEvent = null, object data = null)
	{
		base.show(showCompleteEvent, data);
		if (goldCountDownTxt == null) {
			goldCountDownTxt = freeCoinBtn.transform.Find("Time").GetComponent<Text>();
			diamondCountDownTxt = freeDiamondBtn.transform.Find("Time").GetComponent<Text>();
		}
		onDiamondTab(true);
	}
	
	public override void ShowAnimationEnd()
	{
		base.ShowAnimationEnd();
	}

	public override void hide(System.Action hideCompleteEvent = null)
	{
		base.hide(hideCompleteEvent);
	}

	public override void HideAnimationEnd()
	{
		base.HideAnimationEnd();
	}

	public enum ShopTabState { None, Diamond, Vip, CarGift };
	public void setShopTab(ShopTabState state)
	{
		switch(state) {
		case ShopTabState.Diamond:
			break;
		case ShopTabState.Vip:
			break;
		case ShopTabState.CarGift:
			break;
		}
	}

	public void commonClick(GameObject btn)
	{
		switch (btn.name) {
		case "WatchGold_ADS":
			freeCoinBtn.interactable = false;
			// The gold grant is issued right after the ad call, without waiting for an ad result.
			RiseSdk.Instance.ShowAd("custom");
			XGlobal.onFreeGoldSuccess(true, XGlobal.FREE_GOLD_NUM);
			break;
		case "WatchDia":
			freeDiamondBtn.interactable = false;
			XGlobal.getFreeDiamond();
			break;
		}
	}

	#region free diamond movie

	public void onDiamondTab(bool state)
	{
		diamondContent.gameObject.SetActive(state);
		// setup freecoin state
		if (LocalDB.freeCoinCount >= 99999) {
			goldCounting = false;
			goldCountDownTxt.gameObject.SetActive(false);
			freeCoinBtn.transform.Find("Text").gameObject.SetActive(true); 
			freeCoinBtn.interactable = false;
		} else {
			// Seconds since the Unix epoch in local time, from ticks divided by 10,000,000. If
			// gold was started 100 s ago, 20 s remain and counting begins.
			long nowSeconds = (System.DateTime.Now.Ticks - System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000L;
			goldRemainTime = 120f - (nowSeconds - LocalDB.getFreeCoinStartTime());
			if (goldRemainTime > 0) {
				updateFreeCoinState(false);
			} else {
				updateFreeCoinState(true);
			}
		}
		// setup freediamond state
		if (LocalDB.freeCoinCount >= 99999) {
			diamondCounting = false;
			diamondCountDownTxt.gameObject.SetActive(false);
			freeDiamondBtn.transform.Find("Text").gameObject.SetActive(true); 
			freeDiamondBtn.interactable = false;
		} else {
			long nowSeconds = (System.DateTime.Now.Ticks - System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0)).Ticks) / 10000000L;
			diamondRemainTime = 240f - (nowSeconds - LocalDB.getFreeDiamondStartTime());
			if (diamondRemainTime > 0) {
				updateFreeDiamondState(false);
			} else {
				updateFreeDiamondState(true);
			}
		}
	}
	#endregion

	#region VIP

	public void onVipTab(bool state)
	{}

	#endregion

	#region giftBox
	public void onCarGiftTab(bool state)
	{}

	#endregion


	#region vip
	private void updateVipPage(int page)
	{}

	public void buyVipSuccess()
	{
		updateVipPage(LocalDB.vipLv);
	}

	public void checkCarGiftState()
	{}
	#endregion

	#region free coin

	/// <summary>
	/// true means claimable: countdown hidden, label shown, button enabled; false shows the
	/// countdown and keeps counting.
	/// </summary>
	private void updateFreeCoinState(bool state)
	{
		goldCounting = !state;
		freeCoinBtn.interactable = state;
		goldCountDownTxt.gameObject.SetActive(!state);
		freeCoinBtn.transform.Find("Text").gameObject.SetActive(state); 
	}
	
	#endregion
	
	#region free diamond
	private void updateFreeDiamondState(bool state)
	{
		bool adState = RiseSdk.Instance.HasRewardAd();
		// The button enables only when the cooldown is over and a rewarded ad is ready; the label
		// reads GET or LOADING... to match.
		diamondCounting = !state || !adState;
		freeDiamondBtn.interactable = state&& adState;
		diamondCountDownTxt.gameObject.SetActive(!state);
		freeDiamondBtn.transform.Find("Text").gameObject.SetActive(state);
		if (adState){
			freeDiamondBtn.transform.Find("Text").GetComponent<Text>().text = "GET";
		} else {
			freeDiamondBtn.transform.Find("Text").GetComponent<Text>().text = "LOADING...";
		}
	}
	#endregion

	/// <summary>
	/// Recomputes both cooldowns from the start times in LocalDB.
	/// </summary>
	public void getFreeMoneySuccess()
	{
		onDiamondTab(true);
	}
	
}
