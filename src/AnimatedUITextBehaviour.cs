/*
 * Shows a text string by setting a UI Text and playing an Animation. It then passes a callback
 * that destroys this whole GameObject to ExecuteAfterDelay, with the clip length as the delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedUITextBehaviour : MonoBehaviour {

	[SerializeField] private Animation m_animation;
	[SerializeField] private Text m_text;

	private float m_animationLength;

	// Use this for initialization
	void Awake () {
		// The clip length is read once here and reused as the destroy delay.
		m_animationLength = m_animation.clip.length;
	}

	public void PlayWithText(string text)
	{
		m_text.text = text;
		m_animation.Play();

		SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(()=>
			{
				Destroy(this.gameObject);

			}, m_animationLength);

	}
}
