/*
 * Ejects bullet cases at a fixed interval while Fire is called each frame, reusing
 * mg.op.bulletCases[mg.op.normalBulletIndex] with a jittered velocity.
 */
using UnityEngine;

public class BulletCaseGenerator : MonoBehaviour {
	private Vector3 velocity							= new Vector3 (10.0f, 4.0f, 4.0f);
	[HideInInspector]
	public float rate								= 1.0f;
	
	float nextbulletCaseTime;
	
	[HideInInspector]
	public MachineGun mg;
	
	public void Fire () {
	    if(rate == 0)
			return;
	 
	 	// Rebases the schedule after a pause longer than one interval, e.g. rate 1, time 10, next
	 	// 5 becomes 10 minus deltaTime, so one case spawns.
	 	if(Time.time-rate > nextbulletCaseTime)
	    	nextbulletCaseTime 						= Time.time - Time.deltaTime;
	    	
	    while (nextbulletCaseTime < Time.time){
	    	BulletCase b 							= mg.op.bulletCases[mg.op.normalBulletIndex];
			b.Initialize(transform.position, transform.rotation);
			b.velocity = transform.TransformDirection(velocity) + Random.insideUnitSphere*0.3f;
			nextbulletCaseTime 						+= rate;
		}
	}
}
