/*
 * Shows the player's money in the header and animates each change. The label is filled from
 * GameplayManager on enable, and while enabled each money-changed event shows the difference and
 * forces every listed fader to fade in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
    /// Shows the new money and its signed change from the money shown before, and fades them in.
    /// </summary>
    private void OnMoneyChanged(int money)
    {
        // The previous amount is read back from the label text, so the label must hold a plain
        // integer. A label of 120 with new money 150 gives "+30", and new money 100 gives "-20"
        // through the number's own sign.
        int change = money - int.Parse(m_moneyLabel.text);
        m_moneyChangeText.text = (change > 0 ? "+" : string.Empty) + change;
        m_moneyLabel.text = money.ToString();
        foreach (UIFader fader in m_uiFaders)
        {
            fader.ForceFadeIn();
        }
    }
}
