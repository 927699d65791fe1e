/*
 * Base for UI elements that fade in, wait, and then fade out on their own; derived classes supply
 * both fade coroutines.
 */
using System.Collections;
using UnityEngine;

public abstract class UIFader : MonoBehaviour {

	public System.Action EventFadeOutFinished;

	[SerializeField]
	protected float m_fadeInTime = 0.2f;

	[SerializeField]
	protected float m_fadeOutTime = 1f;

	[SerializeField]
	protected float m_delayBeforeFadingOut = 1f;

    [SerializeField]
    protected bool m_fadedOutOnInit = true;

    protected Coroutine m_fadeInCoroutine;

    protected Coroutine m_fadeOutCoroutine;

    protected bool m_isFadingOut;

    private float m_delayTimePast;

    private void Update() {
        // The fade-out starts once m_delayBeforeFadingOut plus m_fadeInTime have passed, 1.2
        // seconds with the defaults, and only while m_isFadingOut is false.
        if (m_delayTimePast >= m_delayBeforeFadingOut + m_fadeInTime && !m_isFadingOut) {
            m_fadeOutCoroutine = StartCoroutine(FadeOutCoroutine());
        } else {
            m_delayTimePast += Time.deltaTime;
        }
    }

    /// <summary>
    /// Cancels a running fade-out, starts a fade-in unless m_fadeInCoroutine already holds one, and
    /// restarts the countdown to the next fade-out.
    /// </summary>
    public void ForceFadeIn() {
        m_isFadingOut = false;
        
        if (m_fadeOutCoroutine != null) {
            StopCoroutine(m_fadeOutCoroutine);
        }

        m_fadeOutCoroutine = null;

        if (m_fadeInCoroutine == null) {
            m_fadeInCoroutine = StartCoroutine(FadeInCoroutine());
        }

        m_delayTimePast = 0;
    }

    protected abstract IEnumerator FadeInCoroutine();

	protected abstract IEnumerator FadeOutCoroutine();
}
