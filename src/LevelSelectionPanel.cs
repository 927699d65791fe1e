/*
 * Level-selection screen. On enable it rebuilds one LevelListElement per configured level in id
 * order, fills the completed and total counts, and turns the main camera around; on disable it
 * turns the camera back. Clicking an element starts a challenge game, but only for unlocked
 * levels.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelSelectionPanel : MonoBehaviour
{
	[SerializeField]
	private LevelListElement m_listElementPrefab;
    [SerializeField]
    private ScrollRect m_levelsScrollRect;
    private List<LevelListElement> m_currentLevels = new List<LevelListElement>();

    [SerializeField]
    private Text m_completedLevelsCount;
    [SerializeField]
    private Text m_totalLevelsCount;

    private void OnEnable()
    {
        RedrawItems();
        // Enable and disable each rotate 180 degrees about the local Y axis, so the pair cancels
        // out. OnDisable skips the turn when no main camera exists.
        Camera.main.transform.Rotate(0f, 180f, 0f, Space.Self);
    }

    private void OnDisable()
    {
        if(Camera.main != null)
        {
            Camera.main.transform.Rotate(0f, 180f, 0f, Space.Self);
        }
    }

    private void RedrawItems()
	{
        ClearItems();
        var levels = SingletonGameObject<SettingsManager>.Instance.Levels;
        // Sorts the list returned by Levels in place, so elements appear by ascending Id, for
        // example 1, 2, 10, whatever the settings order.
        levels.Sort((x, y) => x.Id.CompareTo(y.Id));
        foreach (var level in levels)
		{
			var listElementInstance = Instantiate(m_listElementPrefab);
            listElementInstance.transform.SetParent(m_levelsScrollRect.content.transform, false);
            listElementInstance.SetInfo(level.Id);
            // ClearItems removes this handler before it destroys each element.
            listElementInstance.EventListElementClicked += OnElementClicked;
            m_currentLevels.Add(listElementInstance);
        }
        m_completedLevelsCount.text = SingletonGameObject<GameplayManager>.Instance.CompletedLevels.Count.ToString();
        m_totalLevelsCount.text = SingletonGameObject<SettingsManager>.Instance.Levels.Count.ToString();
	}

    private void ClearItems()
    {
        foreach (var level in m_currentLevels)
        {
            level.EventListElementClicked -= OnElementClicked;
            Destroy(level.gameObject);
        }
        m_currentLevels.Clear();
    }

	public void OnBackButtonClick()
	{
        SingletonGameObject<MainManager>.Instance.GameState = GameState.MainMenu;
		SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
	}

    public void OnElementClicked(LevelListElement element)
	{
        // Clicks on locked levels do nothing and play no sound.
        if (SingletonGameObject<GameplayManager>.Instance.UnlockedLevelsIds.Contains(element.CurrentLevelId))
        {
            SingletonGameObject<GameplayManager>.Instance.StartChallengeGame(element.CurrentLevelId);
            SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        }
	}
}
