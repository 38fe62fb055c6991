/*
 * Clicking the wall casts a ray from the mouse against its collider and spawns a demo particle at
 * the hit point, facing along the surface normal.
 */
using UnityEngine;

public class WFX_Demo_Wall : MonoBehaviour
{
	public WFX_Demo demo;
	void OnMouseDown ()
	{
		RaycastHit hit = new RaycastHit();
		if(collider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 9999))
		{
            GameObject go = demo.spawnParticle() as GameObject;
            go.transform.position = hit.point;
            go.transform.rotation = Quaternion.FromToRotation(Vector3.forward, hit.normal);
		}
	}
}
