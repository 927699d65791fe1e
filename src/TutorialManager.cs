/*
 * Runs the first endless game as a scripted tutorial. When that game starts, it builds a fixed
 * column and ring order, then watches the falling ring. Each time the ring reaches a marked
 * segment, time is frozen, a stage screen is shown and input is locked, and after a short realtime
 * delay taps are let through. Tapping the screen resumes time and forwards the tap to
 * GameplayManager. Stages go from SingleMatch through Combo and ComboRing to Slices, and the third
 * screen's tap destroys the tutorial object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour {

    private enum Stage {
        Undefined = 0,
        SingleMatch = 1,
        Combo = 2,
        ComboRing = 3,
        Slices = 4
    }

    [SerializeField]
    private GameObject m_stage1Screen;

    [SerializeField]
    private GameObject m_stage2Screen;

    [SerializeField]
    private GameObject m_stage3Screen;

    [SerializeField]
    private GameObject m_uiLocker;

    /// <summary>
    /// Starts at Undefined, which Update ignores, until RespawnLevelAsTutorial sets SingleMatch.
    /// </summary>
    private Stage m_currentStage;

    /// <summary>
    /// The segment the ring must reach for each stage, set in RespawnLevelAsTutorial.
    /// </summary>
    private ColumnSegment m_stage1Segment;

    private ColumnSegment m_stage2Segment;

    private ColumnSegment m_stage3Segment;

    private void Start() {
        // A high score above 1 means the player has played before, so the tutorial removes itself.
        if (SingletonGameObject<GameplayManager>.Instance.EndlessModeHighScore > 1) {
            Destroy(gameObject);
        }
    }

    private void Update() {
        // The stage segments are only assigned by RespawnLevelAsTutorial, which runs when an
        // endless game starts, so nothing is checked before EndlessGameplay.
        if (SingletonGameObject<MainManager>.Instance.GameState != GameState.EndlessGameplay ||
            SingletonGameObject<GameplayManager>.Instance.CurrentRing == null) {
            return;
        }

        switch (m_currentStage) {
            case Stage.SingleMatch:
                // Fires when the ring is within 0.05 units of the segment's bottom; the stage then
                // moves on, so each screen is shown once.
                if (Mathf.Abs(SingletonGameObject<GameplayManager>.Instance.CurrentRing.transform.position.y - m_stage1Segment.transform.position.y) <= 0.05f) {
                    ShowStage1Screen();
                    m_currentStage = Stage.Combo;

                    // ShowStage1Screen has just set timeScale to 0, so this uses the runner's
                    // realtime delay.
                    SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelayRealtime(delegate {
                        SetPlayerInputEnabled(true);
                    }, 0.3f);
                }
                break;

            case Stage.Combo:
                if (Mathf.Abs(SingletonGameObject<GameplayManager>.Instance.CurrentRing.transform.position.y - m_stage2Segment.transform.position.y) <= 0.05f) {
                    ShowStage2Screen();
                    m_currentStage = Stage.ComboRing;

                    SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelayRealtime(delegate {
                        SetPlayerInputEnabled(true);
                    }, 0.3f);
                }
                break;

            case Stage.ComboRing:
                if (Mathf.Abs(SingletonGameObject<GameplayManager>.Instance.CurrentRing.transform.position.y - m_stage3Segment.transform.position.y) <= 0.05f) {
                    ShowStage3Screen();
                    m_currentStage = Stage.Slices;

                    SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelayRealtime(delegate {
                        SetPlayerInputEnabled(true);
                    }, 0.3f);
                }
                break;

            // The last stage has no check; the tutorial ends from OnStage3ScreenTap.
            case Stage.Slices:
                break;
        }
    }

    private void OnEnable() {
        SingletonGameObject<MainManager>.Instance.EventGameStateChanged += OnGameStateChanged;
    }

    private void OnDisable() {
        // Unsubscribing is skipped when TryInstance reports no MainManager.
        if (SingletonGameObject<MainManager>.TryInstance != null) {
            SingletonGameObject<MainManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
        }
    }

    private void FinishTutorial() {
        Destroy(gameObject);
    }

    #region Player Input

    /// <summary>
    /// Only enabling touches the locker; the stage screens show it themselves when they lock input.
    /// </summary>
    private void SetPlayerInputEnabled(bool isEnabled) {
        if (isEnabled) {
            m_uiLocker.SetActive(false);
        }
        SingletonGameObject<InputManager>.Instance.IsInputHandlingEnabled = isEnabled;
    }

    #endregion

    #region Screens Showing

    private void ShowStage1Screen() {
        // Scaled time stays at 0 until the screen's tap handler sets it back to 1.
        Time.timeScale = 0;
        m_stage1Screen.SetActive(true);
        m_uiLocker.SetActive(true);
    }

    private void ShowStage2Screen() {
        Time.timeScale = 0;
        m_stage2Screen.SetActive(true);
        m_uiLocker.SetActive(true);
    }

    private void ShowStage3Screen() {
        Time.timeScale = 0;
        m_stage3Screen.SetActive(true);
        m_uiLocker.SetActive(true);
    }

    #endregion

    #region Gameplay Handling

    private void OnGameStateChanged(GameState state) {
        // The column is built when the endless game starts, not when it resumes from a pause.
        if (state == GameState.StartEndlessGame) {
            RespawnLevelAsTutorial();
        } else if (state == GameState.MainMenu) {
            // The tutorial's game was left: other modes take taps.
            SetPlayerInputEnabled(true);
        }
    }

    private void RespawnLevelAsTutorial() {
        m_currentStage = Stage.SingleMatch;
        // Input stays off until the first stage screen turns it back on.
        SetPlayerInputEnabled(false);

        List<Entity> possibleEntities = SingletonGameObject<GameplayManager>.Instance.CurrentSkin.Entities;
        // The segment count for the current endless level, rounded from the settings curve; the
        // top 10 of them are the fixed tutorial segments below.
        int segmentsOnScreenCount = Mathf.RoundToInt(SingletonGameObject<SettingsManager>.Instance.SegmentsOnScreenCountByLevel.Evaluate(SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel));

        Column column = SingletonGameObject<GameplayManager>.Instance.Column;
        column.Clear();

        // Random filler at the bottom, segmentsOnScreenCount - 10 of them; a count of 10 or less
        // makes none. Example: 14 gives 4 fillers.
        for (int i = 0; i < segmentsOnScreenCount - 10; i++) {
            column.GenerateRandomSegment(animated: false, allowRecurringEntities: false);
        }

        // The fixed top ten use entities 0, 1 and 2 of the current skin. The first ring has entity
        // 2, matching the stage-1 segment, and the next ring has entity 1, matching the stage-2
        // segment.
        column.GenerateSegment(possibleEntities[0], animated: false);
        column.GenerateSegment(possibleEntities[1], animated: false);
        column.GenerateSegment(possibleEntities[0], animated: false);
        column.GenerateSegment(possibleEntities[0], animated: false);

        column.GenerateSegment(possibleEntities[1], animated: false);
        column.GenerateSegment(possibleEntities[1], animated: false);

        m_stage1Segment = column.GenerateSegment(possibleEntities[2], animated: false);
        m_stage2Segment = column.GenerateSegment(possibleEntities[1], animated: false);

        column.GenerateSegment(possibleEntities[1], animated: false);

        m_stage3Segment = column.GenerateSegment(possibleEntities[0], animated: false);

        SingletonGameObject<GameplayManager>.Instance.RespawnCurrentRing(possibleEntities[2]);
        SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(delegate {
            SingletonGameObject<GameplayManager>.Instance.RespawnNextRing(possibleEntities[1]);
        }, 0.001f);
    }

    #endregion

    #region Screen Handling

    /// <summary>
    /// Resumes time, hides the screen and locks input again, then hands the tap to
    /// GameplayManager.OnTap.
    /// </summary>
    public void OnStage1ScreenTap() {
        Time.timeScale = 1;
        m_stage1Screen.SetActive(false);

        SetPlayerInputEnabled(false);
        SingletonGameObject<GameplayManager>.Instance.OnTap();
    }

    public void OnStage2ScreenTap() {
        Time.timeScale = 1;
        m_stage2Screen.SetActive(false);

        SetPlayerInputEnabled(false);
        SingletonGameObject<GameplayManager>.Instance.OnTap();
    }

    /// <summary>
    /// Unlike the first two, this does not lock input again, and the tutorial is destroyed right
    /// after the tap.
    /// </summary>
    public void OnStage3ScreenTap() {
        Time.timeScale = 1;
        m_stage3Screen.SetActive(false);

        SingletonGameObject<GameplayManager>.Instance.OnTap();
        FinishTutorial();
    }

    #endregion
}
