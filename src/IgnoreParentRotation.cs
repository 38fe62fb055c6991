/*
 * Each frame sets this object's local yaw to cancel the root's yaw change since Start, with zero
 * local pitch and roll.
 */
using UnityEngine;

public class IgnoreParentRotation : MonoBehaviour
{
	private Transform mainRoot;
	private Vector3 initialRot;

	void Start()
	{
		mainRoot = transform.root;
		initialRot = mainRoot.localEulerAngles;
	}

	void Update()
	{
		transform.localEulerAngles = new Vector3(0, initialRot.y-mainRoot.localEulerAngles.y, 0);
	}
}
