/*
 * Fades a UI Text's alpha in or out over the UIFader base's fade times, and keeps every Outline on
 * the object at the text's alpha. Awake caches the Text and Outlines and, if m_fadedOutOnInit is
 * set, zeroes their alpha. Each coroutine lerps from the current colour to the target alpha once
 * per frame, snaps to the target, and clears its coroutine field. Only the fade-out path sets
 * m_isFadingOut and raises EventFadeOutFinished.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Text))]
public class TextFader : UIFader
{
	private Text m_textField;

	/// <summary>
	/// Built only in Awake, so Outlines added afterwards are left out of the fade.
	/// </summary>
	private List<Outline> m_outlineList = new List<Outline>();

	protected void Awake()
	{
		m_textField = GetComponent<Text>();

		if(m_fadedOutOnInit)
		{
			m_textField.color = new Color(m_textField.color.r, m_textField.color.g, m_textField.color.b, 0f);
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
		// fade in
		
		Color initColor = new Color(m_textField.color.r, m_textField.color.g, m_textField.color.b, m_textField.color.a);
		Color targetColor = new Color(m_textField.color.r, m_textField.color.g, m_textField.color.b, 1f);
		
		float elapsedTime = 0;
		
		while(elapsedTime <= m_fadeInTime)
		{
			m_textField.color = Color.Lerp(initColor, targetColor, elapsedTime / m_fadeInTime);
			elapsedTime += Time.deltaTime;

			foreach(Outline outline in m_outlineList)
			{
				// Outlines copy the text's alpha after it has been lerped, so they keep their own
				// RGB but stay in step with the text.
				outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, m_textField.color.a);
			}
			
			yield return null;
		}
		
		// The last loop step may stop short of the target, so the colour and the outlines are
		// snapped to it here.
		m_textField.color = targetColor;
		foreach(Outline outline in m_outlineList)
		{
			outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, targetColor.a);
		}
		
		m_fadeInCoroutine = null;
	}

	protected override IEnumerator FadeOutCoroutine()
	{
		m_isFadingOut = true;
		
		// fade out
		Color initColor = new Color(m_textField.color.r, m_textField.color.g, m_textField.color.b, m_textField.color.a);
		Color targetColor = new Color(m_textField.color.r, m_textField.color.g, m_textField.color.b, 0f);
		
		float elapsedTime = 0;
		
		// The loop runs while elapsed is at most the fade time, so the last lerp's t stays below 1
		// and the snap below completes the fade. For a 1 s fade with 0.3 s frames, t runs 0, 0.3,
		// 0.6, 0.9.
		while(elapsedTime <= m_fadeOutTime)
		{
			m_textField.color = Color.Lerp(initColor, targetColor, elapsedTime / m_fadeOutTime);
			elapsedTime += Time.deltaTime;

			foreach(Outline outline in m_outlineList)
			{
				outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, m_textField.color.a);
			}
			
			yield return null;
		}
		
		m_textField.color = targetColor;
		foreach(Outline outline in m_outlineList)
		{
			outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, targetColor.a);
		}
		
		m_fadeOutCoroutine = null;
		
		// fire the finish ends event
		EventFadeOutFinished.SafeInvoke();
	}

}
