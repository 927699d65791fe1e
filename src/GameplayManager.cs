/*
 * Runs a ring-dropping round in one of three modes. It builds a column of segments and keeps one
 * falling current ring and one waiting next ring. A tap resolves the current ring against the
 * column segments it overlaps. Rings that miss or fall past the limit pile up as wasted rings
 * outside endless mode, and a round ends when the endless column is cleared or the pile grows too
 * high. Game-state changes from MainManager start rounds, Update drives time and falling, and
 * OnTap resolves rings. Persistent values are loaded in Init and saved when rounds end or levels
 * complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameplayManager : SingletonGameObject<GameplayManager>
{
    /// <summary>
    /// Undefined is the mode until a Start method runs. In it, CurrentRingFallingSpeed and
    /// CurrentSkin throw, while the geometry properties fall back to the general settings.
    /// </summary>
    public enum GameMode
    {
        Undefined,
        Endless,
        Challenge,
        Hard
    }

    public Action EventEndlessGameplayStarted;
    /// <summary>
    /// The bool is true only when StopGameIfConditionsAreMet sees the endless column cleared. Every
    /// failure passes false, including hard and challenge rounds ended by
    /// StopGameIfConditionsAreMet.
    /// </summary>
    public Action<bool> EventEndlessGameplayFinished;
    public Action<int, int> EventCurrentScoreChanged;
    public Action<int> EventEndlessModeHighScoreChanged;
    public Action<int> EventHardModeHighScoreChanged;
    public Action<int> EventEndlessModeLevelChanged;
    public Action<int> EventCurrentMoneyChanged;
    public Action<int> EventComboPerformed;
    public Action EventSingleRingShrinked;
    public Action EventChangeVisualAppearence;

    /// <summary>
    /// LoadGameState and SaveGameState use these same keys, so a renamed key no longer matches
    /// values stored under the old one.
    /// </summary>
    private const string kHighScoreKey = "HighScore";
    private const string kHardModeHighScoreKey = "HardModeHighScore";
    private const string kEndlessModeLevelKey = "EndlessModeLevel";
    private const string kCurrentMoneyKey = "CurrentMoney";
    private const string kCurrentSkinIdKey = "CurrentSkinId";
    private const string kCompletedLevelsIdsKey = "CompletedLevelsIds";
    private const string kUnlockedLevelsIdsKey = "UnlockedLevelsIds";


    public int CurrentScore
    {
        get
        {
            return m_currentScore;
        }
        private set
        {
            // Events fire only on a real change. Assigning the same score again raises nothing and
            // does not re-check the high scores.
            if (m_currentScore != value)
            {
                int lastScore = m_currentScore;
                m_currentScore = value;
                // The second argument is the delta. Going from 10 to 25 raises (25, 15), and the
                // reset to 0 at a round start raises a negative delta.
                EventCurrentScoreChanged.SafeInvoke(m_currentScore, m_currentScore - lastScore);

                // Only the high score of the active mode follows the score upward, so challenge
                // scores never change either high score.
                if (m_currentScore > EndlessModeHighScore && CurrentGameMode == GameMode.Endless)
                {
                    EndlessModeHighScore = m_currentScore;
                }
                if (m_currentScore > HardModeHighScore && CurrentGameMode == GameMode.Hard)
                {
                    HardModeHighScore = m_currentScore;
                }
            }
        }
    }

    public int EndlessModeHighScore
    {
        get
        {
            return m_endlessModeHighScore;
        }
        private set
        {
            // LoadGameState assigns this during Init, so a listener already subscribed hears the
            // loaded value once.
            if (m_endlessModeHighScore != value)
            {
                m_endlessModeHighScore = value;
                EventEndlessModeHighScoreChanged.SafeInvoke(m_endlessModeHighScore);
            }
        }
    }

    public int HardModeHighScore
    {
        get
        {
            return m_hardModeHighScore;
        }
        private set
        {
            if (m_hardModeHighScore != value)
            {
                m_hardModeHighScore = value;
                EventHardModeHighScoreChanged.SafeInvoke(m_hardModeHighScore);
            }
        }
    }


    //Level number of endless mode
    public int EndlessModeLevel
    {
        get
        {
            return m_endlessModeLevel;
        }
        set
        {
            // StopGameIfConditionsAreMet raises this by one each time an endless column is
            // cleared. The value is persisted only by SaveGameState.
            if (m_endlessModeLevel != value)
            {
                m_endlessModeLevel = value;
                EventEndlessModeLevelChanged.SafeInvoke(m_endlessModeLevel);
            }
        }
    }

    public int CurrentMoney
    {
        get
        {
            return m_currentMoney;
        }
        set
        {
            // Combos in endless and hard add to this, and first-time challenge completions add the
            // level reward. It reaches storage only through SaveGameState.
            if (m_currentMoney != value)
            {
                m_currentMoney = value;
                EventCurrentMoneyChanged.SafeInvoke(m_currentMoney);
            }
        }
    }

    public int CurrentSkinId
    {
        get
        {
            return m_currentSkinId;
        }
        set
        {
            // Unlike the other setters, this raises no event. CurrentSkin reads it only in
            // challenge and hard modes.
            if (m_currentSkinId != value)
            {
                m_currentSkinId = value;
            }
        }
    }

    public float EndlessModeLevelCompletionPercent
    {
        get
        {
            // The segments still to come are those not yet spawned plus those still playable on
            // the column.
            int segmentsLeftCount = SegmentsLeftToSpawnInEndlessMode + Column.GetPlayableSegmentsCount();
            int segmentsOnScreenCount = Mathf.RoundToInt(SingletonGameObject<SettingsManager>.Instance.SegmentsOnScreenCountByLevel.Evaluate(EndlessModeLevel));
            // The total is the on-screen count plus the curve's extra rings, rounded after adding,
            // so a fractional curve value still counts.
            int additionalRingsCount = Mathf.RoundToInt(segmentsOnScreenCount + SingletonGameObject<SettingsManager>.Instance.AdditionalRingsByLevel.Evaluate(EndlessModeLevel));

            // The result is a fraction from 0 up to 1. For example, a total of 20 with 5 left to
            // spawn and 3 playable gives 1 - 8/20 = 0.6.
            return 1 - ((float)segmentsLeftCount / additionalRingsCount);
        }
    }

    /// <summary>
    /// While true, Update and OnTap return at once and MoveObjectCoroutine holds still. Round
    /// starts and continuations set it and clear it again after 1.5 seconds.
    /// </summary>
    public bool IsPaused { get; set; }
    /// <summary>
    /// Set true when an endless round starts and false by ContinueEndlessGame, so one continuation
    /// is offered per started endless round.
    /// </summary>
    public bool IsContinuationAvailable { get; private set; }

    /// <summary>
    /// Set only when an endless column is cleared. DoGeneralGamePreparations reads it to carry the
    /// score into the next endless round, then clears it.
    /// </summary>
    public bool IsLastLevelCompletedSuccessfully { get; private set; }

    /// <summary>
    /// Set from AdditionalRingsByLevel when an endless round starts. It is read by
    /// EndlessModeLevelCompletionPercent.
    /// </summary>
    public int SegmentsLeftToSpawnInEndlessMode { get; set; }

    /// <summary>
    /// Combos and fully matching rings raise this, and a mixed match, a round start or a
    /// continuation resets it. In endless mode it multiplies both the score and the falling speed.
    /// </summary>
    public int CurrentPerfectMatchStreak { get; private set; }

    /// <summary>
    /// Counts rings resolved in a row against at least one matching segment. When it reaches
    /// ResolvedRingsInARowToRemoveWastedRing, the top wasted rings are removed and the count
    /// restarts; misses and fallen rings reset it.
    /// </summary>
    public int ResolvedRingsInARowCount { get; private set; }

    public float CurrentRingFallingSpeed
    {
        get
        {
            switch(CurrentGameMode)
            {
                case GameMode.Endless:
                    // Endless speed is the level curve scaled by the streak curve. For example,
                    // 2.0 times a modifier of 1.25 falls 2.5 units per second.
                    float ringFallingSpeed = SingletonGameObject<SettingsManager>.Instance.RingFallingSpeedByLevel.Evaluate(EndlessModeLevel);
                    float scoreModifier = SingletonGameObject<SettingsManager>.Instance.RingFallingSpeedStreakModifier.Evaluate(CurrentPerfectMatchStreak);
                    return ringFallingSpeed * scoreModifier;
                case GameMode.Challenge:
                    // Challenge and hard speeds follow curves over m_gameplayTime, which stops
                    // advancing while paused.
                    return m_currentLevel.RingFallingSpeedCurve.Evaluate(m_gameplayTime);
                case GameMode.Hard:
                    return SingletonGameObject<SettingsManager>.Instance.HardModeSettins.RingFallingSpeedCurve.Evaluate(m_gameplayTime);
                default:
                    throw new NotImplementedException("Unknown game mode: " + CurrentGameMode);
            }
        }
    }
    public SkinSettings CurrentSkin
    {
        get
        {
            switch(CurrentGameMode)
            {
                case GameMode.Endless:
                    int skinsCount = SingletonGameObject<SettingsManager>.Instance.SkinSettingsList.Count;
                    // Endless skins cycle by level. With 4 skins the inner modulus is 6: level 1
                    // gives (1+1)%4 = 2, level 2 gives 4%4 = 0, and level 5 gives (5+5)%4 = 2.
                    int skinId = (EndlessModeLevel + (EndlessModeLevel % (skinsCount + 2))) % skinsCount;
                    return SingletonGameObject<SettingsManager>.Instance.SkinSettingsList[skinId];
                // Challenge and hard modes use the skin that the player selected in the shop.
                case GameMode.Challenge:
                case GameMode.Hard:
                    // List.Find returns the default value when no skin matches CurrentSkinId, so
                    // that id must exist in SkinSettingsList.
                    return SingletonGameObject<SettingsManager>.Instance.SkinSettingsList.Find(x => x.Id == CurrentSkinId);
                default:
                    throw new NotImplementedException("Unknown game mode: " + CurrentGameMode);
            }
        }
    }
    public float CurrentRingHeight
    {
        get
        {
            // The geometry properties below share one rule. Challenge uses the level's value only
            // when it is above zero, and otherwise the general setting. Hard always uses
            // HardModeSettins, and endless and Undefined use the general settings.
            switch (CurrentGameMode)
            {
                case GameMode.Endless:
                    return SingletonGameObject<SettingsManager>.Instance.RingHeight;
                case GameMode.Challenge:
                    if (CurrentLevel != null && CurrentLevel.RingHeight > 0)
                    {
                        return CurrentLevel.RingHeight;
                    }
                    return SingletonGameObject<SettingsManager>.Instance.RingHeight;
                case GameMode.Hard:
                    return SingletonGameObject<SettingsManager>.Instance.HardModeSettins.RingHeight;
                default:
                    return SingletonGameObject<SettingsManager>.Instance.RingHeight;
            }
        }
    }
    public float CurrentRingInnerRadius
    {
        get
        {
            switch (CurrentGameMode)
            {
                case GameMode.Endless:
                    return SingletonGameObject<SettingsManager>.Instance.RingInnerRadius;
                case GameMode.Challenge:
                    if (CurrentLevel != null && CurrentLevel.RingInnerRadius > 0)
                    {
                        return CurrentLevel.RingInnerRadius;
                    }
                    return SingletonGameObject<SettingsManager>.Instance.RingInnerRadius;
                case GameMode.Hard:
                    return SingletonGameObject<SettingsManager>.Instance.HardModeSettins.RingInnerRadius;
                default:
                    return SingletonGameObject<SettingsManager>.Instance.RingInnerRadius;
            }
        }
    }
    public float CurrentRingOuterRadius
    {
        get
        {
            switch (CurrentGameMode)
            {
                case GameMode.Endless:
                    return SingletonGameObject<SettingsManager>.Instance.RingOuterRadius;
                case GameMode.Challenge:
                    if (CurrentLevel != null && CurrentLevel.RingOuterRadius > 0)
                    {
                        return CurrentLevel.RingOuterRadius;
                    }
                    return SingletonGameObject<SettingsManager>.Instance.RingOuterRadius;
                case GameMode.Hard:
                    return SingletonGameObject<SettingsManager>.Instance.HardModeSettins.RingOuterRadius;
                default:
                    return SingletonGameObject<SettingsManager>.Instance.RingOuterRadius;
            }
        }
    }
    public float CurrentSegmentHeight
    {
        get
        {
            switch (CurrentGameMode)
            {
                case GameMode.Endless:
                    // Endless segment height comes from a per-level curve rather than the fixed
                    // ColumnSegmentHeight used as the fallback elsewhere.
                    return SingletonGameObject<SettingsManager>.Instance.SegmentHeightByLevel.Evaluate(EndlessModeLevel);
                case GameMode.Challenge:
                    if (CurrentLevel != null && CurrentLevel.SegmentsHeight > 0)
                    {
                        return CurrentLevel.SegmentsHeight;
                    }
                    return SingletonGameObject<SettingsManager>.Instance.ColumnSegmentHeight;
                case GameMode.Hard:
                    return SingletonGameObject<SettingsManager>.Instance.HardModeSettins.SegmentsHeight;
                default:
                    return SingletonGameObject<SettingsManager>.Instance.ColumnSegmentHeight;
            }
        }
    }
    public float CurrentSegmentRadius
    {
        get
        {
            switch (CurrentGameMode)
            {
                case GameMode.Endless:
                    return SingletonGameObject<SettingsManager>.Instance.ColumnSegmentRadius;
                case GameMode.Challenge:
                    if (CurrentLevel != null && CurrentLevel.SegmentsRadius > 0)
                    {
                        return CurrentLevel.SegmentsRadius;
                    }
                    return SingletonGameObject<SettingsManager>.Instance.ColumnSegmentRadius;
                case GameMode.Hard:
                    return SingletonGameObject<SettingsManager>.Instance.HardModeSettins.SegmentsRadius;
                default:
                    return SingletonGameObject<SettingsManager>.Instance.ColumnSegmentRadius;
            }
        }
    }
    public int CurrentSegmentsOnScreenCount
    {
        get
        {
            switch (CurrentGameMode)
            {
                case GameMode.Endless:
                    // Endless rounds the per-level curve to a whole segment count. A value of 7.5
                    // gives 8.
                    return Mathf.RoundToInt(SingletonGameObject<SettingsManager>.Instance.SegmentsOnScreenCountByLevel.Evaluate(SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel));
                case GameMode.Challenge:
                    if (CurrentLevel != null && CurrentLevel.SegmentsOnScreenCount > 0)
                    {
                        return CurrentLevel.SegmentsOnScreenCount;
                    }
                    return SingletonGameObject<SettingsManager>.Instance.SegmentsOnScreenCount;
                case GameMode.Hard:
                    return SingletonGameObject<SettingsManager>.Instance.HardModeSettins.SegmentsOnScreenCount;
                default:
                    return SingletonGameObject<SettingsManager>.Instance.SegmentsOnScreenCount;
            }
        }
    }

    public Column Column { get; private set; }

    public Ring CurrentRing { get; private set; }

    public Ring NextRing { get; private set; }

    public float GameplayTime
    {
        get
        {
            return m_gameplayTime;
        }
    }

    public GameMode CurrentGameMode
    {
        get
        {
            return m_currentGameMode;
        }
    }

    /// <summary>
    /// Returns the live stack, not a copy. Its top is the most recently wasted ring, and
    /// RemoveWastedRings pops from there.
    /// </summary>
    public Stack<Ring> CurrentWastedRings
    {
        get
        {
            return m_wastedRings;
        }
    }

    public Level CurrentLevel
    {
        get
        {
            return m_currentLevel;
        }
    }

    /// <summary>
    /// Both lists are returned live. A caller that changes them changes what SaveGameState writes
    /// next.
    /// </summary>
    public List<int> CompletedLevels
    {
        get
        {
            return m_completedLevelsIds;
        }
    }

    public List<int> UnlockedLevelsIds
    {
        get
        {
            return m_unlockedLevelsIds;
        }
    }

    /// <summary>
    /// OnlevelCompleted sets this to true when a level is completed for the first time.
    /// </summary>
    public bool CurrentLevelWasCompletedTheVeryFirstTime;

    private int m_endlessModeLevel = 1;

    /// <summary>
    /// The column and the pre-stacked challenge wasted rings sit at m_columnSpawnPoint. New rings
    /// slide down onto m_ringSpawnPoint.
    /// </summary>
    [SerializeField] private Transform m_columnSpawnPoint;
    [SerializeField] private Transform m_ringSpawnPoint;

    /// <summary>
    /// Holds every ring wasted outside endless mode. Their summed Size times CurrentRingHeight sets
    /// the limit plane.
    /// </summary>
    private Stack<Ring> m_wastedRings = new Stack<Ring>();

    private List<int> m_completedLevelsIds = new List<int>();  // ids of level for the Challenge mode, that were already completed,
                                                               // so that game rewards only the first completion of each level 
    private List<int> m_unlockedLevelsIds = new List<int>();  // ids of level for the Challenge mode, that are available to player to play,

  
    /// <summary>
    /// Kept so that a new next-ring slide can stop one still running. The coroutine clears it
    /// itself when it finishes.
    /// </summary>
    private Coroutine m_moveNextRingCoroutine;

    /// <summary>
    /// Dirty flag for the cached m_limitPlaneHeight. Any change to the wasted stack, and any round
    /// start, must set it, or GetLimitPlaneHeight keeps returning a stale height.
    /// </summary>
    private bool m_needToRecalculateLimitPlaneHeight = true;
    private float m_limitPlaneHeight;  // Height of the plane over the column above which having a ring touching it the game ends
    private int m_currentScore = 0;

    private int m_endlessModeHighScore = 0;
    private int m_hardModeHighScore = 0;

    private int m_currentMoney;
    private int m_currentSkinId;

    /// <summary>
    /// Advances only in Update while unpaused and in a gameplay state, unlike the Time.time stamps
    /// below.
    /// </summary>
    private float m_gameplayTime = 0;  // Time elapsed since the last game start
    /// <summary>
    /// Compared against Time.time in OnTap, so taps are ignored for InputLockingDelayAfterRingSpawn
    /// seconds after each ring is promoted.
    /// </summary>
    private float m_nextActionAllowedTime;  // Time when it's allowed to start the next resolving of the current ring and spawn
                                            // of the next one
    private float m_minNextRingMovingStartTime;  // Minimum time when it's allowed to start the next ring moving towards the center
    /// <summary>
    /// Measured in gameplay time. Each round start sets it to one period, because m_gameplayTime
    /// starts at 0.
    /// </summary>
    private float m_nextVisualAppearenceChangeTime;

    private GameMode m_currentGameMode = GameMode.Undefined;
    private Transform m_shattersLimiter;  // The object, that limits physics-based shatters spreading, but otherwise has no pnurpose

    private Level m_currentLevel;  // Current level information, in case of game in the level completion mode


    protected override void Init()
    {
        // Stored values are loaded before anything else reads the level, skin or money.
        base.Init();
        LoadGameState();

        Column = new GameObject("Column").AddComponent<Column>();
        Column.transform.position = m_columnSpawnPoint.position;
        GameObject shattersLimiterGo = new GameObject("ShattersLimiter");
        shattersLimiterGo.layer = LayerMask.NameToLayer("ShattersLimiter");
        m_shattersLimiter = shattersLimiterGo.transform;
        CapsuleCollider shattersLimiterCaspule = shattersLimiterGo.AddComponent<CapsuleCollider>();
        // No mode is set yet during Init, so this reads the general RingOuterRadius.
        shattersLimiterCaspule.radius = CurrentRingOuterRadius;
        shattersLimiterCaspule.height = 10 * shattersLimiterCaspule.radius;
        // With radius r, the capsule is 10r tall and centred 4r below its transform, so it spans
        // from 9r below to r above. With r = 2, it covers y from -18 to +2 around the limit plane
        // that Update moves it to.
        shattersLimiterCaspule.center = -Vector3.up * 4 * shattersLimiterCaspule.radius;

        SingletonGameObject<MainManager>.Instance.EventGameStateChanged += OnGameStateChanged;
        // The handler is called once by hand so that a start state already set before this
        // subscription still begins a round.
        OnGameStateChanged(SingletonGameObject<MainManager>.Instance.GameState);

        SingletonGameObject<InputManager>.Instance.EventTapDetected += OnTap;
    }

    protected override void DeInit()
    {
        // Each unsubscription runs only when the other singleton's TryInstance is non-null.
        if (SingletonGameObject<MainManager>.TryInstance != null)
        {
            SingletonGameObject<MainManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
        }
        if (SingletonGameObject<InputManager>.TryInstance != null)
        {
            SingletonGameObject<InputManager>.Instance.EventTapDetected -= OnTap;
        }

        base.DeInit();
    }

    void Update()
    {
        if (IsPaused)
        {
            return;
        }

        // Gameplay logic runs only in the three gameplay states. LevelGoalsPreview, menus and the
        // result screen freeze the round.
        if (SingletonGameObject<MainManager>.Instance.GameState == GameState.EndlessGameplay ||
            SingletonGameObject<MainManager>.Instance.GameState == GameState.ChallengeGameplay ||
            SingletonGameObject<MainManager>.Instance.GameState == GameState.HardGameplay)
        {
            m_gameplayTime += Time.deltaTime;
            // The visual change repeats every VisualAppearenceChangePeriod of gameplay time. Bonus
            // combos also reset this timer in TryResolveCurrentRing.
            if (m_gameplayTime > m_nextVisualAppearenceChangeTime)
            {
                EventChangeVisualAppearence.SafeInvoke();
                m_nextVisualAppearenceChangeTime = m_gameplayTime + SingletonGameObject<SettingsManager>.Instance.VisualAppearenceChangePeriod;
                SingletonGameObject<AudioManager>.Instance.PlayRandomSound("CameraMove", "CameraMove1");
            }

            // A missing next ring is respawned here, but only once gameplay time passes
            // InputLockingDelayAfterRingSpawn. This also retries when an earlier spawn found no
            // entities to offer.
            if (NextRing == null && m_gameplayTime >= SingletonGameObject<SettingsManager>.Instance.InputLockingDelayAfterRingSpawn)
            {
                TrySpawnNextRing();
            }

            float limitHeight = GetLimitPlaneHeight();
            // The shatters limiter follows the limit plane every frame, so it rises as wasted
            // rings pile up.
            m_shattersLimiter.transform.position = Vector3.up * limitHeight;

            if (CurrentRing != null)
            {
                CurrentRing.transform.Translate(-Vector3.up * CurrentRingFallingSpeed * Time.deltaTime);

                // The ring's position is its bottom, so the round reacts when the bottom sinks
                // below the limit plane.
                if (CurrentRing.transform.position.y < limitHeight)
                {
                    // In endless mode this ends the round. CurrentRing is left set and the manager
                    // paused, so ContinueEndlessGame can later return that ring to the pool.
                    if (CurrentGameMode == GameMode.Endless)
                    {
                        SingletonGameObject<GameCenterManager>.Instance.ReportScore(CurrentScore);
                        SaveGameState();
                        SingletonGameObject<MainManager>.Instance.GameState = GameState.ResultScreen;
                        IsPaused = true;

                        EventEndlessGameplayFinished.SafeInvoke(false);                        
                    }
                    else
                    {
                        // In other modes the ring is stacked before StopGameIfConditionsAreMet
                        // runs, so the height check already counts it.
                        CurrentRing.ConvertToFreeFalling();
                        AddToWastedRingsIfNecessary(CurrentRing);
                        CurrentRing = null;

                        StopGameIfConditionsAreMet();
                        TryStartNextRing();
                        ResolvedRingsInARowCount = 0;

                        m_needToRecalculateLimitPlaneHeight = true;
                    }
                }
            }
            else
            {
                // The next ring is promoted once the combo delay from TryResolveCurrentRing has
                // passed.
                TryStartNextRing();
            }

            if (CurrentGameMode == GameMode.Challenge)
            {
                // The challenge level is updated only after the ring logic of the same frame.
                m_currentLevel.Update();
            }
        }
    }

    /// <summary>
    /// Endless mode never stacks wasted rings, so its limit plane stays at 10% of one ring height.
    /// </summary>
    private void AddToWastedRingsIfNecessary(Ring ring)
    {
        if (CurrentGameMode != GameMode.Endless)
        {
            m_wastedRings.Push(ring);
            m_needToRecalculateLimitPlaneHeight = true;
        }
    }

    /// <summary>
    /// Resumes the failed endless round in place. The stalled ring goes back to the pool, while the
    /// column, score, gameplay time and waiting ring are kept. IsContinuationAvailable is cleared
    /// so it cannot run twice.
    /// </summary>
    public void ContinueEndlessGame()
    {
        IsContinuationAvailable = false;
        SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(CurrentRing);
        CurrentRing = null;
        CurrentPerfectMatchStreak = 0;
        m_currentGameMode = GameMode.Endless;

        SingletonGameObject<MainManager>.Instance.GameState = GameState.EndlessGameplay;
        IsPaused = true;
        SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(() => IsPaused = false, 1.5f);

        EventEndlessGameplayStarted.SafeInvoke();
    }

    /// <summary>
    /// The mode is set before DoGeneralGamePreparations, which checks it to keep the score after a
    /// cleared endless level. The pooled rings are returned before the column is cleared and the
    /// pools are repopulated.
    /// </summary>
    private void StartEndlessGame()
    {
        IsContinuationAvailable = true;

        m_currentGameMode = GameMode.Endless;

        // This is the number of rings still to come beyond those already on screen, the same curve
        // that EndlessModeLevelCompletionPercent uses.
        SegmentsLeftToSpawnInEndlessMode = Mathf.RoundToInt(SingletonGameObject<SettingsManager>.Instance.AdditionalRingsByLevel.Evaluate(EndlessModeLevel));

        DoGeneralGamePreparations();

        Column.Clear();
        SingletonGameObject<ContentManager>.Instance.RepopulatePools();

        for (int i = 0; i < CurrentSegmentsOnScreenCount; i++)
        {
            // Built at once: a segment that is still growing counts as shrinking, and the first
            // ring could not be picked.
            Column.GenerateRandomSegment(animated: false);
        }

        // The column must offer at least one entity here, because an empty list would make the
        // index below throw.
        List<Entity> possibleEntities = GetPossibleEntitiesToSpawn();
        // The first ring is placed straight at the spawn point, without sliding. Setting
        // CurrentRing before TrySpawnNextRing keeps the new next ring waiting instead of being
        // promoted at once.
        CurrentRing = SingletonGameObject<ContentManager>.Instance.GetRingFromPool(possibleEntities[UnityEngine.Random.Range(0, possibleEntities.Count)], 1);
        CurrentRing.transform.position = m_ringSpawnPoint.position;

        TrySpawnNextRing();

        SingletonGameObject<MainManager>.Instance.GameState = GameState.EndlessGameplay;

        EventEndlessGameplayStarted.SafeInvoke();
    }

    /// <summary>
    /// No first ring is placed. TrySpawnNextRing promotes its ring at once, because CurrentRing is
    /// null and m_minNextRingMovingStartTime was reset to 0. Unlike the endless start, no start
    /// event is raised.
    /// </summary>
    public void StartHardGame()
    {
        m_currentGameMode = GameMode.Hard;

        DoGeneralGamePreparations();

        Column.Clear();
        SingletonGameObject<ContentManager>.Instance.RepopulatePools();

        for (int i = 0; i < CurrentSegmentsOnScreenCount; i++)
        {
            Column.GenerateRandomSegment(animated: false);
        }
        TrySpawnNextRing();

        SingletonGameObject<MainManager>.Instance.GameState = GameState.HardGameplay;
    }

    /// <summary>
    /// Requires levelId to exist in SettingsManager.Levels, because Find returns null otherwise and
    /// the subscription would throw. OnlevelCompleted and DeInitCurrentLevel both remove the
    /// handler again.
    /// </summary>
    public void StartChallengeGame(int levelId)
    {
        m_currentGameMode = GameMode.Challenge;

        m_currentLevel = SingletonGameObject<SettingsManager>.Instance.Levels.Find(x => x.Id == levelId);
        m_currentLevel.EventLevelCompleted += OnlevelCompleted;

        DoGeneralGamePreparations();

        Column.Clear();
        SingletonGameObject<ContentManager>.Instance.RepopulatePools();

        for (int i = 0; i < CurrentSegmentsOnScreenCount; i++)
        {
            Column.GenerateRandomSegment(animated: false);
        }

        // Because no current ring exists, the spawned ring is promoted at once, as in
        // StartHardGame.
        TrySpawnNextRing();

        // The level begins with WastedRingsAmount full-size rings already stacked. They are
        // skipped if the skin has no entities.
        for (int i = 0; i < m_currentLevel.WastedRingsAmount; i++)
        {
            List<Entity> entities = CurrentSkin.Entities;
            if (entities.Count > 0)
            {
                Entity entity = entities[UnityEngine.Random.Range(0, entities.Count)];
                Ring wastedRing = SingletonGameObject<ContentManager>.Instance.GetRingFromPool(entity, 1);
                // The height counts one ring height per ring already stacked. With a ring height
                // of 0.5, the third pre-made ring is placed 1.0 above the column spawn point.
                float totalHeight = 0;
                foreach (Ring ring in m_wastedRings)
                {
                    totalHeight += CurrentRingHeight;
                }
                wastedRing.transform.position = m_columnSpawnPoint.position + Vector3.up * totalHeight;
                wastedRing.ConvertToFreeFalling();
                AddToWastedRingsIfNecessary(wastedRing);
            }
        }
        m_currentLevel.Init();
        // This ends in LevelGoalsPreview rather than a gameplay state, so Update does not move
        // anything until the state changes again.
        SingletonGameObject<MainManager>.Instance.GameState = GameState.LevelGoalsPreview;
    }

    public void DeInitCurrentLevel()
    {
        // Requires m_currentLevel to be set. Removing a handler that OnlevelCompleted has already
        // removed does nothing in C#.
        m_currentLevel.EventLevelCompleted -= OnlevelCompleted;
        m_currentLevel.DeInit();
    }

    /// <summary>
    /// Shared reset for every round start. It returns the current, next and wasted rings to the
    /// pool, resets the score unless an endless round follows a cleared endless level, clears the
    /// timers and counters, and pauses for 1.5 seconds.
    /// </summary>
    private void DoGeneralGamePreparations()
    {
        if (CurrentRing != null)
        {
            SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(CurrentRing);
            CurrentRing = null;
        }
        if (NextRing != null)
        {
            SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(NextRing);
            NextRing = null;
        }
        // The stack cannot be cleared while it is enumerated, so Clear comes after the loop.
        foreach (Ring ring in m_wastedRings)
        {
            SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring);
        }
        m_wastedRings.Clear();

        // The mode has already been switched by the caller. The score survives only from a cleared
        // endless level into the next endless round.
        if (CurrentGameMode != GameMode.Endless || !IsLastLevelCompletedSuccessfully)
        {
            CurrentScore = 0;
        }
        IsLastLevelCompletedSuccessfully = false;
        CurrentPerfectMatchStreak = 0;

        // The combo delay is reset so that an earlier round's stamp cannot hold back the first
        // ring.
        m_minNextRingMovingStartTime = 0;
        m_gameplayTime = 0;
        ResolvedRingsInARowCount = 0;
        m_nextVisualAppearenceChangeTime = SingletonGameObject<SettingsManager>.Instance.VisualAppearenceChangePeriod;

        m_needToRecalculateLimitPlaneHeight = true;

        IsPaused = true;
        SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(() => IsPaused = false, 1.5f);

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Replaces the waiting ring with one of the given entity. The one-element list makes the
    /// choice certain, and the ring slides in again from above.
    /// </summary>
    public void RespawnNextRing(Entity entity)
    {
        SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(NextRing);
        NextRing = null;

        TrySpawnNextRing(new List<Entity> { entity });
    }

    /// <summary>
    /// Requires a current ring. The replacement keeps the old position but is full size, whatever
    /// the old ring's Size was.
    /// </summary>
    public void RespawnCurrentRing(Entity entity)
    {
        Ring ringToRespawn = CurrentRing;
        Vector3 position = ringToRespawn.transform.position;
        SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(CurrentRing);

        CurrentRing = SingletonGameObject<ContentManager>.Instance.GetRingFromPool(entity, 1);
        CurrentRing.transform.position = position;
    }

    /// <summary>
    /// Only one waiting ring exists at a time. An empty entity list spawns nothing, and Update
    /// retries while NextRing stays null.
    /// </summary>
    private void TrySpawnNextRing(List<Entity> possibleEntities = null)
    {
        if (NextRing != null)
        {
            return;
        }

        possibleEntities = possibleEntities ?? GetPossibleEntitiesToSpawn();
        if (possibleEntities.Count > 0)
        {
            Entity entity = possibleEntities[UnityEngine.Random.Range(0, possibleEntities.Count)];
            NextRing = SingletonGameObject<ContentManager>.Instance.GetRingFromPool(entity, 1);
            // The ring starts 5 units above the spawn point and slides down over 0.5 seconds.
            NextRing.transform.position = m_ringSpawnPoint.position + Vector3.up*5;

            // An earlier slide may still be running, so it is stopped before the new ring starts
            // its own.
            if (m_moveNextRingCoroutine != null)
            {
                StopCoroutine(m_moveNextRingCoroutine);
                m_moveNextRingCoroutine = null;
            }
            m_moveNextRingCoroutine = StartCoroutine(MoveObjectCoroutine(NextRing.transform, m_ringSpawnPoint.position, 0.5f));

            // With no current ring, the new ring is promoted at once when the combo delay allows.
            if (CurrentRing == null)
            {
                TryStartNextRing();
            }
        }
    }

    private void TryStartNextRing()
    {
        if (NextRing == null)
        {
            return;
        }

        // The combo delay is measured in Time.time, so it keeps running while the manager is
        // paused.
        if (Time.time < m_minNextRingMovingStartTime)
        {
            return;
        }

        // Promotion does not move the ring: it falls from wherever it is. Taps stay locked for
        // InputLockingDelayAfterRingSpawn seconds.
        CurrentRing = NextRing;
        NextRing = null;
        m_nextActionAllowedTime = Time.time + SingletonGameObject<SettingsManager>.Instance.InputLockingDelayAfterRingSpawn;
    }

    /// <summary>
    /// Swaps the waiting ring for the skin's combo ring. An explosion effect is left at its
    /// position and destroyed after 1 second, and a glow effect is parented to the new ring so the
    /// glow moves with it.
    /// </summary>
    private void TryUpgradeNextRing()
    {
        if (NextRing == null)
        {
            return;
        }

        SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(NextRing);
        GameObject comboRingEffect = GameObject.Instantiate(SingletonGameObject<SettingsManager>.Instance.ComboRingExplosionEffect);
        comboRingEffect.transform.position = NextRing.transform.position;
        SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(() => GameObject.Destroy(comboRingEffect), 1);

        Ring newnextRing = SingletonGameObject<ContentManager>.Instance.GetRingFromPool(CurrentSkin.ComboRingEntity, 1);
        GameObject comboRingEffect2 = GameObject.Instantiate(SingletonGameObject<SettingsManager>.Instance.ComboRingGlowEffect);
        comboRingEffect2.transform.SetParent(newnextRing.transform);
        comboRingEffect2.transform.localPosition = Vector3.zero;

        newnextRing.transform.position = NextRing.transform.position;

        NextRing = newnextRing;
    }

    private void RespawnNextRingIfNecessary()
    {
        // A waiting combo ring is always kept.
        if (NextRing == null || NextRing.Entity.Type == CurrentSkin.ComboRingEntity.Type)
        {
            return;
        }

        // ignoreNextRing: true skips dropping the current ring's entity. CurrentRing is still set
        // at this point, because TryResolveCurrentRing clears it only afterwards.
        List<Entity> possibleEntities = GetPossibleEntitiesToSpawn(ignoreNextRing: true);
        // A waiting ring whose entity the column no longer offers shrinks away and is replaced
        // from the same list.
        if (!possibleEntities.Exists((e) => e == NextRing.Entity))
        {
            NextRing.PlayShrinkAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime, (ring) =>
                SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring));
            NextRing = null;
            TrySpawnNextRing(possibleEntities);
        }
    }

    /// <summary>
    /// Matches the current ring against the segments spanning its height. Possible outcomes are a
    /// bonus combo ring, a segment combo, a full match, a mixed match that slices the ring, or a
    /// miss. It returns false only for an endless miss, which ends the round and leaves CurrentRing
    /// set; otherwise CurrentRing ends null.
    /// </summary>
    private bool TryResolveCurrentRing()
    {
        List<ColumnSegment> segmentsTouchingRing = Column.GetSegmentsTouchingHeightRange(CurrentRing.transform.position.y, CurrentRing.transform.position.y + CurrentRingHeight);

        // The combo ring resolves whatever it touches. It does not raise the streak and does not
        // count toward ResolvedRingsInARowCount.
        if (CurrentRing.Entity.Type == CurrentSkin.ComboRingEntity.Type)
        {
            EventChangeVisualAppearence.SafeInvoke();
            m_nextVisualAppearenceChangeTime = m_gameplayTime + SingletonGameObject<SettingsManager>.Instance.VisualAppearenceChangePeriod;
            Column.ResolveSegmentsAsBonusCombo(CurrentRing, segmentsTouchingRing, out int removedSegmentsCount);
            CurrentRing.PlayShrinkAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime, (ring) => SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring));
            // AddScore treats a streak of 0 as 1, so a bonus combo still scores.
            AddScore(removedSegmentsCount, isPerfectMatch: true);

            SingletonGameObject<AudioManager>.Instance.PlaySound("ComboSmash", 1);
        }
        else if (segmentsTouchingRing.Exists((s) => s.Entity.Type == CurrentRing.Entity.Type))
        {
            if (Column.TryResolveSegmentsAsComboYomboWombo(CurrentRing.Entity, segmentsTouchingRing, out int removedSegmentsCount))
            {
                // A combo delays the next ring's promotion by NextRingMovementStartDelayOnCombo
                // seconds.
                m_minNextRingMovingStartTime = Time.time + SingletonGameObject<SettingsManager>.Instance.NextRingMovementStartDelayOnCombo;
                CurrentRing.PlayShrinkAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime, (ring) => SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring));

                CurrentPerfectMatchStreak++;

                AddScore(removedSegmentsCount, isPerfectMatch: true);
                if (CurrentGameMode == GameMode.Endless || CurrentGameMode == GameMode.Hard)
                {
                    // Money is the removed count minus 2, so a combo of 5 segments pays 3.
                    CurrentMoney += removedSegmentsCount - 2;

                    // Both endless and hard modes compare against the threshold in
                    // HardModeSettins.
                    if (removedSegmentsCount >= SingletonGameObject<SettingsManager>.Instance.HardModeSettins.RingsInComboToCreateBonusRing)
                    {
                        TryUpgradeNextRing();
                    }
                }

                EventComboPerformed.SafeInvoke(removedSegmentsCount);

                SingletonGameObject<AudioManager>.Instance.PlaySound("ComboSmash", 1);
            }
            else if (segmentsTouchingRing.TrueForAll((s) => s.Entity.Type == CurrentRing.Entity.Type))
            {
                CurrentRing.PlayShrinkAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime, (ring) => SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring));

                CurrentPerfectMatchStreak++;

                AddScore(1, isPerfectMatch: true);

                EventSingleRingShrinked.SafeInvoke();

                SingletonGameObject<AudioManager>.Instance.PlaySound("Smash", 1);
            }
            else
            {
                // A mixed match breaks the streak and scores as an imperfect match.
                CurrentPerfectMatchStreak = 0;

                AddScore(1);
                List<Ring> slicedRings = SliceRingBySegments(CurrentRing, segmentsTouchingRing);
                // Matching slices are inserted at the front of the list, so index 0 always matches
                // here. Only that slice shrinks; every other slice, including any further matching
                // one, falls and becomes wasted.
                slicedRings[0].PlayShrinkAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime, (ring) => SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring));
                for (int i = 1; i < slicedRings.Count; i++)
                {
                    AddToWastedRingsIfNecessary(slicedRings[i]);
                    slicedRings[i].ConvertToFreeFalling();
                }

                EventSingleRingShrinked.SafeInvoke();

                SingletonGameObject<AudioManager>.Instance.PlaySound("Smash", 1);
            }

            ResolvedRingsInARowCount++;
            // When the threshold is reached, the top wasted rings are removed and the count starts
            // over.
            if (ResolvedRingsInARowCount >= SingletonGameObject<SettingsManager>.Instance.ResolvedRingsInARowToRemoveWastedRing)
            {
                if (m_wastedRings.Count != 0)
                {
                    RemoveWastedRings();
                }
                ResolvedRingsInARowCount = 0;
            }
        }
        else
        {
            // In endless mode a ring that matches nothing ends the round at once.
            if (CurrentGameMode == GameMode.Endless)
            {
                SingletonGameObject<GameCenterManager>.Instance.ReportScore(CurrentScore);
                SaveGameState();
                SingletonGameObject<MainManager>.Instance.GameState = GameState.ResultScreen;
                IsPaused = true;

                EventEndlessGameplayFinished.SafeInvoke(false);

                return false;
            }
            else
            {
                // In other modes the missed ring falls onto the wasted stack, and the in-a-row
                // count is reset.
                SingletonGameObject<AudioManager>.Instance.PlaySound("Miss", 1);

                CurrentRing.ConvertToFreeFalling();
                AddToWastedRingsIfNecessary(CurrentRing);

                ResolvedRingsInARowCount = 0;
            }
        }

        bool gameStopped = StopGameIfConditionsAreMet();
        if (!gameStopped)
        {
            RespawnNextRingIfNecessary();
        }
        else
        {
            // The stop check saves on its own paths too. This save covers stops that happen after
            // scoring in this method.
            SaveGameState();
        }

        m_needToRecalculateLimitPlaneHeight = true;

        CurrentRing = null;

        return true;
    }

    private void AddScore(int comboElementsCount, bool isPerfectMatch = false)
    {
        if (CurrentGameMode == GameMode.Endless)
        {
            if (isPerfectMatch)
            {
                // The streak counts as at least 1, so a score is never multiplied by zero.
                int perfectMatchStreakToUse = Math.Max(1, CurrentPerfectMatchStreak);
                // For example, level 3, streak 2 and a combo of 4 segments add 3 × 2 × 4 = 24.
                CurrentScore += EndlessModeLevel * perfectMatchStreakToUse * comboElementsCount;
            }
            else
            {
                // An imperfect endless match adds only the level number, whatever the count.
                CurrentScore += EndlessModeLevel;
            }
        }
        else
        {
            // Outside endless mode, the score is simply the number of elements, perfect or not.
            CurrentScore += comboElementsCount;
        }
    }

    /// <summary>
    /// Pops wasted rings from the top until about one ring height is gone. With a height of 1 and
    /// top sizes 0.3, 0.4 and 0.6, it pops 0.3 and 0.4 and stops before the 0.6, because 1.3 would
    /// exceed 1. With sizes 0.2 and 0.9, it pops both, because 0.2 is still below half a ring.
    /// </summary>
    private void RemoveWastedRings()
    {
        float minHeight = CurrentRingHeight;
        float totalHeight = 0;
        while (totalHeight < minHeight)
        {
            if (m_wastedRings.Count == 0)
            {
                return;
            }

            if (totalHeight + (m_wastedRings.Peek().Size * minHeight) <= minHeight || totalHeight < minHeight / 2)
            {
                Ring ringToDestroy = m_wastedRings.Pop();
                totalHeight += ringToDestroy.Size * minHeight;
                DestroyWastedRing(ringToDestroy);
                m_needToRecalculateLimitPlaneHeight = true;
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// Cuts the ring into one slice per touching segment, each covering the overlap of the two
    /// height ranges. A ring from 2.0 to 3.0 over segments 1.6 to 2.4 and 2.4 to 3.2 gives slices
    /// of 0.4 at 2.0 and 0.6 at 2.4, before snapping.
    /// </summary>
    private List<Ring> SliceRingBySegments(Ring ring, List<ColumnSegment> segments)
    {
        List<Ring> slicedRings = new List<Ring>();
        float ringStartHeight = ring.transform.position.y;
        float ringEndHeight = ring.transform.position.y + CurrentRingHeight;

        foreach (ColumnSegment segment in segments)
        {
            float segmentStartHeight = segment.transform.position.y;
            float segmentEndHeight = segmentStartHeight + CurrentSegmentHeight;

            // The slice starts at the higher of the two bottoms. When they are equal, the
            // segment's position is used.
            Vector3 slicedRingBottom = ringStartHeight > segmentStartHeight ? ring.transform.position : segment.transform.position;
            float minHeight = Mathf.Min(ringEndHeight, segmentEndHeight) - slicedRingBottom.y;
            // Heights are snapped to the nearest slice height the settings allow, so a slice may
            // not exactly match its overlap.
            float slicedRingHeight = SingletonGameObject<SettingsManager>.Instance.GetClosestRingSliceHeight(minHeight);
            Ring slicedRing = CreateRingSlice(ring.Entity, slicedRingBottom, slicedRingHeight);
            if (segment.Entity.Type == ring.Entity.Type)
            {
                slicedRings.Insert(0, slicedRing);
            }
            else
            {
                slicedRings.Add(slicedRing);
            }
        }

        // All slices take the ring's own entity, so the original ring is returned to the pool once
        // they are made.
        SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring);

        return slicedRings;
    }

    private Ring CreateRingSlice(Entity entity, Vector3 position, float height)
    {
        // Size is height relative to a full ring: 0.4 of a 1.0 ring height gives 0.4. That Size is
        // what later counts toward the wasted-ring heights.
        Ring slicedRing = SingletonGameObject<ContentManager>.Instance.GetRingFromPool(entity, height / CurrentRingHeight);
        slicedRing.transform.position = position;

        return slicedRing;
    }

    /// <summary>
    /// The plane is the summed height of the wasted rings plus a margin of 10% of one ring height.
    /// With a ring height of 0.5 and sizes 1, 1 and 0.4, that is 1.2 + 0.05 = 1.25. The value is
    /// cached until the dirty flag is set.
    /// </summary>
    public float GetLimitPlaneHeight()
    {
        if (m_needToRecalculateLimitPlaneHeight)
        {
            float height = 0;
            foreach (Ring ring in m_wastedRings)
            {
                height += ring.Size * CurrentRingHeight;
            }
            m_limitPlaneHeight = height + CurrentRingHeight * 0.1f;

            m_needToRecalculateLimitPlaneHeight = false;
        }

        return m_limitPlaneHeight;
    }

    private bool StopGameIfConditionsAreMet()
    {
        // Clearing the endless column wins: the level goes up, the score-carry flag is set, and
        // the state is saved before the result screen.
        if (CurrentGameMode == GameMode.Endless && Column.GetPlayableSegmentsCount() == 0)
        {
            EndlessModeLevel++;
            IsLastLevelCompletedSuccessfully = true;
            SaveGameState();
            SingletonGameObject<MainManager>.Instance.GameState = GameState.ResultScreen;
            IsPaused = true;

            EventEndlessGameplayFinished.SafeInvoke(true);

            return true;
        }

        // The round is lost once the pile reaches one segment short of the visible column. With 8
        // segments of height 0.5, that is 3.5.
        if (GetLimitPlaneHeight() >= (CurrentSegmentsOnScreenCount - 1) * CurrentSegmentHeight)
        {
            // Scores are reported only for endless and hard rounds. Challenge rounds go to the
            // result screen without one.
            if (CurrentGameMode == GameMode.Endless)
            {
                SingletonGameObject<GameCenterManager>.Instance.ReportScore(CurrentScore);
            }
            else if (CurrentGameMode == GameMode.Hard)
            {
                SingletonGameObject<GameCenterManager>.Instance.ReportScoreHardMode(CurrentScore);
            }
            SaveGameState();
            SingletonGameObject<MainManager>.Instance.GameState = GameState.ResultScreen;
            IsPaused = true;

            EventEndlessGameplayFinished.SafeInvoke(false);

            return true;
        }

        return false;
    }

    private void DestroyWastedRing(Ring ring)
    {
        SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring);
    }

    private List<Entity> GetPossibleEntitiesToSpawn(bool ignoreNextRing = false)
    {
        // The total wasted-ring height is passed to Column with both of its entity queries.
        float wastedRingsHeightTotal = 0;
        foreach (Ring ring in m_wastedRings)
        {
            wastedRingsHeightTotal += ring.Size * CurrentRingHeight;
        }

        HashSet<Entity> entitiesUsedInColumn = Column.GetUsedEntities(wastedRingsHeightTotal);
        // Keeps the skin's entity order and offers only entities the column reports as in use.
        List<Entity> result = CurrentSkin.Entities.FindAll((e) => entitiesUsedInColumn.Contains(e));

        if (!ignoreNextRing && CurrentRing != null)
        {
            int currentRingEntitiesCount = Column.GetEntitiesCount(CurrentRing.Entity, wastedRingsHeightTotal);
            // If the column reports at most one of the current ring's entity, that type is
            // removed, so the waiting ring is not given the same entity.
            if (currentRingEntitiesCount <= 1)
            {
                result.RemoveAll((e) => e.Type == CurrentRing.Entity.Type);
            }
        }

        return result;
    }

    private void OnGameStateChanged(GameState gameState)
    {
        switch(gameState)
        {
            case GameState.StartEndlessGame:
                StartEndlessGame();
                break;
            case GameState.StartChallengeGame:
                // Replays the level already held in m_currentLevel, so a level must have been
                // started before this state is set.
                StartChallengeGame(m_currentLevel.Id);
                break;
            case GameState.StartHardGame:
                StartHardGame();
                break;
            case GameState.EndlessGameplay:
                break;
            case GameState.ChallengeGameplay:
                break;
            case GameState.HardGameplay:
                break;
            case GameState.MainMenu:
            case GameState.Pause:
            case GameState.ResultScreen:
            case GameState.ShopScreen:
            case GameState.InfoScreen:
            case GameState.LevelSelectionScreen:
            case GameState.LevelGoalsPreview:
            case GameState.VKScreen:
            case GameState.VKFriendsList:
                break;
            // Any state not listed is logged as an error rather than ignored without notice.
            default:
                Debug.LogError("GameState change is not implemented for state = " + gameState);
                break;
        }
    }

    public void OnTap()
    {
        if (IsPaused)
        {
            return;
        }

        if (SingletonGameObject<MainManager>.Instance.GameState == GameState.EndlessGameplay ||
            SingletonGameObject<MainManager>.Instance.GameState == GameState.ChallengeGameplay ||
            SingletonGameObject<MainManager>.Instance.GameState == GameState.HardGameplay)
        {
            // CurrentRing is null between rings or while the next ring is still held back, and
            // then a tap has no ring to resolve.
            if (m_nextActionAllowedTime <= Time.time && CurrentRing != null)
            {
                bool ringResolved = TryResolveCurrentRing();
                // When promotion is held back by the combo delay, Update promotes the ring later.
                if (ringResolved)
                {
                    TryStartNextRing();
                }
            }
        }
    }

    /// <summary>
    /// Writes every persistent value, including the live level-id lists.
    /// </summary>
    public void SaveGameState()
    {
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(kHighScoreKey, EndlessModeHighScore);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(kHardModeHighScoreKey, HardModeHighScore);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(kEndlessModeLevelKey, EndlessModeLevel);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(kCurrentMoneyKey, CurrentMoney);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(kCurrentSkinIdKey, CurrentSkinId);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(kCompletedLevelsIdsKey, m_completedLevelsIds);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(kUnlockedLevelsIdsKey, m_unlockedLevelsIds);
    }

    private void LoadGameState()
    {
        // The out argument always overwrites this starting value, so it plays no part in the
        // result.
        int highScore = int.MinValue;
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(kHighScoreKey, out highScore))
        {
            // Each missing value gets a default that is written back at once: 0 for the scores and
            // money, 1 for the level, DefaultSkinId for the skin, an empty completed list, and an
            // unlocked list holding level 1.
            EndlessModeHighScore = 0;
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(kHighScoreKey, EndlessModeHighScore);
        }
        else
        {
            EndlessModeHighScore = highScore;
        }

        int hardModeHighScore = int.MinValue;
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(kHardModeHighScoreKey, out hardModeHighScore))
        {
            HardModeHighScore = 0;
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(kHardModeHighScoreKey, HardModeHighScore);
        }
        else
        {
            HardModeHighScore = hardModeHighScore;
        }

        int endlessModeLevel = int.MinValue;
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(kEndlessModeLevelKey, out endlessModeLevel))
        {
            EndlessModeLevel = 1;
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(kEndlessModeLevelKey, EndlessModeLevel);
        }
        else
        {
            EndlessModeLevel = endlessModeLevel;
        }

        int currentMoney = int.MinValue;
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(kCurrentMoneyKey, out currentMoney))
        {
            CurrentMoney = 0;
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(kCurrentMoneyKey, CurrentMoney);
        }
        else
        {
            CurrentMoney = currentMoney;
        }

        int currentSkinId = int.MinValue;
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(kCurrentSkinIdKey, out currentSkinId))
        {
            CurrentSkinId = SingletonGameObject<SettingsManager>.Instance.DefaultSkinId;
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(kCurrentSkinIdKey, CurrentSkinId);
        }
        else
        {
            CurrentSkinId = currentSkinId;
        }

        List<int> completedLevels = new List<int>();
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(kCompletedLevelsIdsKey, out completedLevels))
        {
            m_completedLevelsIds = new List<int>();
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(kCompletedLevelsIdsKey, m_completedLevelsIds);
        }
        else
        {
            m_completedLevelsIds = completedLevels;
        }

        List<int> unlockedLevels = new List<int>();
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(kUnlockedLevelsIdsKey, out unlockedLevels))
        {
            m_unlockedLevelsIds = new List<int>();
            m_unlockedLevelsIds.Add(1);
            SingletonGameObject<PersistentDataManager>.Instance.SetValue(kUnlockedLevelsIdsKey, m_unlockedLevelsIds);
        }
        else
        {
            m_unlockedLevelsIds = unlockedLevels;
        }
    }

    /// <summary>
    /// Only the first completion of a level pays its reward, marks it completed, unlocks the next
    /// id if a level with that id exists, and saves. A repeat completion only switches to the
    /// result screen.
    /// </summary>
    private void OnlevelCompleted(Level level)
    {
        m_currentLevel.EventLevelCompleted -= OnlevelCompleted;

        if (!m_completedLevelsIds.Contains(level.Id))
        {
            CurrentLevelWasCompletedTheVeryFirstTime = true;
            m_completedLevelsIds.Add(level.Id);
            CurrentMoney += level.Reward;

            if (SingletonGameObject<SettingsManager>.Instance.Levels.Find(x => x.Id == level.Id + 1) != null)
            {
                m_unlockedLevelsIds.Add(level.Id + 1);
            }

            SaveGameState();
        }

        SingletonGameObject<MainManager>.Instance.GameState = GameState.ResultScreen;
    }

    /// <summary>
    /// Moves the transform linearly from its current position to the target over the given time,
    /// counted in frame deltas. With a time of 0.5, it is halfway after 0.25 seconds.
    /// </summary>
    private IEnumerator MoveObjectCoroutine(Transform objectTransform, Vector3 targetPosition, float time)
    {
        float timeElapsed = 0;
        Vector3 startingPosition = objectTransform.position;
        while (timeElapsed < time)
        {
            objectTransform.position = Vector3.Lerp(startingPosition, targetPosition, timeElapsed / time);
            timeElapsed += Time.deltaTime;
            yield return null;

            // Pausing freezes the slide without losing progress, because no time is added while
            // paused.
            while (IsPaused)
            {
                yield return null;
            }
        }

        // The final snap places the transform exactly on the target, since the last lerp step
        // stops short of it.
        objectTransform.position = targetPosition;
        m_moveNextRingCoroutine = null;
    }
}
