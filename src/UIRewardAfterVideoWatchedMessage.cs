/*
 * Reward message that shows the player's current money and runs a callback when closed, before the
 * base class destroys it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardAfterVideoWatchedMessage : UIMessage
{
    [SerializeField] private Text m_money;

    private Action m_onCloseCallback;

    public static UIRewardAfterVideoWatchedMessage Show(Action onCloseCallback)
    {
        // The cast requires this component on the prefab. OnEnable runs inside Instantiate, before
        // the callback is assigned.
        UIRewardAfterVideoWatchedMessage modalMessage = (UIRewardAfterVideoWatchedMessage)UIMessage.Show(UIMessageType.RewardAfterVideoWatchedMessage);
        modalMessage.m_onCloseCallback = onCloseCallback;
        return modalMessage;
    }

    private void OnEnable()
    {
        m_money.text = SingletonGameObject<GameplayManager>.Instance.CurrentMoney.ToString();
    }

    protected override void Close()
    {
        m_onCloseCallback.SafeInvoke();
        base.Close();
    }
}
