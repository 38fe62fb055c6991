/*
 * On a collision with relative speed above 2, sends "CollisionDamage" to each contacted collider
 * tagged "Remote", after logging the impact speed.
 */
using UnityEngine;

public class ImpactDamage : MonoBehaviour {
    public ImpactDamage()
    {
    }

void Start () {
	
}

void Update () {
	
}

void OnCollisionEnter(Collision collision)
{
    print(collision.relativeVelocity.magnitude);
    if (collision.relativeVelocity.magnitude > 2)
    {
    	foreach (ContactPoint contact in collision.contacts) {
    		if(contact.otherCollider.tag == "Remote")
    		{
	 			// The point's height is replaced by damage, which is ten times the impact speed,
	 			// so speed 3 sends 30.
	 			Vector3 damageData = new Vector3(contact.point.x, collision.relativeVelocity.magnitude*10, contact.point.z);			
				contact.otherCollider.transform.SendMessage("CollisionDamage", damageData, SendMessageOptions.DontRequireReceiver);	    		
    		}
    	}	
    }
}
}
