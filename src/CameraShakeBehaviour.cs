/*
 * Jitters this transform's local position by a random offset whose size shrinks linearly from the
 * value Shake sets. Once it reaches zero, the local position and rotation are reset.
 */
using UnityEngine;

public class CameraShakeBehaviour : MonoBehaviour
{

	[SerializeField] private float m_shakingDecayMultiplier = 0.1f;

	private float m_currentShakeIntensity;

	// Update is called once per frame
	void Update()
	{
		if(m_currentShakeIntensity > 0)
		{
			transform.localPosition = Random.insideUnitSphere * m_currentShakeIntensity;
			// Decay is per second, so intensity 0.5 with decay 0.1 shakes for 5 seconds.
			m_currentShakeIntensity -= m_shakingDecayMultiplier * Time.deltaTime;

			if(m_currentShakeIntensity <= 0)
			{
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
			}
		}
	}

	public void Shake(float intensity)
	{
		m_currentShakeIntensity = intensity;
	}

}
