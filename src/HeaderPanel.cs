using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the current money, read when enabled and kept subscribed only while enabled.
/// </summary>
public class HeaderPanel : MonoBehaviour
{
    [SerializeField]
    private Text m_moneyLabel;
    [SerializeField]
    private Text m_moneyChangeText;
    [SerializeField]
    private List<UIFader> m_uiFaders;

    private void OnEnable()
    {
        m_moneyLabel.text = SingletonGameObject<GameplayManager>.Instance.CurrentMoney.ToString();
        SingletonGameObject<GameplayManager>.Instance.EventCurrentMoneyChanged += OnMoneyChanged;
    }

    private void OnDisable()
    {
        if (SingletonGameObject<GameplayManager>.TryInstance != null)
        {
            SingletonGameObject<GameplayManager>.Instance.EventCurrentMoneyChanged -= OnMoneyChanged;
        }
    }

    /// <summary>
    /// Money changes are received but the label is not updated here; it only refreshes on OnEnable.
    /// </summary>
    private void OnMoneyChanged(int money)
    {
    }
}
