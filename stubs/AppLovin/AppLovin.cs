// Stand-in for the AppLovin ads SDK: interstitials and rewarded ads become ready after their
// preload/load calls, showing one sends the SDK's events on later frames to the listener object's
// onAppLovinEventReceived(string), and the banner is a flag.
using System;
using UnityEngine;

public static class AppLovin
{
    /// <summary> True while the banner is shown (ShowAd), false after HideAd. </summary>
    public static bool IsBannerShown;

    /// <summary> False while the network has no rewarded ad to fill a load (for tests). </summary>
    public static bool HasRewardedFill = true;

    // A rewarded ad watched to the end: the reward is approved, then the ad closes. Declared before
    // RewardedOutcome, since static fields are set in order.
    private static readonly string[] s_approvedOutcome = { "REWARDAPPROVEDINFO", "HIDDENREWARDED" };

    /// <summary> What a shown rewarded ad sends after DISPLAYEDREWARDED (for tests: closed early, or no answer). </summary>
    public static string[] RewardedOutcome = s_approvedOutcome;

    private static string s_listenerName;
    private static bool s_interstitialPreloaded;
    private static bool s_rewardedLoaded;
    // Raised by Reset so events scheduled before it are dropped.
    private static int s_generation;

    public static void SetSdkKey(string sdkKey)
    {
    }

    public static void InitializeSdk()
    {
    }

    public static void SetUnityAdListener(string gameObjectName)
    {
        s_listenerName = gameObjectName;
    }

    public static void PreloadInterstitial()
    {
        s_interstitialPreloaded = true;
    }

    public static void LoadRewardedInterstitial()
    {
        s_rewardedLoaded = HasRewardedFill;
    }

    public static bool HasPreloadedInterstitial()
    {
        return s_interstitialPreloaded;
    }

    public static bool IsIncentInterstitialReady()
    {
        return s_rewardedLoaded;
    }

    public static void ShowInterstitial()
    {
        if (s_interstitialPreloaded)
        {
            Debug.Log("AppLovin: interstitial shown");
            s_interstitialPreloaded = false;
            SendLater("DISPLAYEDINTER", 1);
            SendLater("HIDDENINTER", 2);
        }
        else
        {
            SendLater("LOADINTERFAILED", 1);
        }
    }

    public static void ShowRewardedInterstitial()
    {
        if (s_rewardedLoaded)
        {
            Debug.Log("AppLovin: rewarded video shown");
            s_rewardedLoaded = false;
            SendLater("DISPLAYEDREWARDED", 1);
            for (int i = 0; i < RewardedOutcome.Length; i++)
            {
                SendLater(RewardedOutcome[i], 2 + i);
            }
        }
        else
        {
            SendLater("LOADREWARDEDFAILED", 1);
        }
    }

    public static void ShowAd(float x, float y)
    {
        if (!IsBannerShown)
        {
            Debug.Log("AppLovin: banner shown");
        }
        IsBannerShown = true;
    }

    public static void HideAd()
    {
        if (IsBannerShown)
        {
            Debug.Log("AppLovin: banner hidden");
        }
        IsBannerShown = false;
    }

    /// <summary> Puts the SDK back to its first state (for tests). </summary>
    public static void Reset()
    {
        IsBannerShown = false;
        HasRewardedFill = true;
        RewardedOutcome = s_approvedOutcome;
        s_generation++;
        s_listenerName = null;
        s_interstitialPreloaded = false;
        s_rewardedLoaded = false;
    }

    private static void SendLater(string ev, int framesLater)
    {
        // The listener name is read when the event is sent, as UnitySendMessage looks it up then.
        int generation = s_generation;
        Engine.Schedule(() => Send(ev, generation), framesLater);
    }

    private static void Send(string ev, int generation)
    {
        if (generation != s_generation || s_listenerName == null)
        {
            return;
        }
        GameObject listener = GameObject.Find(s_listenerName);
        if (listener == null)
        {
            Debug.Log("AppLovin: no listener object named " + s_listenerName + " for " + ev);
            return;
        }
        listener.SendMessage("onAppLovinEventReceived", ev);
    }
}
