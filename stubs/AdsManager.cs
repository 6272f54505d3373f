// Stand-in for the ad network's manager: no ads are fetched or shown. It logs each ad it would
// show; a rewarded ad "plays" and, a moment later, the callback set last gets the answer.
using UnityEngine;

public class AdsManager : MonoBehaviour
{
	public delegate void onAdsCallback(string result);

	/// <summary>What a rewarded ad answers: "success", unless a test sets "fail".</summary>
	public string answer = "success";

	onAdsCallback callback;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void callInitAds(onAdsCallback cb) { callback = cb; Debug.Log("[ads] init"); }
	public void callInitBanner(onAdsCallback cb) { callback = cb; Debug.Log("[ads] init banner"); }
	public void onShow30SecondsAds() { Debug.Log("[ads] 30-second ad"); }
	public void updateCallback(onAdsCallback cb) { callback = cb; }
	public void onClickShowInterstitial() { Debug.Log("[ads] interstitial"); }
	public void onClickShowHideBanner(bool isShow) { Debug.Log("[ads] banner " + (isShow ? "shown" : "hidden")); }

	public void onClickShowAds() { showRewarded(); }
	public void onClickShowAdsOnce() { showRewarded(); }

	void showRewarded()
	{
		Debug.Log("[ads] rewarded ad");
		Invoke("sendAnswer", 0.5f);
	}

	void sendAnswer()
	{
		Debug.Log("[ads] rewarded ad answers " + answer);
		if (callback != null) callback(answer);
	}
}
