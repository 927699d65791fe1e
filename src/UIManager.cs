/*
 * Shows one top-level panel per game state. Init subscribes to MainManager's state-change event
 * and applies the current state at once, so the right panel is visible from the start; DeInit
 * unsubscribes. The three gameplay states share the gameplay panel.
 */
using UnityEngine;

public class UIManager : SingletonGameObject<UIManager>
{
	[SerializeField]
	private MainMenuPanel m_mainMenuPanel;
	[SerializeField]
	private GameplayPanel m_gameplayPanel;
	[SerializeField]
	private PausePanel m_pausePanel;
	[SerializeField]
	private ResultsPanel m_resultsPanel;
    [SerializeField]
    private ShopPanel m_shopPanel;
    [SerializeField]
    private InfoPanel m_infoPanel;
    [SerializeField]
    private LevelGoalsPreviewPanel m_levelGoalsPreviewPanel;
    [SerializeField]
    private LevelSelectionPanel m_levelSelectionPanel;

    protected override void Init()
    {
        base.Init();

        SingletonGameObject<MainManager>.Instance.EventGameStateChanged += OnGameStateChanged;
        OnGameStateChanged(SingletonGameObject<MainManager>.Instance.GameState);
    }

    protected override void DeInit()
    {
        // TryInstance keeps teardown from reaching for MainManager when no instance exists.
        if(SingletonGameObject<MainManager>.TryInstance != null)
        {
            SingletonGameObject<MainManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
        }

        base.DeInit();
    }

    /// <summary>
    /// Each of the eight panels is active only when it is the argument and inactive otherwise, so
    /// at most one stays visible. An argument that is none of them hides all eight.
    /// </summary>
    private void ShowPanel(MonoBehaviour panel)
	{
        m_mainMenuPanel.gameObject.SetActive(m_mainMenuPanel == panel);
        m_gameplayPanel.gameObject.SetActive(m_gameplayPanel == panel);
        m_pausePanel.gameObject.SetActive(m_pausePanel == panel);
        m_resultsPanel.gameObject.SetActive(m_resultsPanel == panel);
        m_shopPanel.gameObject.SetActive(m_shopPanel == panel);
        m_infoPanel.gameObject.SetActive(m_infoPanel == panel);
        m_levelSelectionPanel.gameObject.SetActive(m_levelSelectionPanel == panel);
        m_levelGoalsPreviewPanel.gameObject.SetActive(m_levelGoalsPreviewPanel == panel);
	}

    private void OnGameStateChanged(GameState gameState)
    {
        // States not listed here leave the panels as they are.
        switch (gameState)
        {
            case GameState.MainMenu:
                ShowPanel(m_mainMenuPanel);
                break;
            case GameState.EndlessGameplay:
            case GameState.ChallengeGameplay:
            case GameState.HardGameplay:
                ShowPanel(m_gameplayPanel);
                break;
            case GameState.Pause:
                ShowPanel(m_pausePanel);
                break;
            case GameState.ResultScreen:
                ShowPanel(m_resultsPanel);
                break;
            case GameState.ShopScreen:
                ShowPanel(m_shopPanel);
                break;
            case GameState.InfoScreen:
                ShowPanel(m_infoPanel);
            	break;
            case GameState.LevelSelectionScreen:
                ShowPanel(m_levelSelectionPanel);
                break;
            case GameState.LevelGoalsPreview:
                ShowPanel(m_levelGoalsPreviewPanel);
                break;
        }
    }
}
