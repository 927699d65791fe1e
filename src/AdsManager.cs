/*
 * Wraps the AppLovin SDK to show rewarded videos, interstitials and a bottom banner, and turns the
 * SDK's string events back into caller callbacks. A show call stores a success/fail pair per ad
 * type in m_callbacks, mutes audio and starts the SDK. onAppLovinEventReceived later matches the
 * event string, hides the spinner and parks one action in m_invokeOnUpdateCallback, which Update
 * runs once and then clears. That action restores sound, runs the stored callback and removes it.
 * A 20 second coroutine fakes a failure for a rewarded ad that never reports back, and game state
 * changes show or hide the banner.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

public class AdsManager : SingletonGameObject<AdsManager>
{
	public enum AdType
	{
		Undefined = 0,
		RewardedVideo = 1,
		Interstitial = 2,
		BottomBannerAds = 3
	}


	/// <summary>
	/// Minimum gap between interstitial attempts, checked against the persisted attempt time in
	/// TryShowInterstitialIfAllowed.
	/// </summary>
	public const double InterstitialShowingDelayInMinutes = 2;
	public const int SessionsAmountBeforeRewardedVideo = 3;
	public const int MoneyRewardForRewardedVideo = 50;

	/// <summary>
	/// This is in seconds, not minutes, and is compared against the UTC time the last interstitial
	/// was closed, so a call 20 seconds after a close returns early (20 &lt; 30).
	/// </summary>
	public const float m_interstitialShowInterval = 30f;


	private string m_appLovinKey = "YOUR_APPLOVIN_SDK_KEY";


	/// <summary>
	/// Holds one pending success/fail pair per ad type, so a second show of the same type replaces
	/// the first pair.
	/// </summary>
	private Dictionary<AdType, Tuple<Action, Action>> m_callbacks = new Dictionary<AdType, Tuple<Action, Action>>();
	private DateTime m_interstitialShownDate = DateTime.MinValue;


	private Coroutine m_loadingScreenTimeoutSwitchOffCoroutine = null;
	/// <summary>
	/// A single slot: an event that arrives before the next Update replaces any action already
	/// waiting here.
	/// </summary>
	private Action m_invokeOnUpdateCallback = null;
	private bool m_suppressAdIsNotAvailableMessage = false;
	private UILoadingSpinBar m_currentLoadingSpinBar = null;


	protected override void Init()
	{
		base.Init();

		// The key is set before the SDK is initialized and the listener registered. Then one
		// interstitial and one rewarded ad are preloaded, which the readiness checks depend on.
		AppLovin.SetSdkKey(m_appLovinKey);
		AppLovin.InitializeSdk();
		AppLovin.SetUnityAdListener(this.name);

		AppLovin.PreloadInterstitial();
		AppLovin.LoadRewardedInterstitial();

		MainManager.Instance.EventGameStateChanged += OnGameStateChanged;
		// Applied once for the current state so the banner matches it before any change event
		// arrives.
		OnGameStateChanged(MainManager.Instance.GameState);
	}


	protected override void DeInit()
	{
		// Unsubscribes only when a MainManager instance still exists.
		if (MainManager.TryInstance != null)
		{
			MainManager.Instance.EventGameStateChanged -= OnGameStateChanged;
		}

		base.DeInit();
	}


	/// <summary>
	/// Runs the parked SDK-event action on the next frame and clears it, so each action runs only
	/// once.
	/// </summary>
	private void Update()
	{
		if (m_invokeOnUpdateCallback != null)
		{
			m_invokeOnUpdateCallback();
			m_invokeOnUpdateCallback = null;
		}
	}


	/// <summary>
	/// If no rewarded ad is ready, the not-available message (unless suppressed) and onFail both
	/// run at once. Otherwise the outcome arrives later through onAppLovinEventReceived.
	/// </summary>
	public void ShowRewardedVideo(Action onSuccess = null, Action onFail = null, bool suppressAdIsNotAvailableMessage = false)
	{
		if (AreAdsReadyToBeShown(AdType.RewardedVideo))
		{
			// Item1 is always the success callback and Item2 the fail callback.
			m_callbacks[AdType.RewardedVideo] = new Tuple<Action, Action> { Item1 = onSuccess, Item2 = onFail };
			m_suppressAdIsNotAvailableMessage = suppressAdIsNotAvailableMessage;
			DisableAllSounds();
			// Starts the spinner and its 20 second timeout, which is the only way this show ends
			// if the SDK sends no event.
			ShowLoadingScreen();
			AppLovin.ShowRewardedInterstitial();
		}
		else
		{
			if (suppressAdIsNotAvailableMessage == false)
			{
				UIMessage.Show(UIMessageType.AdIsNotAvailableMessage);
			}
			onFail.SafeInvoke();
		}
	}


	public void TryShowBottomBanner()
	{
		// The banner shows only when the no-ads purchase flag is absent or false. HideBottomBanner
		// has no such check.
		if (IsAdsDisabled() == false)
		{
			AppLovin.ShowAd(-10000f, -50000f);
		}
	}


	public void HideBottomBanner()
	{
		AppLovin.HideAd();
	}


	/// <summary>
	/// Shows without checking readiness or the no-ads flag and without a spinner. A load failure
	/// reports through LOADINTERFAILED and a close through HIDDENINTER.
	/// </summary>
	public void ShowInterstitial(Action onSuccess = null, Action onFail = null, bool suppressAdIsNotAvailableMessage = false)
	{
		m_callbacks[AdType.Interstitial] = new Tuple<Action, Action> { Item1 = onSuccess, Item2 = onFail };
		m_suppressAdIsNotAvailableMessage = suppressAdIsNotAvailableMessage;
		DisableAllSounds();
		AppLovin.ShowInterstitial();
	}


	public bool AreAdsReadyToBeShown(AdType adType)
	{
		switch (adType)
		{
			case AdType.RewardedVideo:
				return AppLovin.IsIncentInterstitialReady();

			case AdType.Interstitial:
			// The banner shares the interstitial readiness check.
			case AdType.BottomBannerAds:
				return AppLovin.HasPreloadedInterstitial();

			default:
				// Undefined and any value not listed here throw.
				throw new Exception("Unknown ad type: " + adType);
		}
	}


	/// <summary>
	/// Four gates run in order: ads disabled, no preloaded interstitial, closed less than 30
	/// seconds ago, then endless mode below level 5. Only after these does the persisted two-minute
	/// check run.
	/// </summary>
	public void TryShowInterstitialIfAllowed()
	{
		// Checking whether ads are disabled, or interstitial was shown recently or ad is not ready yet
		if (IsAdsDisabled() || !AppLovin.HasPreloadedInterstitial() 
			|| (DateTime.UtcNow - m_interstitialShownDate).TotalSeconds < m_interstitialShowInterval)
		{
			return;
		}

		// Disallowing showing interstitials on the first levels of endless mode
		if (GameplayManager.Instance.CurrentGameMode == GameplayManager.GameMode.Endless 
			&& GameplayManager.Instance.EndlessModeLevel < 5)
		{
			return;
		}

		// Showing interstitial only if allowed by app lovin logic AND sufficient delay have passed from the previous try of showing
		DateTime lastShowingDate;
		bool LastShowingDateRetrieved = PersistentDataManager.Instance.TryGetValue("lastInterstitialShowDate", out lastShowingDate);
		// A missing stored date counts as allowed. Example: if the last attempt was 90 seconds
		// ago, that gives 1.5 minutes, which is below 2, so nothing shows.
		if (LastShowingDateRetrieved == false || (DateTime.Now - lastShowingDate).TotalMinutes >= InterstitialShowingDelayInMinutes)
		{
			// Runs with no callbacks and with the not-available message suppressed.
			ShowInterstitial(null, null, true);
			// Saves the attempt time, not a display time, so a failed load still restarts the
			// two-minute wait.
			PersistentDataManager.Instance.SetValue("lastInterstitialShowDate", DateTime.Now);
		}
	}


	public void DisableAds()
	{
		// The flag is persisted, so IsAdsDisabled stays true in later sessions. Rewarded videos do
		// not check this flag.
		PersistentDataManager.Instance.SetValue("isAdsDisabledByPurchase", true);
		HideBottomBanner();
	}


	public bool IsAdsDisabled()
	{
		// Ads are disabled if the no ads pack was bought
		bool isAdsDisabledByPurchase;
		// Returns true only when the key exists and holds true; a missing key means ads are on.
		if (PersistentDataManager.Instance.TryGetValue("isAdsDisabledByPurchase", out isAdsDisabledByPurchase) && isAdsDisabledByPurchase == true)
		{
			return true;
		}

		return false;
	}


	/// <summary>
	/// Branches test substrings in order and the first match wins. Each branch parks its callback
	/// work in m_invokeOnUpdateCallback rather than calling it here.
	/// </summary>
	private void onAppLovinEventReceived(string ev)
	{
		if (ev.Contains("REWARDAPPROVEDINFO"))
		{
			HideLoadingScreen();
			// With no stored rewarded pair, the branch only hides the spinner and requests the
			// next ad.
			if (m_callbacks.ContainsKey(AdType.RewardedVideo))
			{
				m_invokeOnUpdateCallback = () =>
				{
					EnableAllSounds();
					m_callbacks[AdType.RewardedVideo].Item1.SafeInvoke();
					m_callbacks.Remove(AdType.RewardedVideo);
				};
			}

			// Requests the next rewarded ad so AreAdsReadyToBeShown can become true again.
			AppLovin.LoadRewardedInterstitial();
		}
		else if (ev.Contains("LOADEDREWARDED")) 
		{
		}
		else if (ev.Contains("LOADREWARDEDFAILED")) 
		{
			// Unlike the other branches, this one hides the spinner inside the parked action. The
			// suppression flag is reset after it is read, so the next show starts unsuppressed.
			if (m_callbacks.ContainsKey(AdType.RewardedVideo))
			{
				m_invokeOnUpdateCallback = () =>
				{
					HideLoadingScreen();
					EnableAllSounds();
					if (m_suppressAdIsNotAvailableMessage == false)
					{
						UIMessage.Show(UIMessageType.AdIsNotAvailableMessage);
					}
					m_suppressAdIsNotAvailableMessage = false;
					m_callbacks[AdType.RewardedVideo].Item2.SafeInvoke();
					m_callbacks.Remove(AdType.RewardedVideo);
				};
			}
		}
		else if (ev.Contains("DISPLAYEDREWARDED")) 
		{
		}
		else if (ev.Contains("HIDDENREWARDED")) 
		{
			// A rewarded ad closed before its reward was approved brings sound back and runs the fail
			// callback; an approval still waiting in the slot is kept.
			HideLoadingScreen();
			if (m_callbacks.ContainsKey(AdType.RewardedVideo) && m_invokeOnUpdateCallback == null)
			{
				m_invokeOnUpdateCallback = () =>
				{
					EnableAllSounds();
					m_callbacks[AdType.RewardedVideo].Item2.SafeInvoke();
					m_callbacks.Remove(AdType.RewardedVideo);
				};
			}
			AppLovin.LoadRewardedInterstitial();
		}
		else if (ev.Contains("LOADINTERFAILED")) 
		{
			HideLoadingScreen();
			if (m_callbacks.ContainsKey(AdType.Interstitial))
			{
				m_invokeOnUpdateCallback = () =>
				{
					EnableAllSounds();
					if (m_suppressAdIsNotAvailableMessage == false)
					{
						UIMessage.Show(UIMessageType.AdIsNotAvailableMessage);
					}
					m_suppressAdIsNotAvailableMessage = false;
					m_callbacks[AdType.Interstitial].Item2.SafeInvoke();
					m_callbacks.Remove(AdType.Interstitial);
				};
			}
		}
		else if (ev.Contains("DISPLAYEDINTER")) 
		{
			HideLoadingScreen(); // Just in case
		}
		else if (ev.Contains("HIDDENINTER")) 
		{
			// Starts the 30 second window checked by TryShowInterstitialIfAllowed; the time is
			// recorded even when no callbacks are stored.
			m_interstitialShownDate = DateTime.UtcNow;
			HideLoadingScreen();
			if (m_callbacks.ContainsKey(AdType.Interstitial))
			{
				m_invokeOnUpdateCallback = () =>
				{
					EnableAllSounds();
					m_callbacks[AdType.Interstitial].Item1.SafeInvoke();
					m_callbacks.Remove(AdType.Interstitial);
				};
			}
			// Preloads the next interstitial, because readiness checks use
			// HasPreloadedInterstitial.
			AppLovin.PreloadInterstitial();
		}
	}


	private void ShowLoadingScreen()
	{
		// Restarting the timeout on each show keeps only one timeout running.
		m_currentLoadingSpinBar = UILoadingSpinBar.Show();
		if (m_loadingScreenTimeoutSwitchOffCoroutine != null)
		{
			StopCoroutine(m_loadingScreenTimeoutSwitchOffCoroutine);
		}
		m_loadingScreenTimeoutSwitchOffCoroutine = StartCoroutine(LoadingScreenTimeoutSwitchOffCoroutine(20f));
	}


	private void HideLoadingScreen()
	{
		if (m_currentLoadingSpinBar != null)
		{
			m_currentLoadingSpinBar.Close();
		}
		if (m_loadingScreenTimeoutSwitchOffCoroutine != null)
		{
			StopCoroutine(m_loadingScreenTimeoutSwitchOffCoroutine);
		}
		// Cleared after stopping, so a later HideLoadingScreen does not stop it again.
		m_loadingScreenTimeoutSwitchOffCoroutine = null;
	}


	private void DisableAllSounds()
	{
		// The temporary mute leaves the user's saved sound setting untouched. EnableAllSounds
		// restores volume only if that setting is on.
		AudioManager.Instance.SetAudioEnabledTemporary(false);
	}


	private void EnableAllSounds()
	{
		AudioManager.Instance.SetAudioEnabledTemporary(true);
	}


	/// <summary>
	/// On timeout the rewarded ad's failure and close events are faked, so its fail callback runs,
	/// sound comes back, and the rewarded ad gets reloaded.
	/// </summary>
	private IEnumerator LoadingScreenTimeoutSwitchOffCoroutine(float timer)
	{
		yield return new WaitForSeconds(timer);
		HideLoadingScreen();
		// The fake failure parks the fail action first, so the fake close that follows sees a full
		// slot and only requests a new ad.
		if (m_callbacks.ContainsKey(AdType.RewardedVideo))
		{
			onAppLovinEventReceived("LOADREWARDEDFAILED");
			onAppLovinEventReceived("HIDDENREWARDED");
		}
	}


	private void OnGameStateChanged(GameState gameState)
	{
		// Any start or play state of the endless, challenge or hard modes hides the banner; all
		// other states try to show it.
		if (gameState == GameState.EndlessGameplay || gameState == GameState.StartEndlessGame ||
			gameState == GameState.ChallengeGameplay || gameState == GameState.StartChallengeGame ||
			gameState == GameState.HardGameplay || gameState == GameState.StartHardGame)
		{
			HideBottomBanner();
		}
		else
		{
			TryShowBottomBanner();
		}
	}

	/// <summary>
	/// Calls to this method compile away unless ENABLE_ADS_DEBUG is defined.
	/// </summary>
	[Conditional("ENABLE_ADS_DEBUG")]
	private void Log(string message)
	{
		UnityEngine.Debug.Log("AdsManager: " + message);
	}
}
