/*
 * Checks endless mode: menu labels, the falling ring, scoring and money, combos and the next-ring
 * upgrade, slicing on a partial match, losing by a miss or by the limit plane, and clearing the
 * column. It also checks sound, saved progress and visual effects. Play tests start a returning
 * player, build the column with Arrange and tap through TapWhen with a check on the ring and the
 * segments it touches. Expected scores are worked as level times perfect-match streak times the
 * matched run, and several limits come from SettingsManager. One test reads SceneManager's private
 * floor material by reflection.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EndlessTests : GameTest
{
    [Fact]
    public void TheMainMenuShowsTheEndlessLevelBestScoreAndSoundButtons()
    {
        // The best score given to StartReturningPlayer is what the menu label shows.
        StartReturningPlayer(12);

        Assert.Equal(GameState.MainMenu, State);
        Assert.Equal("Level 1", Text("UIManager/m_mainMenuPanel/m_endlessModeLevelLabel"));
        Assert.Equal("Best score: 12", Text("UIManager/m_mainMenuPanel/m_endlessModeHighScoreLabel"));
        Assert.True(Shown("UIManager/m_mainMenuPanel/m_turnOffSoundButton"));
        Assert.False(Shown("UIManager/m_mainMenuPanel/m_turnOnSoundButton"));
        Assert.False(Shown("UIManager/m_gameplayPanel"));
    }

    [Fact]
    public void RingsFallAndASingleMatchScoresTheLevelTimesTheStreak()
    {
        StartReturningPlayer();
        StartEndless();
        Assert.Equal(GameState.EndlessGameplay, State);
        Assert.True(Shown("UIManager/m_gameplayPanel"));
        float top = Gameplay.CurrentRing.transform.position.y;
        Engine.RunSeconds(2);
        // The ring's height drops over two seconds with no input.
        Assert.True(Gameplay.CurrentRing.transform.position.y < top);

        // The ring gets entity 1 and the column, bottom to top, gets entities 0,1,2,1,2,3,2,0,3,2,
        // with single type-1 segments to match.
        Arrange(1, 0, 1, 2, 1, 2, 3, 2, 0, 3, 2);
        TapWhen(AllMatch);
        // First perfect match: level 1 × streak 1 × 1 segment = 1.
        Assert.Equal(1, Gameplay.CurrentScore);
        Assert.Equal(1, Gameplay.CurrentPerfectMatchStreak);
        Assert.Equal("1", Text("UIManager/m_gameplayPanel/m_currentScoreLabel"));

        TapWhen(AllMatch);
        // Second perfect match: level 1 × streak 2 × 1 = 2 more, and the level progress slider
        // moves up.
        Assert.Equal(1 + 2, Gameplay.CurrentScore);
        Assert.True(Ui("UIManager/m_gameplayPanel/m_endlessModeLevelSlider").GetComponent<UnityEngine.UI.Slider>().value > 0);
    }

    [Fact]
    public void TheScoreIsTheLevelTimesTheStreakTimesTheSegments()
    {
        StartReturningPlayer();
        Gameplay.EndlessModeLevel = 3;
        StartEndless();
        Arrange(0, 1, 2, 0, 0, 0, 3, 1, 2, 3, 1);
        // The ring touches one segment, but that segment sits in a run of three type-0 segments.
        TapWhen((ring, segments) => AllMatch(ring, segments) && segments.Count == 1);
        // Level 3 × streak 1 × run of 3 = 9.
        Assert.Equal(3 * 1 * 3, Gameplay.CurrentScore);
    }

    [Fact]
    public void AComboPaysMoneyAndFromFourUpgradesTheNextRing()
    {
        StartReturningPlayer();
        StartEndless();
        // Matching the run of three type-0 segments is a combo, which pays 1 money.
        Arrange(0, 1, 0, 0, 0, 2, 3, 1, 2, 3, 1);
        TapWhen((ring, segments) => AllMatch(ring, segments) && segments.Count == 1);
        Assert.Equal(1, Gameplay.CurrentMoney);
        // A combo of three does not give the next ring type 100.
        Assert.NotEqual(100, Gameplay.NextRing.Entity.Type);
        // A tap while the combo holds the next ring back finds no ring and does nothing.
        Assert.Null(Gameplay.CurrentRing);
        Engine.Tap();
        Engine.RunFrame();

        // Waits until the column is back to its on-screen count and both the current and next
        // rings exist before rebuilding it.
        RunUntil(() => Gameplay.Column.GetPlayableSegmentsCount() == Gameplay.CurrentSegmentsOnScreenCount && Gameplay.CurrentRing != null && Gameplay.NextRing != null);
        // Now the run of type 0 is four long, which pays 2 more and gives the next ring type 100.
        Arrange(0, 1, 0, 0, 0, 0, 2, 3, 1, 2, 3);
        TapWhen((ring, segments) => AllMatch(ring, segments) && segments.Count == 1);
        Assert.Equal(1 + 2, Gameplay.CurrentMoney);
        Assert.Equal(100, Gameplay.NextRing.Entity.Type);
    }

    [Fact]
    public void ComboShattersGoBackToThePoolOnlyOnceEveryPieceHasArrived()
    {
        StartReturningPlayer();
        StartEndless();
        Match(3);
        RingShattersHolder holder = FindAll<RingShattersHolder>().First();
        Engine.RunSeconds(0.5f);
        Rigidbody[] pieces = holder.GetComponentsInChildren<Rigidbody>();
        // One piece is pushed far below, so it cannot arrive with the others.
        pieces[0].transform.position += Vector3.down * 100;

        RunUntil(() => !pieces[1].gameObject.activeSelf && !pieces[2].gameObject.activeSelf, 5);
        Engine.RunSeconds(0.5f);
        // The far piece and its holder stay active after the rest are put away, so the holder
        // waits for every piece.
        Assert.True(pieces[0].gameObject.activeSelf);
        Assert.True(holder.gameObject.activeSelf);
    }

    [Fact]
    public void TheCapsOfAColumnSegmentCarryTheUVsOfItsRim()
    {
        StartReturningPlayer();
        StartEndless();
        Mesh mesh = Gameplay.Column.GetComponentsInChildren<ColumnSegment>().First().GetComponentsInChildren<MeshFilter>().Single().sharedMesh;
        // Each wall ring of the mesh has radial points × 2 + 2 vertices, and the caps' UVs repeat
        // the walls' UVs in the same order.
        int wallVertices = SettingsManager.Instance.ColumnRadialPointsCount * 2 + 2;
        Assert.Equal(mesh.uv.Take(wallVertices), mesh.uv.Skip(wallVertices).Take(wallVertices));
    }

    [Fact]
    public void TheComboRingClearsEverySegmentOfOneType()
    {
        StartReturningPlayer();
        StartEndless();
        Arrange(0, 1, 2, 1, 3, 1, 2, 3, 0, 3, 2);
        // The current ring becomes the skin's combo ring.
        Gameplay.RespawnCurrentRing(Gameplay.CurrentSkin.ComboRingEntity);
        TapWhen((ring, segments) => segments.Count == 1 && segments[0].Entity.Type == Gameplay.CurrentSkin.Entities[1].Type);

        // All three type-1 segments are cleared, though the ring touched one: score 3, and the
        // column drops from 10 to 7.
        Assert.Equal(3, Gameplay.CurrentScore);
        Assert.Equal(7, Gameplay.Column.GetPlayableSegmentsCount());
        Engine.RunFrame();
        // A frame later the game runs in slow motion.
        Assert.True(Time.timeScale < 1);
    }

    [Fact]
    public void APartialMatchSlicesTheRingAndBreaksTheStreak()
    {
        StartReturningPlayer();
        StartEndless();
        Arrange(0, 1, 0, 1, 2, 3, 1, 2, 3, 1, 2);
        TapWhen(AllMatch);
        Assert.Equal(1, Gameplay.CurrentPerfectMatchStreak);
        int pooledRings = FindAll<Ring>().Count;

        // Touches two segments and only one matches the ring, which makes a partial match.
        TapWhen((ring, segments) => segments.Count == 2 && segments.Exists(s => s.Entity.Type == ring.Entity.Type));
        Assert.Equal(0, Gameplay.CurrentPerfectMatchStreak);
        // The partial match adds 1 but sets the streak to 0, and the cut-off part falls as a new,
        // smaller free ring.
        Assert.Equal(1 + 1, Gameplay.CurrentScore);
        Assert.True(FindAll<Ring>().Count > pooledRings);
        Assert.Contains(FindAll<Ring>(), r => r.IsFreeFalling && r.Size < 1);
    }

    [Fact]
    public void AMissLosesAndTheResultsShowTheCompletionPercent()
    {
        StartReturningPlayer();
        StartEndless();
        // The column has no type-0 segment, so any tap by the type-0 ring is a miss.
        Arrange(0, 1, 2, 1, 3, 1, 2, 3, 1, 2, 3);
        TapWhen((ring, segments) => segments.Count > 0 && !segments.Exists(s => s.Entity.Type == ring.Entity.Type));

        Assert.Equal(GameState.ResultScreen, State);
        Assert.False(Gameplay.IsLastLevelCompletedSuccessfully);
        Assert.True(Shown("UIManager/m_resultsPanel/m_endlessModeLevelFailedLabel"));
        Assert.Equal("0% completed", Text("UIManager/m_resultsPanel/m_completionPercentLabel"));
    }

    [Fact]
    public void ARingThatFallsPastTheLimitPlaneLosesTheGame()
    {
        StartReturningPlayer();
        StartEndless();
        // With no taps, the ring falls past the plane and the game ends within 15 s.
        RunUntil(() => State == GameState.ResultScreen, 15);
        Assert.True(Gameplay.CurrentRing.transform.position.y < Gameplay.GetLimitPlaneHeight());
        // With no wasted rings, the plane sits at a tenth of the ring height.
        Assert.Equal(0.1f * SettingsManager.Instance.RingHeight, Gameplay.GetLimitPlaneHeight(), 3);
    }

    [Fact]
    public void ClearingTheColumnRaisesTheLevelAndTheScoreCarriesOver()
    {
        StartReturningPlayer();
        StartEndless();
        CompleteEndlessLevel();

        Assert.Equal(GameState.ResultScreen, State);
        // The level becomes 2 while the label still names level 1 as completed.
        Assert.Equal(2, Gameplay.EndlessModeLevel);
        Assert.Equal("Level 1 completed!", Text("UIManager/m_resultsPanel/m_completionPercentLabel"));
        int score = Gameplay.CurrentScore;
        Assert.True(score > 0);

        // Exit leads into the next level with the score carried over.
        Find<ResultsPanel>().OnExitButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.EndlessGameplay, State);
        Assert.Equal(score, Gameplay.CurrentScore);
    }

    [Fact]
    public void StopAllSoundsAndStopMusicStopWhatPlaysUnderItsAssetName()
    {
        StartReturningPlayer();
        AudioManager.Instance.StartPlayLoopedSound("ButtonClick");
        AudioManager.Instance.PlaySound("StartButtonClick");
        // Sounds are started by key but found by clip asset name; the theme music is already
        // playing from the start.
        Assert.Equal(new[] { "button_click", "start_click", "theme" }, Playing());

        // StopAllSounds stops both sounds and leaves the music; StopMusic then stops the music.
        AudioManager.Instance.StopAllSounds();
        Assert.Equal(new[] { "theme" }, Playing());
        AudioManager.Instance.StopMusic();
        Assert.Empty(Playing());
    }

    private string[] Playing()
    {
        // Names of the clips playing on active sources, sorted so the order does not depend on the
        // scene.
        return FindAll<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void SoundCanBeTurnedOffAndStaysOffAfterARestart()
    {
        StartReturningPlayer();
        Find<MainMenuPanel>().OnTurnOffSoundButtonClick();
        Assert.Equal(0, AudioListener.volume);
        Assert.True(Shown("UIManager/m_mainMenuPanel/m_turnOnSoundButton"));

        // Restart quits, which writes any save that is still due, and then starts again, so the
        // setting must come from the save.
        Restart();
        Assert.False(AudioManager.Instance.IsSoundEnabled);
        Assert.Equal(0, AudioListener.volume);
        Assert.True(Shown("UIManager/m_mainMenuPanel/m_turnOnSoundButton"));
        Assert.False(Shown("UIManager/m_mainMenuPanel/m_turnOffSoundButton"));

        Find<MainMenuPanel>().OnTurnOnSoundButtonClick();
        Assert.Equal(1, AudioListener.volume);
    }

    [Fact]
    public void ProgressSurvivesARestart()
    {
        StartReturningPlayer();
        StartEndless();
        Arrange(0, 1, 0, 0, 0, 2, 3, 1, 2, 3, 1);
        TapWhen(AllMatch);
        // The perfect combo on the run of three scores, then a miss ends the game, so the best
        // score is above 2.
        TapWhen((ring, segments) => segments.Count > 0 && !segments.Exists(s => s.Entity.Type == ring.Entity.Type));
        int best = Gameplay.EndlessModeHighScore;
        Assert.True(best > 2);

        Restart();
        Assert.Equal(best, Gameplay.EndlessModeHighScore);
        // The combo's one money is saved along with the best score.
        Assert.Equal(1, Gameplay.CurrentMoney);
        Assert.Equal("Best score: " + best, Text("UIManager/m_mainMenuPanel/m_endlessModeHighScoreLabel"));
    }

    [Fact]
    public void AComboShakesTheCameraUnderItsRigAndItComesBackToRest()
    {
        StartReturningPlayer();
        StartEndless();
        Transform camera = Camera.main.transform;
        // The main camera is a child of the movement rig.
        Assert.Equal(Find<LerpMovementCameraBehaviour>().transform, camera.parent);
        Arrange(0, 1, 2, 3, 1, 2, 0, 0, 0);
        TapWhen(AllMatch);
        Engine.RunFrame();
        // The shake moves the camera's local position away from the rig, and two seconds later it
        // is back at zero.
        Assert.NotEqual(Vector3.zero, camera.localPosition);

        Engine.RunSeconds(2);
        Assert.Equal(Vector3.zero, camera.localPosition);
    }

    [Fact]
    public void TheFloorColourAndTheCameraChangeEveryPeriod()
    {
        StartReturningPlayer();
        StartEndless();
        // The floor material is a private instance field of SceneManager, so it is reached by
        // reflection.
        Material floor = (Material)typeof(SceneManager).GetField("m_floorMaterial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(SceneManager.Instance);
        var cameraMovement = Find<LerpMovementCameraBehaviour>();
        Color colour = floor.color;
        Vector3 target = cameraMovement.TargetPosition;
        int changes = 0;
        Gameplay.EventChangeVisualAppearence += () => changes++;

        // A new colour is drawn from the palettes each period, and may be the one shown, so the
        // game goes on for four periods.
        Gameplay.SegmentsLeftToSpawnInEndlessMode = 1000;
        while (Gameplay.GameplayTime < 4 * SettingsManager.Instance.VisualAppearenceChangePeriod + 2)
        {
            TapAnyMatch();
        }

        // Four periods plus two seconds give exactly four appearance changes, with a new camera
        // target and floor colour.
        Assert.Equal(4, changes);
        Assert.NotEqual(target, cameraMovement.TargetPosition);
        Assert.NotEqual(colour, floor.color);
    }
}
