/*
 * Runs one pooled, network-synced grenade. The owner simulates the throw and sticks the grenade to
 * the first thing it hits, while other clients lerp toward positions streamed through
 * OnPhotonSerializeView. After 1.7 s the owner's Kill RPC explodes every copy. Deactivate idles
 * the object and destroys its PhotonView so a later spawn can attach a new one.
 */
using UnityEngine;
using System.Collections.Generic;

public class Grenade : Photon.MonoBehaviour		 
{
	public ParticleEmitter trailParticle;
	public ParticleAnimator trail;
	
	public AudioSource audioTimer;
	public ExplosionDamage explosion;

	public bool isTaken;
	
	private bool impact;
	public Transform collidedObject;
	public Vector3 contactPointDifference;
	
	private float destroyDelay = 1.7f, explosionRadius;
	private int wp;
	
	private Color[] particleAnimations = new Color[5];
	
	private Vector3 grenadePos = Vector3.zero;

	public string currentPlayerTeam = string.Empty;
	
	public void Deactivate()
	{	
		// Cancels the pending KillDO and the timeout Deactivate, so a recycled grenade cannot
		// explode or hide on an old schedule.
		CancelInvoke();
		trailParticle.emit = false;
		rigidbody.isKinematic = false;
		rigidbody.velocity = Vector3.zero;
		rigidbody.isKinematic = true;
		audioTimer.Stop();
		contactPointDifference = Vector3.zero;
		impact = false;
		renderer.enabled = false;
		collidedObject = null;
		enabled = false;
		Destroy(photonView);
	}

	public void Initialize(Vector3 pos, Quaternion rot)
	{
		transform.position = pos;
		transform.rotation = rot;

		grenadePos = transform.position;

		List<Component> synch = new List<Component>();
		synch.Add(this);

		photonView.ObservedComponents = synch;
		photonView.synchronization = ViewSynchronization.Unreliable;
		
		if(!photonView.isMine)
		{
			rigidbody.isKinematic = true;
			collider.isTrigger = true;
		}
		else
		{
			// Only the owner schedules the explosion and launches the grenade at 29 units per
			// second along its forward axis.
			Invoke("KillDO", destroyDelay);
			rigidbody.isKinematic = false;
			collider.isTrigger = false;
			rigidbody.velocity = transform.forward * 29.0f;
			currentPlayerTeam = (string)PhotonNetwork.player.customProperties ["TeamName"];
		}

		trailParticle.emit = true;
		renderer.enabled = true;
		
		if(name.Contains("RedTeam"))
		{
			particleAnimations[0] = ColorHelper.SelrilioRed;
			particleAnimations[1] = ColorHelper.SelrilioRed;
			particleAnimations[2] = ColorHelper.SelrilioRed;
		}

		if(name.Contains("BlueTeam"))
		{
			particleAnimations[0] = ColorHelper.SelrilioBlue;
			particleAnimations[1] = ColorHelper.SelrilioBlue;
			particleAnimations[2] = ColorHelper.SelrilioBlue;
		}

		trail.colorAnimation = particleAnimations;
		
		audioTimer.Play();
		
		Invoke("Deactivate", 5);
	}

	private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(transform.position);
		}
		else
		{
			grenadePos = (Vector3)stream.ReceiveNext();			
		}
	}

	private void Update()
	{
		if(!photonView.isMine)
		{
			if(grenadePos != Vector3.zero)
			{
				// Each frame this closes 18 × deltaTime of the remaining gap, for example 0.3 of
				// it at 60 fps.
				transform.position = Vector3.Lerp(transform.position, grenadePos, Time.deltaTime * 18);
			}
		}
		else
		{
			if(impact && collidedObject)
			{
				// Subtracting the stored offset holds the grenade at the same world-space offset
				// from what it hit; that object's rotation is not followed.
				transform.position = collidedObject.position - contactPointDifference;
			}

			// If the local player's team changes mid-flight, the grenade is removed on all clients
			// without exploding.
			if(currentPlayerTeam != (string)PhotonNetwork.player.customProperties ["TeamName"])
			{
				QuickDestroy();
			}
		}
	}
	

	private void OnCollisionEnter(Collision collision)
	{
		if(!impact)
		{
			impact = true;
			rigidbody.isKinematic = true;
			collider.isTrigger = true;
			collidedObject = collision.collider.transform;	
			contactPointDifference = collidedObject.position - transform.position;
		
		}
	}

	private void KillDO()
	{
		photonView.RPC("Kill", PhotonTargets.All, impact);
	}
	
	[RPC]
	private void Kill(bool Impact)
	{
		explosion.BlockDamage(!photonView.isMine, wp, explosionRadius);

		StartCoroutine(explosion.Initialize(transform.position, transform.rotation));
		
		Deactivate();
	}

	public void AssignPath(Vector2 path)
	{
		// Two values travel in one Vector2: (3, 5.5) gives weapon index 3 and radius 5.5.
		wp = (int)path.x;
		explosionRadius = path.y;
	}

	private void QuickDestroy()
	{
		photonView.RPC("QuickDestroyRPC", PhotonTargets.All);
	}

	[RPC]
	private void QuickDestroyRPC()
	{
		Deactivate();
	}
}
