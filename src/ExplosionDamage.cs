/*
 * Plays a pooled explosion's particles and sound at a position. For locally owned explosions it
 * finds characters and vehicles within explosionRadius, sends ExplosionDamage to those in line of
 * sight and pushes vehicle rigidbodies. Initialize is a coroutine that, after explosionTimeout
 * seconds, parks the object far away and stops its particles. BlockDamage sets ownership, weapon
 * and radius and stops any running Initialize.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class ExplosionDamage : MonoBehaviour {
	public AudioSource audioEffect;
	public ParticleSystem[] particles;
	private int explosionTimeout = 5;
	private float explosionRadius = 5.0f;

	[HideInInspector]
	public bool isRemote;
	[HideInInspector]
	public int wp;

	private RaycastHit hit;
	private bool exposed;

	private float[] passInfo = new float[6];
	private int layerMask=-4357;
	private Transform hitTransform;
	
	public virtual void  Deactivate (){
		for(int i=0;i<particles.Length;i++)
			particles[i].Stop();
		this.audioEffect.Stop();
	}
	
	public virtual IEnumerator  Initialize ( Vector3  pos ,   Quaternion  rot  ){
		transform.position = pos; transform.rotation = rot;
		for(int i=0;i<particles.Length;i++)
			particles[i].Play();
		this.audioEffect.Play();
		if (!isRemote) {
			Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius, -4101);
			for (int i=0; i<colliders.Length; ++i) {
				// Tags are checked on the root, so a child collider of a tagged object counts.
				Transform colliderRoot = colliders[i].transform.root;
				if (colliderRoot.CompareTag ("Car") || colliderRoot.CompareTag ("Jet") || colliderRoot.CompareTag ("Remote") || colliderRoot.CompareTag ("Player")){

					exposed = false;
					// A clear line to the bounds center means exposed. A blocked line still counts
					// when the blocker has a rigidbody or is this collider, unless the blocker's
					// root is tagged Car.
					if (Physics.Linecast (transform.position, colliders[i].bounds.center, out hit, layerMask)){
						if (hit.transform.rigidbody!=null || hit.collider == colliders[i])
							if (!hit.collider.transform.root.CompareTag ("Car")) 
								exposed = true;
					}
					else
						exposed = true;

					if (exposed) {
						Vector3 closestPoint = colliders[i].ClosestPointOnBounds(transform.position);
						float distance = Vector3.Distance(closestPoint, transform.position);
						passInfo[0] = wp;
						// This is the distance from the center to the nearest point on the
						// collider's bounds, so it is 0 when the center lies inside them.
						passInfo[1] = distance;
						passInfo[2] = colliders[i].bounds.center.x;
						passInfo[3] = colliders[i].bounds.center.z;
						passInfo[4] = transform.position.x;
						passInfo[5] = transform.position.z;
						colliders[i].SendMessage ("ExplosionDamage", passInfo, SendMessageOptions.DontRequireReceiver);
					}

					hitTransform = colliders[i].transform.root;
					if (hitTransform.CompareTag("Car") || hitTransform.CompareTag("Jet"))
						if (hitTransform.rigidbody) {
							// The push and DoDamage run once per collider in range, so a vehicle
							// with several colliders gets several.
							hitTransform.rigidbody.AddExplosionForce (38000.0f, transform.position, explosionRadius, 3.0f);
							if (!isRemote)
								if (colliders[i].transform.CompareTag("Car") || colliders[i].transform.CompareTag("Jet"))
									hitTransform.SendMessage("DoDamage", -2f, SendMessageOptions.DontRequireReceiver);
						}
				}
			}
		}
		yield return new WaitForSeconds (this.explosionTimeout);
		transform.position = new Vector3 (-3000, -3000, -3000);
		for(int i=0;i<particles.Length;i++)
			particles[i].Stop();
	}

	public virtual void  BlockDamage ( bool  remote  ,   int  wp1  ,   float  radius  ){
		this.isRemote = remote; wp = wp1; this.explosionRadius = radius;
		StopAllCoroutines();
	}

	public virtual void  Main (){
	}
	
}
