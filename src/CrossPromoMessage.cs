/*
 * Shows a cross-promotion message that plays its show animation on Start. Close plays the hide
 * animation and runs the base close one second later, while the play-now button opens the store
 * link and calls the base close at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CrossPromoMessage : UIMessage
{
    [SerializeField]
    private Animation m_animation;

    public Action<CrossPromoMessage> EventPlayNowButtonClicked;

    [SerializeField]
    private string m_appStoreLink = string.Empty;
    [SerializeField]
    private string m_googlePlayLink = string.Empty;

    /// <summary>
    /// Becomes true as soon as Close starts the hide animation, a second before the base close
    /// runs.
    /// </summary>
    public bool IsClosing { get; private set; }

    void Start()
    {
        m_animation.Play("CrossPromoMessageShow");
        IsClosing = false;
    }

    protected override void Close()
    {
        m_animation.Play("CrossPromoMessageHide");
        SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(() => base.Close(), 1f);
        IsClosing = true;
    }

    public void CloseExternal()
    {
        // Goes through the inherited close-button handler, so outside callers take the same path
        // as a button press.
        OnCloseButtonClick();
    }

    public void OnPlayNowButtonClick()
    {
        Application.OpenURL(m_googlePlayLink);

        EventPlayNowButtonClicked.SafeInvoke(this);
        base.Close();
    }
}
