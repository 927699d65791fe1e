using System;
using UnityEngine;

/// <summary> Manager-of-managers? It is persistent between scenes. Holds references to other managers, store some parameters. </summary>
public class MainManager : SingletonGameObject<MainManager>
{
    #region Public Data

    /// <summary> Called, when global game state changes. </summary>
    public Action<GameState>EventGameStateChanged;

    /// <summary> Current game's global state. </summary>
    public GameState GameState
    {
        get { return m_gameState; }
        set
        {
            // The event is raised only on a real change. Assigning the current state again raises
            // nothing.
            if (m_gameState != value)
            {
                m_gameState = value;
                EventGameStateChanged.SafeInvoke(m_gameState);
            }
        }
    }

    /// <summary> <c>True</c> if build, which is intended for VK, is being executed. </summary>
    public bool IsVkOrientedBuild
    {
        // True only for the exact, case-sensitive name "russian".
        get { return SingletonGameObject<LocalizationManager>.Instance.CurrentLanguageName.Equals("russian"); }
    }

    #endregion Public Data


    #region Private And Protected Data

    /// <summary> Current game's global state. </summary>
    private GameState m_gameState;

    #endregion Private And Protected data


    #region MonoBehaviour Methods

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void Init()
    {
        base.Init();

        Application.targetFrameRate = 60;

        GameState = GameState.MainMenu;

        // Reading each Instance, 0.1 s after Init, is the whole effect of this block.
        CoroutineRunner.Instance.ExecuteAfterDelay(() =>
        {
            var iapManager = IAPManager.Instance;
            var adsManager = AdsManager.Instance;
            var contentManager = ContentManager.Instance;
            var analyticsManager = AnalyticsManager.Instance;
        }, 0.1f);
    }

    #endregion MonoBehaviour Methods
}
