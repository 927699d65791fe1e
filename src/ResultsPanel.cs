/*
 * End-of-round results panel. On enable it fills the score, level-progress and passed-or-failed
 * labels. When a failed endless run may be continued and a rewarded video is ready, it shows a
 * continue button with a countdown. Half a second later it tries a cross-promo message, falling
 * back to an interstitial ad.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultsPanel : MonoBehaviour
{

    /// <summary>
    /// Length of the continue countdown in seconds; the timer runs from this value down to zero.
    /// </summary>
    [SerializeField] private float m_continueTime = 4;

    [SerializeField] private Text    m_endlessModeLevelPassedLabel;
    [SerializeField] private Text    m_endlessModeLevelFailedLabel;
    [SerializeField] private GameObject    m_endlessModeContinueForWatchingVideoButtonDummy;
    [SerializeField] private Text    m_scoreLabel;
    [SerializeField] private Text    m_recordScoreLabel;
    [SerializeField] private Text    m_completionPercentLabel;
    [SerializeField] private Slider  m_endlessModeLevelSlider;
    [SerializeField] private Text    m_endlessModeCurrentLevelLabel;
    [SerializeField] private Text    m_endlessModeNextLevelLabel;
    [SerializeField] private Image   m_timerImage;

    private float m_continueTimer;

    void Update()
    {
        if (m_continueTimer > 0)
        {
            // The fill is the share of time left: 1 s left of 4 gives 0.25. Lerp clamps it to the
            // range 0–1.
            m_timerImage.fillAmount = Mathf.Lerp(0, 1, m_continueTimer / m_continueTime);
            m_continueTimer -= Time.deltaTime;
            if (m_continueTimer <= 0)
            {
                m_endlessModeContinueForWatchingVideoButtonDummy.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        m_scoreLabel.text = SingletonGameObject<GameplayManager>.Instance.CurrentScore.ToString();
        m_recordScoreLabel.text = string.Format("Label_BestScore".Localize(true), SingletonGameObject<GameplayManager>.Instance.EndlessModeHighScore);
        m_endlessModeLevelSlider.value = SingletonGameObject<GameplayManager>.Instance.EndlessModeLevelCompletionPercent;
        // Converts the fraction to a whole percent, so 0.734 becomes 73. It is used only in the
        // failed branch.
        int completionPercent = Mathf.RoundToInt(SingletonGameObject<GameplayManager>.Instance.EndlessModeLevelCompletionPercent * 100);

        // On success, the stored level is read as already advanced. With level 5 stored, the label
        // says level 4 is completed and the bar runs from 4 to 5. On a failure at level 5, the
        // label shows the percent and the bar runs from 5 to 6.
        if (SingletonGameObject<GameplayManager>.Instance.IsLastLevelCompletedSuccessfully)
        {
            m_completionPercentLabel.text = string.Format("Label_LevelCompleted".Localize(true), SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel - 1);
            m_endlessModeCurrentLevelLabel.text = (SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel - 1).ToString();
            m_endlessModeNextLevelLabel.text = SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel.ToString();
        }
        else
        {
            m_completionPercentLabel.text = string.Format("Label_CompletionPercent".Localize(true), completionPercent);
            m_endlessModeCurrentLevelLabel.text = SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel.ToString();
            m_endlessModeNextLevelLabel.text = (SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel + 1).ToString();
        }

        m_endlessModeLevelPassedLabel.gameObject.SetActive(SingletonGameObject<GameplayManager>.Instance.IsLastLevelCompletedSuccessfully);
        m_endlessModeLevelFailedLabel.gameObject.SetActive(!SingletonGameObject<GameplayManager>.Instance.IsLastLevelCompletedSuccessfully);
        // All four conditions must hold: endless mode, a failed level, continuation allowed and a
        // rewarded video ready.
        bool displayContinueButton = SingletonGameObject<GameplayManager>.Instance.CurrentGameMode == GameplayManager.GameMode.Endless &&
                                     !SingletonGameObject<GameplayManager>.Instance.IsLastLevelCompletedSuccessfully &&
                                     SingletonGameObject<GameplayManager>.Instance.IsContinuationAvailable &&
                                     SingletonGameObject<AdsManager>.Instance.AreAdsReadyToBeShown(AdsManager.AdType.RewardedVideo);
        m_endlessModeContinueForWatchingVideoButtonDummy.SetActive(displayContinueButton);
        if (displayContinueButton)
        {
            // Update acts only while the timer is above zero, so the countdown starts only when
            // the button shows.
            m_continueTimer = m_continueTime;
        }

        // Waits half a second in scaled time. An interstitial is tried only if no cross-promo
        // message was shown.
        SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(() =>
        {
            if (!SingletonGameObject<CrossPromoManager>.Instance.TryShowCrossPromoMessage())
            {
                SingletonGameObject<AdsManager>.Instance.TryShowInterstitialIfAllowed();
            }
        }, 0.5f);

    }

    public void OnExitButtonClick()
    {
        // Challenge tears down the level and returns to level selection. Any other mode starts a
        // new endless game and plays both the start click and the general click.
        if (SingletonGameObject<GameplayManager>.Instance.CurrentGameMode == GameplayManager.GameMode.Challenge)
        {
            SingletonGameObject<GameplayManager>.Instance.DeInitCurrentLevel();
            SingletonGameObject<MainManager>.Instance.GameState = GameState.LevelSelectionScreen;
        }
        else
        {
            SingletonGameObject<AudioManager>.Instance.PlaySound("StartButtonClick");
            SingletonGameObject<MainManager>.Instance.GameState = GameState.StartEndlessGame;
        }
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
    }

    public void OnWatchVideoButtonClick()
    {
        // On success the panel hides and the reward message appears; the endless game continues
        // only when that message is closed.
        SingletonGameObject<AdsManager>.Instance.ShowRewardedVideo(
            delegate
            {
                gameObject.SetActive(false);
                UIRewardAfterVideoWatchedMessage.Show(
                    delegate
                    {
                        SingletonGameObject<GameplayManager>.Instance.ContinueEndlessGame();
                    });
            }
            );
    }
}
