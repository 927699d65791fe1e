/*
 * One button in the level list. SetInfo shows the level number and sets the locked and completed
 * markers from GameplayManager's sets. A click raises EventListElementClicked with the element
 * itself, so the listener can read CurrentLevelId.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LevelListElement : MonoBehaviour
{
    public int CurrentLevelId { get; private set; }
    [SerializeField]
    private Text m_levelNumber;
    [SerializeField]
    private GameObject m_lockedDummy;
    [SerializeField]
    private GameObject m_completedDummy;

    public Action<LevelListElement> EventListElementClicked;

    public void SetInfo(int levelId)
    {
        // The locked marker appears when the id is absent from the unlocked set.
        m_lockedDummy.SetActive(!SingletonGameObject<GameplayManager>.Instance.UnlockedLevelsIds.Contains(levelId));
        m_completedDummy.SetActive(SingletonGameObject<GameplayManager>.Instance.CompletedLevels.Contains(levelId));
        m_levelNumber.text = levelId.ToString();
        CurrentLevelId = levelId;
    }

    public void OnElementListClick()
    {
        EventListElementClicked.SafeInvoke(this);
    }
}
