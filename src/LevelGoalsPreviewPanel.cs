/*
 * Lists the current level's goals each time the panel is enabled, creating one preview row per
 * goal. All rows are destroyed on disable, so they never pile up across openings. Closing starts
 * challenge gameplay by setting MainManager's state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelGoalsPreviewPanel : MonoBehaviour
{
    [SerializeField]
    private GoalsListElement m_listGoalsListElementPrefab;
    [SerializeField]
    private GameObject m_goalsGroup;
    [SerializeField]
    private Text m_levelText;
    private List<GoalsListElement> m_elementsList = new List<GoalsListElement>();

    private void OnEnable()
    {
        foreach (var goal in SingletonGameObject<GameplayManager>.Instance.CurrentLevel.Goals)
        {
            var goalInstance = Instantiate(m_listGoalsListElementPrefab);
            // The row gets its background and the preview checkmark, so no done or not-done state
            // is shown.
            goalInstance.SetInfo(goal, true, true);
            goalInstance.transform.SetParent(m_goalsGroup.transform, false);
            m_elementsList.Add(goalInstance);
        }

        // The localized "Label_Level" string is used as a format string with the level Id as its
        // first argument.
        m_levelText.text = string.Format("Label_Level".Localize(true), SingletonGameObject<GameplayManager>.Instance.CurrentLevel.Id);
    }

    private void OnDisable()
    {
        foreach (var goalElement in m_elementsList)
        {
            Destroy(goalElement.gameObject);
        }

        m_elementsList.Clear();
    }

    public void OnCloseButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("StartButtonClick");
        SingletonGameObject<MainManager>.Instance.GameState = GameState.ChallengeGameplay;
    }
}
