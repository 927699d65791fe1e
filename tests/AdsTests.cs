/*
 * Checks the game's ad behaviour: a rewarded video that continues a lost endless game, how that
 * video fails or times out, cross-promo messages, interstitials and the banner. Each test starts a
 * returning player and uses the base helpers to start and lose endless games. It then presses
 * panel buttons, runs engine frames or seconds, and asserts on state, UI paths and the ad SDK's
 * flags. Interstitial and cross-promo rules are driven by writing saved dates and flags through
 * PersistentDataManager and then calling the managers directly. The time the last interstitial
 * closed sits in a private AdsManager field, which is read and moved into the past by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
    /// <summary>
    /// UI path under the canvas of the results panel's continue-for-video button; Shown is true
    /// only while it exists and is active in the hierarchy.
    /// </summary>
    private const string ContinueButton = "UIManager/m_resultsPanel/m_endlessModeContinueForWatchingVideoButtonDummy";

    [Fact]
    public void AfterALossAVideoContinuesTheSameGameOnce()
    {
        StartReturningPlayer();
        StartEndless();
        // The ring gets skin entity 1 and the column gets entities 0,1,2,1,2,3,2,0 from the bottom
        // up, so AllMatch can find a perfect match that gives a score before the loss.
        Arrange(1, 0, 1, 2, 1, 2, 3, 2, 0);
        TapWhen(AllMatch);
        int score = Gameplay.CurrentScore;
        LoseEndless();
        Assert.True(Shown(ContinueButton));
        // The column is captured after the loss, so the check after the video shows the continued
        // game keeps the column as it was.
        int[] column = ColumnTypes();

        Find<ResultsPanel>().OnWatchVideoButtonClick();
        // Fails the test if the reward message is not up within one second, which is 60 frames in
        // RunUntil.
        RunUntil(() => Find<UIRewardAfterVideoWatchedMessage>() != null, 1);
        Find<UIRewardAfterVideoWatchedMessage>().OnCloseButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.EndlessGameplay, State);
        Assert.Equal(score, Gameplay.CurrentScore);
        Assert.Equal(column, ColumnTypes());

        // A second loss in the same game offers no continue button, so the video continue is given
        // once per game.
        LoseEndless();
        Assert.False(Shown(ContinueButton));
    }

    [Fact]
    public void AVideoClosedEarlyUnansweredOrMissingBringsSoundBackAndContinuesNothing()
    {
        StartReturningPlayer();
        StartEndless();
        LoseEndless();

        // The player closes it before the reward is approved.
        AppLovin.RewardedOutcome = new[] { "HIDDENREWARDED" };
        Find<ResultsPanel>().OnWatchVideoButtonClick();
        // Sound is muted as soon as the video is requested and comes back within 0.2 s of the
        // early close, with no spinner, no reward message and no not-available message.
        Assert.Equal(0, AudioListener.volume);
        Engine.RunSeconds(0.2f);
        Assert.Equal(1, AudioListener.volume);
        Assert.Null(Find<UILoadingSpinBar>());
        Assert.Null(Find<UIRewardAfterVideoWatchedMessage>());
        Assert.False(FindAll<UIMessage>().Exists(m => m.Type == UIMessageType.AdIsNotAvailableMessage));

        // The SDK never answers: after 20 s the ad counts as not available.
        AppLovin.RewardedOutcome = new string[0];
        // With no fill reported, the third request further down gets its not-available message
        // within a frame and never mutes.
        AppLovin.HasRewardedFill = false;
        Find<ResultsPanel>().OnWatchVideoButtonClick();
        // 19.9 s and then 0.2 s bracket the 20 s wait: the sound is still muted just before it and
        // restored just after, with exactly one not-available message.
        Engine.RunSeconds(19.9f);
        Assert.Equal(0, AudioListener.volume);
        Engine.RunSeconds(0.2f);
        Assert.Equal(1, AudioListener.volume);
        Assert.Null(Find<UILoadingSpinBar>());
        UIMessage notAvailable = FindAll<UIMessage>().Single(m => m.Type == UIMessageType.AdIsNotAvailableMessage);
        // Closing this message lets the Single check below count only the message raised by the
        // next request.
        notAvailable.OnCloseButtonClick();
        Engine.RunFrame();

        // No ad has loaded since: the player is told at once.
        Find<ResultsPanel>().OnWatchVideoButtonClick();
        Engine.RunFrame();
        Assert.Single(FindAll<UIMessage>(), m => m.Type == UIMessageType.AdIsNotAvailableMessage);
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(GameState.ResultScreen, State);
    }

    [Fact]
    public void TheContinueButtonComesOnlyAfterALossAndHidesWhenItsTimeRunsOut()
    {
        StartReturningPlayer();
        StartEndless();
        // Finishing the level also reaches the result screen, but without the continue button,
        // which appears only after a loss.
        CompleteEndlessLevel();
        Assert.Equal(GameState.ResultScreen, State);
        Assert.False(Shown(ContinueButton));

        Find<ResultsPanel>().OnExitButtonClick();
        Engine.RunFrame();
        LoseEndless();
        Assert.True(Shown(ContinueButton));
        // LoseEndless already ran 0.6 s, so the button is still shown 3.9 s after the result
        // screen and is gone by 4.1 s.
        Engine.RunSeconds(3.3f);
        Assert.True(Shown(ContinueButton));
        Engine.RunSeconds(0.2f);
        Assert.False(Shown(ContinueButton));
    }

    [Fact]
    public void TheResultsShowACrossPromoMessageWhosePlayNowOpensItsLinkAndIsNotPickedAgain()
    {
        StartReturningPlayer();
        StartEndless();
        LoseEndless();
        CrossPromoMessage message = Find<CrossPromoMessage>();
        // Which cross-promo the results pick is not fixed, so its type decides both the expected
        // link and which message is the other one.
        UIMessageType type = message.Type;

        message.OnPlayNowButtonClick();
        Engine.RunFrame();
        Assert.Null(Find<CrossPromoMessage>());
        string game = type == UIMessageType.KnightsCrossPromoMessage ? "knights" : "cow";
        // Application.OpenedURLs records every opened link, so exactly one link was opened, and it
        // was for the clicked game.
        Assert.Equal(new[] { "market://details?id=com.example." + game }, Application.OpenedURLs);

        // Old enough to show again, and the other one just shown: only the click keeps it away.
        UIMessageType other = type == UIMessageType.KnightsCrossPromoMessage ? UIMessageType.CowCrossPromoMessage : UIMessageType.KnightsCrossPromoMessage;
        // The clicked message is 3 minutes old, past the two-minute gap, and the other was shown
        // just now, so a false here can come only from the clicked flag.
        PersistentDataManager.Instance.SetValue("CrossPromo_" + type + "_LastShownDate", DateTime.Now.AddMinutes(-3));
        PersistentDataManager.Instance.SetValue("CrossPromo_" + other + "_LastShownDate", DateTime.Now);
        Assert.False(CrossPromoManager.Instance.TryShowCrossPromoMessage());
    }

    [Fact]
    public void ACrossPromoMessageShownInTheLastTwoMinutesIsSkipped()
    {
        StartReturningPlayer();
        PersistentDataManager data = PersistentDataManager.Instance;
        // Both messages were shown 1.5 minutes ago, inside the two-minute gap, so neither can be
        // picked.
        data.SetValue("CrossPromo_KnightsCrossPromoMessage_LastShownDate", DateTime.Now.AddMinutes(-1.5));
        data.SetValue("CrossPromo_CowCrossPromoMessage_LastShownDate", DateTime.Now.AddMinutes(-1.5));
        Assert.False(CrossPromoManager.Instance.TryShowCrossPromoMessage());

        // At 2.5 minutes Knights qualifies and is shown; an immediate second try is refused.
        data.SetValue("CrossPromo_KnightsCrossPromoMessage_LastShownDate", DateTime.Now.AddMinutes(-2.5));
        Assert.True(CrossPromoManager.Instance.TryShowCrossPromoMessage());
        Engine.RunFrame();
        Assert.Equal(UIMessageType.KnightsCrossPromoMessage, Find<CrossPromoMessage>().Type);
        Assert.False(CrossPromoManager.Instance.TryShowCrossPromoMessage());
    }

    [Fact]
    public void WithNoCrossPromoMessageLeftTheResultsOfALevelFiveLossShowAnInterstitial()
    {
        StartReturningPlayer();
        // With both cross-promos marked as clicked, none is picked, so the results go on to the
        // interstitial check.
        UseUpCrossPromo();
        Gameplay.EndlessModeLevel = 5;
        StartEndless();
        LoseEndless();

        Assert.Null(Find<CrossPromoMessage>());
        // A close time within the last 10 s means an interstitial was shown and closed during the
        // level 5 loss.
        Assert.True((DateTime.UtcNow - LastInterstitialClose).TotalSeconds < 10);
    }

    [Fact]
    public void EndlessLevelsBelowFiveShowNoInterstitial()
    {
        StartReturningPlayer();
        UseUpCrossPromo();
        Gameplay.EndlessModeLevel = 4;
        StartEndless();
        LoseEndless();

        // At level 4 the close time keeps its default and no show date is saved, so no
        // interstitial ran.
        Assert.Equal(DateTime.MinValue, LastInterstitialClose);
        Assert.False(PersistentDataManager.Instance.ContainsKey("lastInterstitialShowDate"));
    }

    [Fact]
    public void NoInterstitialWhileAdsAreRemovedOrNoneIsReady()
    {
        StartReturningPlayer();
        PersistentDataManager data = PersistentDataManager.Instance;
        data.SetValue("isAdsDisabledByPurchase", true);
        // The purchase flag alone blocks the interstitial, with no date saved yet.
        Assert.False(TriesInterstitial());

        data.SetValue("isAdsDisabledByPurchase", false);
        // Cleared flag and no saved date: the first interstitial shows and saves its date.
        Assert.True(TriesInterstitial());
        // The first one is still up, so none is ready, though the saved date allows one.
        data.SetValue("lastInterstitialShowDate", DateTime.Now.AddMinutes(-3));
        Assert.False(TriesInterstitial());
    }

    [Fact]
    public void AnInterstitialWaitsThirtySecondsAfterTheLastClosedAndTwoMinutesAfterTheSavedDate()
    {
        StartReturningPlayer();
        Assert.True(TriesInterstitial());
        Engine.RunSeconds(0.1f);

        // Both checks use different clocks: the close time is UTC and the saved date is local. At
        // 25 s since the close, the show is refused even though the saved date is 3 minutes old.
        LastInterstitialClose = DateTime.UtcNow.AddSeconds(-25);
        PersistentDataManager.Instance.SetValue("lastInterstitialShowDate", DateTime.Now.AddMinutes(-3));
        Assert.False(TriesInterstitial());

        // 35 s since the close passes the thirty-second gap, but a saved date 1.5 minutes old
        // still fails the two-minute gap.
        LastInterstitialClose = DateTime.UtcNow.AddSeconds(-35);
        PersistentDataManager.Instance.SetValue("lastInterstitialShowDate", DateTime.Now.AddMinutes(-1.5));
        Assert.False(TriesInterstitial());

        // Both gaps are met at 35 s and 2.5 minutes, so the interstitial shows.
        PersistentDataManager.Instance.SetValue("lastInterstitialShowDate", DateTime.Now.AddMinutes(-2.5));
        Assert.True(TriesInterstitial());
    }

    [Fact]
    public void TheBannerShowsOutsideGameplayAndHidesDuringIt()
    {
        StartReturningPlayer();
        // The banner is reported shown within 0.2 s of starting at the main menu.
        Engine.RunSeconds(0.2f);
        Assert.True(AppLovin.IsBannerShown);

        StartEndless();
        Assert.False(AppLovin.IsBannerShown);
        LoseEndless();
        Assert.True(AppLovin.IsBannerShown);
    }

    [Fact]
    public void OnceAdsAreRemovedNoBannerShows()
    {
        // The flag is saved before the start so that the first load already sees ads removed.
        PersistentDataManager.Instance.SetValue("isAdsDisabledByPurchase", true);
        StartReturningPlayer();
        Engine.RunSeconds(0.2f);
        Assert.False(AppLovin.IsBannerShown);

        StartEndless();
        LoseEndless();
        Assert.False(AppLovin.IsBannerShown);
    }

    private static void UseUpCrossPromo()
    {
        PersistentDataManager.Instance.SetValue("CrossPromo_KnightsCrossPromoMessage_Clicked", true);
        PersistentDataManager.Instance.SetValue("CrossPromo_CowCrossPromoMessage_Clicked", true);
    }

    /// <summary> The results' interstitial try; true when it showed one (it saves the date then). </summary>
    private static bool TriesInterstitial()
    {
        // A missing key reads as DateTime.MinValue; a changed date after the call is the only sign
        // an interstitial was shown.
        DateTime before = PersistentDataManager.Instance.GetValueWithDefault("lastInterstitialShowDate", DateTime.MinValue);
        AdsManager.Instance.TryShowInterstitialIfAllowed();
        return PersistentDataManager.Instance.GetValueWithDefault("lastInterstitialShowDate", DateTime.MinValue) != before;
    }

    /// <summary>
    /// The private instance field is looked up once and shared by all tests.
    /// </summary>
    private static readonly FieldInfo s_interstitialShownDate = typeof(AdsManager).GetField("m_interstitialShownDate", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary> When the last interstitial closed (UTC), as AdsManager keeps it. </summary>
    private static DateTime LastInterstitialClose
    {
        // Both accessors act on the current AdsManager.Instance, so each test reaches its own
        // fresh manager.
        get { return (DateTime)s_interstitialShownDate.GetValue(AdsManager.Instance); }
        set { s_interstitialShownDate.SetValue(AdsManager.Instance, value); }
    }
}
