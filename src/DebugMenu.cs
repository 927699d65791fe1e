/*
 * Debug panel, hidden on start. Its toggle button shows or hides it, and its level field sets the
 * endless-mode level and saves the game state.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugMenu : MonoBehaviour
{
    [SerializeField] private GameObject    m_debugMenuDummy;
    [SerializeField] private InputField    m_changeLevelInputField;

    private void Start()
    {
        m_debugMenuDummy.SetActive(false);
    }

    public void OnToggleDebugMenuButtonClick()
    {
        m_debugMenuDummy.SetActive(!m_debugMenuDummy.activeSelf);
    }

    public void OnChangeLevelButtonClick()
    {
        int level;
        // The text is trimmed, so " 12 " becomes 12. Text that does not parse leaves the level
        // unchanged, but the panel is toggled either way.
        if (int.TryParse(m_changeLevelInputField.text.Trim(), out level))
        {
            SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel = level;
            SingletonGameObject<GameplayManager>.Instance.SaveGameState();
        }
        OnToggleDebugMenuButtonClick();
    }
}
