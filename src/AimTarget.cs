/*
 * Moves this object each physics step to where the camera's forward ray meets the world. In ground
 * mode it sweeps a sphere as wide as the character controller up to 15 units ahead, tilts the
 * object to the hit surface's normal and writes a surface code into the camera root's
 * VariableHolder. Otherwise it raycasts up to 600 units against the layer mask built in Start, and
 * on a miss it sits at the full distance.
 */
using UnityEngine;

public class AimTarget : MonoBehaviour 
{	
	public Transform mainCameraT;
	
	public bool groundObject;
	
	public bool ignoreCarLayer;
	
    float controllerRadius;
    Quaternion finalRotation;
	VariableHolder vh;
	
	LayerMask layerMask = new LayerMask();
	Ray ray = new Ray();
	RaycastHit raycastHit = new RaycastHit();
	string surfaceTag = string.Empty;
	
	private void Start()
	{
		if (groundObject)
		{
			controllerRadius = transform.root.GetComponent<CharacterController>().radius;
			vh = mainCameraT.root.GetComponent<VariableHolder>();
		}
		else
		{
			if (!ignoreCarLayer) {
				layerMask = 8452; // default and no player
			}
			else {
				layerMask = 1284; // default and no player and no car				
			}
			// Inverting the mask makes the raycast hit every layer except those set in the chosen
			// constant.
			layerMask = ~layerMask;
		}
	}
	
	void FixedUpdate () 
	{
        ray.origin = mainCameraT.position;
        ray.direction = mainCameraT.forward;
		if (!groundObject)
		{
	        if (Physics.Raycast(ray, out raycastHit, 600, layerMask)) {
	            transform.position = raycastHit.point;
	        } else {
	            transform.position = mainCameraT.position + (mainCameraT.forward*600);
	        }
		}
		else
		{
			if (Physics.SphereCast(ray, controllerRadius, out raycastHit, 15))
		    {
				finalRotation = Quaternion.FromToRotation(Vector3.up, raycastHit.normal);
		        transform.position = raycastHit.point;
				surfaceTag = raycastHit.transform.tag;
		    }
		    else
		    {
		        finalRotation = Quaternion.identity;
				transform.position = mainCameraT.position + (mainCameraT.forward*15);
				// A miss stores a tag that matches neither Metal nor Snow, so the code below falls
				// through to 0.
				surfaceTag = "-Null-";
		    }
	
			// Being on a ladder outranks the hit surface: 3 for ladder, 1 for Metal, 2 for Snow,
			// and 0 for anything else, including a miss.
			if (vh.controlObjects.onLadder) {
				vh.controlObjects.surfaceTag = 3;
			} else if (surfaceTag == "Metal" || surfaceTag == "Snow") {
				if (surfaceTag == "Metal") {
					vh.controlObjects.surfaceTag = 1;
				} else {
					vh.controlObjects.surfaceTag = 2;
				}
			} else {
				vh.controlObjects.surfaceTag = 0;
			}
			transform.rotation = finalRotation;
		}
	}
}
