/*
 * Holds inspector-assigned transforms for a vehicle minigun: its root, barrel, two fire points and
 * gunner positions.
 */
using UnityEngine;

[System.Serializable]
public class CarMiniGunVars : MonoBehaviour {
	public  Transform miniGunRoot;
	public  Transform miniGunBarrel;
	public Transform gunnerPos;
	public Transform firePoint1;
	public Transform firePoint2;
	public Transform gunnerIdlePos;

	public virtual void  Main (){
	}
	
}
