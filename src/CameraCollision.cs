using UnityEngine;

/// <summary>
/// A ragdoll's death camera: each frame it turns to pointToLookAt (the killer's spectate point, or
/// the ragdoll's own target after a suicide), and when something stands between that point and
/// the camera's resting place it moves in front of it, so the view is not blocked. The blocking
/// layers are TPSMouseOrbit's (all but 2, 8, 10 and 12).
/// </summary>
public class CameraCollision : MonoBehaviour
{
	public Transform pointToLookAt;

	private Vector3 defaultLocalPosition;
	private int layerMask = -5381;
	private RaycastHit hit;

	void Awake()
	{
		defaultLocalPosition = transform.localPosition;
	}

	void LateUpdate()
	{
		if (!pointToLookAt)
			return;

		transform.localPosition = defaultLocalPosition;
		Vector3 toCamera = transform.position - pointToLookAt.position;
		if (toCamera.magnitude > 0f && Physics.Raycast(pointToLookAt.position, toCamera, out hit, toCamera.magnitude, layerMask))
			transform.position = hit.point - toCamera.normalized * 0.2f;
		transform.LookAt(pointToLookAt);
	}
}
