/*
 * Moves a reusable hit effect to a position and rotation and fires it. Legacy emitters emit one
 * burst, and each particle system is stopped, then played, so it restarts even if it is still
 * running.
 */
using UnityEngine;

[System.Serializable]
public class HitParticle : MonoBehaviour {
	public ParticleSystem[] particles;
	public ParticleEmitter[] particles_legacy;

	public virtual void  Initialize ( Vector3  pos ,   Quaternion  rot  ){
		transform.position = pos;
		transform.rotation = rot;
		StartEmitting ();
	}

	public virtual void  StartEmitting (){
		int i = 0;
		if (particles_legacy.Length>0) {
			for(i=0;i<particles_legacy.Length;i++)
				particles_legacy[i].Emit();
		}
		if (particles.Length>0) {
			for(i=0;i<particles.Length;i++) {
				particles[i].Stop();
				particles[i].Play();
			}
		}
	}

	public virtual void  Main (){
	}
	
}
