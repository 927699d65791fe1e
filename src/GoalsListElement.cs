/*
 * Displays one goal row with its description, one of three checkmark states and an optional
 * background. SetInfo binds the row to a goal and subscribes to the goal's state-change event, so
 * the description refreshes live. OnDestroy removes that subscription through m_currentGoal, so it
 * relies on SetInfo having been called.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoalsListElement : MonoBehaviour
{
    [SerializeField]
    private Text m_description;
    [SerializeField]
    private GameObject m_previewCheckmarkDummy;
    [SerializeField]
    private GameObject m_doneCheckmarkDummy;
    [SerializeField]
    private GameObject m_notDoneCheckmarkDummy;
    [SerializeField]
    private GameObject m_background;

    public Goal m_currentGoal;
    public int CurrentLevelId { get; private set; }

    public void SetInfo(Goal goal, bool withBackground = true, bool withPreviewCheckmark = false)
    {
        m_currentGoal = goal;
        goal.EventGoalStateChanged += OnGoalDescriptionChanged;
        
        var isGoalReached = goal.IsGoalReached();
        // Preview mode shows only the neutral checkmark. Otherwise exactly one of done or not-done
        // is shown, matching IsGoalReached at the time of the call.
        if (withPreviewCheckmark)
        {
            m_previewCheckmarkDummy.SetActive(true);
            m_doneCheckmarkDummy.SetActive(false);
            m_notDoneCheckmarkDummy.SetActive(false);
        }
        else
        {
            m_previewCheckmarkDummy.SetActive(false);
            m_doneCheckmarkDummy.SetActive(isGoalReached);
            m_notDoneCheckmarkDummy.SetActive(!isGoalReached);
        }
        m_description.text = goal.GetGoalDescription();
        m_background.SetActive(withBackground);
    }

    public void OnDestroy()
    {
        m_currentGoal.EventGoalStateChanged -= OnGoalDescriptionChanged;
    }

    /// <summary>
    /// Changes only the done and not-done checkmarks; the preview checkmark and the description
    /// stay as they are.
    /// </summary>
    public void SetCompletedInfo(bool completed)
    {
        m_doneCheckmarkDummy.SetActive(completed);
        m_notDoneCheckmarkDummy.SetActive(!completed);
    }

    public void OnGoalDescriptionChanged()
    {
        m_description.text = m_currentGoal.GetGoalDescription();
    }
}
