/*
 * Fades a UI Image's alpha in or out over the fade times from the UIFader base, and keeps the
 * alpha of every Outline on the same object matched to the image. Awake caches the Image and
 * Outlines and, when m_fadedOutOnInit is set, starts them fully transparent. Each coroutine lerps
 * from the current alpha to its target once per frame, then snaps to the target and clears its own
 * coroutine field. Only the fade-out path sets m_isFadingOut and raises EventFadeOutFinished at
 * the end.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Image))]
public class ImageFader : UIFader
{
	private Image m_image;

	/// <summary>
	/// This list is filled only in Awake, so Outlines added later are not faded.
	/// </summary>
	private List<Outline> m_outlineList = new List<Outline>();

	protected void Awake()
	{
		m_image = GetComponent<Image>();

		if(m_fadedOutOnInit)
		{
			m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 0f);
		}

		foreach(Outline outline in GetComponents<Outline>())
		{
			m_outlineList.Add(outline);

			if(m_fadedOutOnInit)
			{
				outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, 0);
			}
		}
	}

	protected override IEnumerator FadeInCoroutine()
	{
		// Starting from the current alpha lets a fade-in continue from a partly faded image
		// instead of jumping to zero first.
		Color initColor = new Color(m_image.color.r, m_image.color.g, m_image.color.b, m_image.color.a);
		Color targetColor = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 1f);
		
		float elapsedTime = 0;
		
		while(elapsedTime <= m_fadeInTime)
		{
			// With a fade time of 0.5 and 0.2 s frames, t runs 0, 0.4, 0.8; then elapsed reaches
			// 0.6 and the loop ends.
			m_image.color = Color.Lerp(initColor, targetColor, elapsedTime / m_fadeInTime);
			elapsedTime += Time.deltaTime;

			foreach(Outline outline in m_outlineList)
			{
				// Each Outline keeps its own RGB and copies the image's alpha after it has been
				// lerped.
				outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, m_image.color.a);
			}

			yield return null;
		}
		
		// The last loop step may stop short of the target, so the colour and the outlines are
		// snapped to it here.
		m_image.color = targetColor;
		foreach(Outline outline in m_outlineList)
		{
			outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, targetColor.a);
		}
		
		m_fadeInCoroutine = null;
	}

	protected override IEnumerator FadeOutCoroutine()
	{
		m_isFadingOut = true;
		
		Color initColor = new Color(m_image.color.r, m_image.color.g, m_image.color.b, m_image.color.a);
		Color targetColor = new Color(m_image.color.r, m_image.color.g, m_image.color.b, 0f);
		
		float elapsedTime = 0;
		
		while(elapsedTime <= m_fadeOutTime)
		{
			m_image.color = Color.Lerp(initColor, targetColor, elapsedTime / m_fadeOutTime);
			elapsedTime += Time.deltaTime;

			foreach(Outline outline in m_outlineList)
			{
				outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, m_image.color.a);
			}
			
			yield return null;
		}
		
		m_image.color = targetColor;
		foreach(Outline outline in m_outlineList)
		{
			outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, targetColor.a);
		}
		
		m_fadeOutCoroutine = null;
		
		// fire the finish ends event
		EventFadeOutFinished.SafeInvoke();
	}

}
