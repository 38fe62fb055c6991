/*
 * Makes this object copy the reference transform's pose each frame and stops its particles once
 * the reference is inactive.
 */
using UnityEngine;

public class FlamesController : MonoBehaviour
{
	public Transform referenceObject;
	
	void Update()
	{
		transform.rotation = referenceObject.rotation;
		
		transform.position = referenceObject.position;
		
		if(!referenceObject.gameObject.activeInHierarchy)
		{
			particleSystem.Stop();
		}
	}
}
