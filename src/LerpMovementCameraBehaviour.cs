/*
 * Eases this transform toward TargetPosition and turns it to face TargetLookAtPoint each
 * LateUpdate. Each frame it covers a fixed fraction of the remaining gap, so the speed depends on
 * the frame rate.
 */
using UnityEngine;

public class LerpMovementCameraBehaviour : MonoBehaviour
{
	[SerializeField] private float m_movementLerpWeight = 0.5f;
	[SerializeField] private float m_rotationLerpWeight = 0.5f;

	void LateUpdate()
	{
		// With a weight of 0.5, a gap of 8 units becomes 4, then 2, over the next frames.
		transform.position = Vector3.Lerp(transform.position, TargetPosition, m_movementLerpWeight);
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(TargetLookAtPoint - transform.position, Vector3.up), m_rotationLerpWeight);
	}

	public Vector3 TargetPosition { get; set; }
	public Vector3 TargetLookAtPoint { get; set; }
}
