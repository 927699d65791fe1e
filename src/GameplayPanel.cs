/*
 * Keeps the in-game HUD in step with GameplayManager: the score label with a floating "+delta"
 * text, the endless-mode level labels and progress slider, and a start animation. Score, level and
 * start handlers are attached in Awake and kept until OnDestroy. A second score handler, which
 * only refreshes the slider, is attached in OnEnable and detached in OnDisable. Both score
 * handlers therefore run on each score change while the panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameplayPanel : MonoBehaviour
{
	[SerializeField]
	private Text m_currentScoreLabel;
    [SerializeField]
    private Slider m_endlessModeLevelSlider;
    [SerializeField]
    private Text m_endlessModeCurrentLevelLabel;
    [SerializeField]
    private Text m_endlessModeNextLevelLabel;

    [SerializeField]
    private Transform m_scoreChangedEffectSpawnPoint;
    [SerializeField]
    private AnimatedUITextBehaviour m_scoreChangedAnimatedTextPrototype;

    [SerializeField]
    private Animation m_gameStartAnimation;

    private void Awake()
    {
        SingletonGameObject<GameplayManager>.Instance.EventEndlessGameplayStarted += OnEndlessGameplayStarted;
        SingletonGameObject<GameplayManager>.Instance.EventCurrentScoreChanged += OnCurrentScoreChanged;
        SingletonGameObject<GameplayManager>.Instance.EventEndlessModeLevelChanged += OnLevelChanged;
        // Seeds the score and level labels from the manager's current values, because the events
        // report only later changes.
        m_currentScoreLabel.text = SingletonGameObject<GameplayManager>.Instance.CurrentScore.ToString();
		OnLevelChanged(SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel);
    }

    private void OnEnable()
    {
        // The slider and labels are refreshed on every enable, because OnScoreChanged runs only
        // while the panel is enabled and can miss changes made while it was hidden.
        SingletonGameObject<GameplayManager>.Instance.EventCurrentScoreChanged += OnScoreChanged;

        m_endlessModeLevelSlider.value = SingletonGameObject<GameplayManager>.Instance.EndlessModeLevelCompletionPercent;
        m_endlessModeCurrentLevelLabel.text = SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel.ToString();
        m_endlessModeNextLevelLabel.text = (SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel + 1).ToString();
    }

    private void OnDisable()
    {
        // Checked through TryInstance, so disabling during teardown skips the unsubscribe when no
        // manager instance exists.
        if (SingletonGameObject<GameplayManager>.TryInstance != null)
        {
            SingletonGameObject<GameplayManager>.Instance.EventCurrentScoreChanged -= OnScoreChanged;
        }
    }

    private void OnDestroy()
    {
        if (SingletonGameObject<GameplayManager>.TryInstance != null)
        {
            SingletonGameObject<GameplayManager>.Instance.EventEndlessGameplayStarted -= OnEndlessGameplayStarted;
            SingletonGameObject<GameplayManager>.Instance.EventEndlessModeLevelChanged -= OnLevelChanged;
            SingletonGameObject<GameplayManager>.Instance.EventCurrentScoreChanged -= OnCurrentScoreChanged;
        }
    }

    private void OnEndlessGameplayStarted()
    {
        m_gameStartAnimation.Play();
    }

    public void OnCurrentScoreChanged(int currentScore, int delta)
    {
        // Only non-negative changes spawn a floating text. A delta of 5 spawns "+5", while a delta
        // of -3 only updates the label. The copy sits under the spawn point with zeroed local
        // position and unit scale.
        if (delta >= 0)
        {
            var effectGO = Instantiate(m_scoreChangedAnimatedTextPrototype);
            effectGO.transform.SetParent(m_scoreChangedEffectSpawnPoint);
            effectGO.transform.localPosition = Vector3.zero;
            effectGO.transform.localScale = Vector3.one;
            effectGO.PlayWithText("+" + delta);
        }

        m_currentScoreLabel.text = currentScore.ToString();
    }

    public void OnLevelChanged(int level)
    {
        // The slider restarts at zero for the new level. The labels read the level from the
        // manager rather than from the argument and show level N and N+1.
        m_endlessModeLevelSlider.value = 0;

        m_endlessModeCurrentLevelLabel.text = SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel.ToString();
        m_endlessModeNextLevelLabel.text = (SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel + 1).ToString();
    }

    private void OnScoreChanged(int currentScore, int delta)
    {
        m_endlessModeLevelSlider.value = SingletonGameObject<GameplayManager>.Instance.EndlessModeLevelCompletionPercent;
    }

	public void OnPauseButtonClick()
	{
        // Taps while already paused are ignored, so the click sound is not replayed.
        if (!SingletonGameObject<GameplayManager>.Instance.IsPaused)
        {
            SingletonGameObject<MainManager>.Instance.GameState = GameState.Pause;
            SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        }
	}
}
