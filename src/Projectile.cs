/*
 * Drives one pooled rocket: Initialize places and shows it and starts a physics-step loop that
 * pushes it forward, and it explodes through Kill on a collision or after about seven seconds of
 * flight. Activate switches visuals, sound, physics and effects between a hidden idle state and a
 * live state that depends on missileType, 1 or 2. Kill passes damage settings to the matching
 * pooled explosion and runs that explosion's Initialize coroutine on this object.
 */
using System.Collections;

// Projectile controller //
[UnityEngine.RequireComponent(typeof(UnityEngine.Rigidbody))]
[System.Serializable]
public class Projectile : UnityEngine.MonoBehaviour {
	// Type 1 = RPG
	public int missileType = 0;
		
	// Missile speed
	private float speed = 85f;
	// Explosion prefab
	public ExplosionDamage explosion;
	public ExplosionDamage explosion2;
	// Model
	public UnityEngine.AudioSource audioEffect;
	public UnityEngine.MeshRenderer missileBody;
	public UnityEngine.MeshRenderer missileBody2; 
	public UnityEngine.Collider missileCollider;
	// Sounds
	public UnityEngine.AudioClip fireAudio;
	public UnityEngine.AudioClip fireAudio2;
	// Trails
	public UnityEngine.TrailRenderer trail;
	public UnityEngine.ParticleSystem[] particles;
	public UnityEngine.ParticleEmitter[] particles_legacy;
	
	// Bool
	[UnityEngine.HideInInspector]
	public bool isRemote = true;
	
	// AI/AA Missiles
	[UnityEngine.HideInInspector]
	public UnityEngine.Transform aimObject;
	
	// Information //
	private UnityEngine.ContactPoint contact;
	private UnityEngine.Quaternion rotation;
	private UnityEngine.Vector3 finalPos;
	private float randomTrajectory;
	private bool explosionTriggered = false;
	/// <summary>
	/// The flight loop ends once currentTime reaches this many seconds, even without a Kill.
	/// </summary>
	private float timeOut = 10f;
	private float currentTime = 0;
	private float timeActive = 0;
	
	// AoE
	[UnityEngine.HideInInspector]
	public float explosionRadius;
		
	// Faction
	[UnityEngine.HideInInspector]
	public int wp;
	
	// Initialize
	public virtual void Initialize (UnityEngine.Vector3 pos, UnityEngine.Quaternion rot) {
		// Firstly reset variables
		currentTime = 0;
		explosionTriggered = false;
		
		// Position
		transform.position = pos;
		transform.rotation = rot;
		
		// Activate
		Activate(true);
		
		// Set AI targeting
		if (aimObject) {
			finalPos = aimObject.position;
			transform.LookAt(aimObject);
		}
		
		// Time
		timeActive = 0;
		
		// Coroutine //
		StopAllCoroutines();
		StartCoroutine(this.UpdateFunction());
		
	}
	
	// Enable/Disable Renderers
	public virtual void Activate (bool activate) {
		// Variables
		int i = 0;
		
		// Activate
		if(!activate) {
			rigidbody.velocity = UnityEngine.Vector3.zero;
			rigidbody.isKinematic = true;
			missileBody.enabled = false;
			missileBody2.enabled = false;
			missileCollider.isTrigger = true;
			audioEffect.Stop();
			
			// Effects
			if (trail.time > 0)
				trail.time *= -1;
			
			for(i = 0; i < particles.Length; i++) {
				particles[i].Stop();
			}
			
			for(i = 0; i < particles_legacy.Length; i++) {
				particles_legacy[i].emit = false;
			}
		}
		else {
			missileCollider.isTrigger = false;
			rigidbody.isKinematic = false;
			
			// A missileType other than 1 or 2 only turns physics on and plays whatever clip is
			// already set, with no body or effects shown.
			if (missileType == 1) {
				// Make visible
				missileBody.enabled = true;
				
				// Show effects
				for(i = 0; i < particles.Length; i++) {
					particles[i].Play();
				}
				
				for(i = 0; i < particles_legacy.Length; i++) {
					particles_legacy[i].emit = true;
				}
				
				// Sound
				audioEffect.clip = fireAudio;
			}
			
			if (missileType == 2) {
				// Make visible
				missileBody2.enabled = true;
				
				// Revert trail
				if (trail.time < 0)
					trail.time *= -1;
				
				// Show effects
				for(i = 0; i < particles.Length; i++) {
					particles[i].Play();
				}
				
				// Sound
				audioEffect.clip = fireAudio2;
			}
			
			audioEffect.Play();
		}
	}
	
	// Update coroutine
	public virtual IEnumerator UpdateFunction () {
		while(currentTime < timeOut) {
			// Velocity is overwritten each physics step, so the rocket keeps a constant speed
			// along whatever direction it faces.
			yield return new UnityEngine.WaitForFixedUpdate();
			// Movement
			if (speed > 0) {
				rigidbody.velocity = transform.forward * speed;
				
				// Apply angular velocity for jets spiraling
				if (missileType == 2)
					transform.localEulerAngles = transform.localEulerAngles + new UnityEngine.Vector3(-0.1F, -0.1F, -0.1F);
				
				// Activate	explode if hasn't collided with anything in 7 seconds
				if (timeActive > 7) {
					Kill();
				} else
					timeActive += UnityEngine.Time.deltaTime;
			}
			currentTime += UnityEngine.Time.deltaTime;
		}
		
		// Time is up
		yield break;
	}
	
	// Collision
	public virtual void OnCollisionEnter (UnityEngine.Collision collision) {
		// currentTime stays 0 until the first physics step after Initialize, so earlier collisions
		// are ignored; explosionTriggered blocks a second explosion from the same flight.
		if (currentTime == 0 || explosionTriggered)
				return;
		
		contact = collision.contacts[0];
		rotation = UnityEngine.Quaternion.FromToRotation( UnityEngine.Vector3.up, contact.normal);

		Kill();
    }
	
	// Explode
	public virtual void Kill () {
		explosionTriggered = true;
		StopAllCoroutines();
		
		// Explode!
		if (missileType == 1) {
			explosion.BlockDamage(isRemote, wp, explosionRadius);
			StartCoroutine(explosion.Initialize(transform.position,transform.rotation));
		}
		
		if (missileType == 2) {
			explosion2.BlockDamage(isRemote, wp, explosionRadius);
			StartCoroutine(explosion2.Initialize(transform.position,transform.rotation));
		}
		
		// Hiding runs last, after the explosion was started at the rocket's current position and
		// rotation.
		Activate(false);
	}
}
