/*
 * Pause overlay. Enabling it pauses gameplay and, in Challenge mode, adds one goal element per
 * goal of the current level; disabling it unpauses and destroys those elements. Its buttons resume
 * the mode's gameplay state, restart the mode, or save and leave: to level selection for
 * Challenge, otherwise to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class PausePanel : MonoBehaviour
{
    [SerializeField] private GoalsListElement m_listElementPrefab;

    /// <summary>
    /// Elements created in OnEnable, kept so OnDisable can destroy them. The list is cleared there,
    /// so the next enable starts empty.
    /// </summary>
    private List<GoalsListElement> m_elemetnsList = new List<GoalsListElement>();

    private void OnEnable()
    {
        SingletonGameObject<GameplayManager>.Instance.IsPaused = true;
        if (SingletonGameObject<GameplayManager>.Instance.CurrentGameMode == GameplayManager.GameMode.Challenge)
        {
            foreach (Goal goal in SingletonGameObject<GameplayManager>.Instance.CurrentLevel.Goals)
            {
                GoalsListElement element = Instantiate(m_listElementPrefab);
                element.SetInfo(goal);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                element.transform.SetParent(transform, false);
                m_elemetnsList.Add(element);
            }
        }
    }

    private void OnDisable()
    {
        SingletonGameObject<GameplayManager>.Instance.IsPaused = false;
        foreach (GoalsListElement e in m_elemetnsList)
        {
            Destroy(e.gameObject);
        }
        m_elemetnsList.Clear();
    }

    public void OnResumeButtonClick()
    {
        // Each mode returns to its own gameplay state. Any other mode leaves the state as it is
        // but still plays the click.
        switch (SingletonGameObject<GameplayManager>.Instance.CurrentGameMode)
        {
            case GameplayManager.GameMode.Endless:
                SingletonGameObject<MainManager>.Instance.GameState = GameState.EndlessGameplay;
                break;
            case GameplayManager.GameMode.Challenge:
                SingletonGameObject<MainManager>.Instance.GameState = GameState.ChallengeGameplay;
                break;
            case GameplayManager.GameMode.Hard:
                SingletonGameObject<MainManager>.Instance.GameState = GameState.HardGameplay;
                break;
            default:
                break;
        }
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
    }

    public void OnRestartButtonClick()
    {
        switch (SingletonGameObject<GameplayManager>.Instance.CurrentGameMode)
        {
            case GameplayManager.GameMode.Endless:
                SingletonGameObject<MainManager>.Instance.GameState = GameState.StartEndlessGame;
                break;
            case GameplayManager.GameMode.Challenge:
                // Only Challenge tears down the current level before entering its start state;
                // endless and hard go straight to theirs.
                SingletonGameObject<GameplayManager>.Instance.DeInitCurrentLevel();
                SingletonGameObject<MainManager>.Instance.GameState = GameState.StartChallengeGame;
                break;
            case GameplayManager.GameMode.Hard:
                SingletonGameObject<MainManager>.Instance.GameState = GameState.StartHardGame;
                break;
            default:
                break;
        }
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
    }

    public void OnExitButtonClick()
    {
        // The game state is saved before the state change, for every mode.
        SingletonGameObject<GameplayManager>.Instance.SaveGameState();
        if (SingletonGameObject<GameplayManager>.Instance.CurrentGameMode == GameplayManager.GameMode.Challenge)
        {
            SingletonGameObject<GameplayManager>.Instance.DeInitCurrentLevel();
            SingletonGameObject<MainManager>.Instance.GameState = GameState.LevelSelectionScreen;
        }
        else
        {
            SingletonGameObject<MainManager>.Instance.GameState = GameState.MainMenu;
        }
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
    }
}
