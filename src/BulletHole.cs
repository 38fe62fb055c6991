/*
 * Moves a reusable bullet-hole decal to a hit point, restarts its hit sound, gives it a random
 * spin about its local z axis and a random scale, and hides it again after life seconds.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class BulletHole : MonoBehaviour {
	public AudioSource hitSound;
	private float life = 15.0f;

	public virtual void  Initialize ( Vector3  pos ,   Quaternion  rot  ){
		transform.position = pos;
		transform.rotation = rot;
		hitSound.Stop ();
		hitSound.Play ();
		renderer.enabled = true;
		
		//Rotation fix
		float ft = Random.value * 360.0f;
		Quaternion lrot = transform.localRotation;
		Vector3 eul = lrot.eulerAngles;
		eul.z = ft;
		lrot.eulerAngles = eul;
		transform.localRotation = lrot;
		
		// Scale is a random factor between 0.5 and 1.0 of unit size.
		transform.localScale = (Vector3.one * (0.5f + (Random.value * 0.5f)));
		// Stopping earlier coroutines restarts the hide timer each time the hole is reused.
		StopAllCoroutines ();
		StartCoroutine (TimeOut());
	}

	public virtual IEnumerator TimeOut (){
		yield return new WaitForSeconds(life);
		renderer.enabled = false;
	}

	public virtual void Main (){
	}
	
}
