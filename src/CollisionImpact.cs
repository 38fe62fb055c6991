/*
 * Plays the impact clip on any collision faster than 0.1 units per second, at a volume of 0.3
 * times the impact speed.
 */
using UnityEngine;

public class CollisionImpact : MonoBehaviour
{
	public AudioClip impactAudio;
	
	void OnCollisionEnter(Collision collision)
	{
		print(collision.relativeVelocity.magnitude);
		if (collision.relativeVelocity.magnitude > 0.1f) {
			audio.clip = impactAudio;
			audio.PlayOneShot(impactAudio, collision.relativeVelocity.magnitude*0.3f);
		}
	}
}
