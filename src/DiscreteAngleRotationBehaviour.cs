/*
 * Turns a target transform by a fixed Euler step each time the interval has passed, giving a
 * ticking rather than smooth rotation.
 */
using UnityEngine;

public class DiscreteAngleRotationBehaviour : MonoBehaviour {

	[SerializeField] private Transform m_rotatedObject;
	[SerializeField] private Vector3 m_rotationAngles = Vector3.zero;
	[SerializeField] private float m_rotationInterval = 0.1f;

	private float m_lastRotationTime;

	// Update is called once per frame
	void Update () {

		// At most one step runs per frame, so frames longer than the interval drop steps.
		if(Time.time - m_lastRotationTime >= m_rotationInterval)
		{
			m_rotatedObject.rotation *= Quaternion.Euler(m_rotationAngles);

			m_lastRotationTime = Time.time;
		}
	}
}
