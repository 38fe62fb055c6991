/*
 * Moves one reusable projectile per shot and applies its impact. Initialize places it, runs
 * SetupTrail only when setupIndex differs from the last one used, then either starts
 * UpdateFunction or, for index 8, makes one FlameDamage sweep. UpdateFunction steps the position
 * by velocity after each physics step and raycasts along the path to the new position. A hit stops
 * movement, spawns a decal or particles by tag and, when isRemote is false, sends damage messages.
 * Awake must run first, because SetupTrail restores the trail values it caches.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class BulletTrace : MonoBehaviour {
	/// <summary>
	/// 0 - normal (nova), 1 - hammer, 2 - blast, 3 - plasma, 4 - laser rifle, 5 - gravity gun, 6 - shotgun cone, 7 bf3 railgun, 8 flamethrower
	/// </summary>
	public int setupIndex;
	public Material normalTrail;
	public Material blastTrail;
	public Material plasmaTrail;
	public Material railTrail;
	public Material gravityTrail;
	public Material vehicleTrail;

	[HideInInspector]
	public HitParticle bloodParticle;
	[HideInInspector]
	public HitParticle sparkParticle;
	[HideInInspector]
	public HitParticle dustParticle;
	[HideInInspector]
	public BulletHole bulletHole;

	/// <summary>
	/// SetupTrail overrides this per index. At 975 and a 0.02 s step, the shot moves 19.5 units per
	/// step.
	/// </summary>
	private float bulletSpeed = 975.0f;
	private float destroyAfter = 3.5f;
	private float delayedDestroy;
	
	[HideInInspector]
	public bool isRemote = true;
	[HideInInspector]
	public Transform player;
	
	[HideInInspector]
	public float force;
	[HideInInspector]
	public int wp;
	[HideInInspector]
	public Vector3 playerPos;
	
	private Vector3 newPos;
	private Vector3 oldPos;
	private Vector3 finalPos;

	private bool hitNothing;
	private bool weHitSomething;
	
	public TrailRenderer tr;
	private LayerMask layerMask = -1-4-256;
	private LayerMask flameLayerMask = 1 << 8;
	
	private Color color;
	private Vector3 velocity;
	
	private float currentTime;
	private bool matSetupDone;
	
	/// <summary>
	/// Starting at -1 makes the first Initialize run SetupTrail for any non-negative index.
	/// </summary>
	private int previousTrailIndex = -1;
	/// <summary>
	/// When true, Initialize re-applies the picked tint, which undoes the fade from the previous
	/// hit, and the trail fades after a hit.
	/// </summary>
	private bool plasmaTrace = true;
	
	private Vector3 direction;
	private float distance;
	private RaycastHit hit;
	private Transform hitTransform;
	
	private Ray flameRay;
	private RaycastHit flameHit;

	/// <summary>
	/// One buffer is reused for every damage message. It holds wp, a kind value (0 for hits, 3 for
	/// flame), the hit x and z, then playerPos x and z.
	/// </summary>
	private float[] passInfo = new float[6];


	private Color normalTrailColor;
	private Color blastTrailColor;
	private Color plasmaTrailColor;
	private Color railTrailColor;
	private Color gravityTrailColor;
	private Color vehicleTrailColor;

	private Color currentPickedColor;
	private Quaternion finalRotation;

	// The trail's own time and widths, which the default setup (indexes 0 and 7) takes back.
	private float trailTime, trailStartWidth, trailEndWidth;

	public virtual void  Awake (){

		if (!matSetupDone) {
			//Cloning materials to make sure we don't play with shared ones
			normalTrail = Instantiate(normalTrail) as Material;
			gravityTrail = Instantiate(gravityTrail) as Material;
		//assign colors
			normalTrailColor = normalTrail.GetColor("_TintColor");
			blastTrailColor = blastTrail.GetColor("_TintColor");
			plasmaTrailColor = plasmaTrail.GetColor("_TintColor");
			railTrailColor = railTrail.GetColor("_TintColor");
			gravityTrailColor = gravityTrail.GetColor("_TintColor");
			vehicleTrailColor = vehicleTrail.GetColor("_TintColor");
			matSetupDone = true;
		}
		if (tr) { trailTime = tr.time; trailStartWidth = tr.startWidth; trailEndWidth = tr.endWidth; }
	}

	public virtual void  Initialize ( Vector3  pos ,   Quaternion  rot  ){
		currentTime = 0.0f;
		weHitSomething = false;
		// tr.time is made negative before the move to the spawn point and is made positive again
		// only after SetupTrail, so the move happens while it is negative.
		if (tr && tr.time>0.0f) tr.time = -tr.time;
		transform.position = pos;
		transform.rotation = rot;
		if (tr) {
			// Repeated shots with the same index skip SetupTrail and keep the trail settings
			// already in place.
			if (previousTrailIndex != setupIndex) {
				SetupTrail();
				previousTrailIndex = setupIndex;
			}
			if (plasmaTrace) {
				color = currentPickedColor;
				tr.material.SetColor("_TintColor", currentPickedColor);
			}
			if (tr.time<0.0f) tr.time = -tr.time;
		}
		newPos = transform.position;
		oldPos = newPos;
		velocity = bulletSpeed*transform.forward;
		StopAllCoroutines();
		if (setupIndex==8)
			FlameDamage();
		else
			StartCoroutine(UpdateFunction());
	}
	/// <summary>
	/// Defaults are reset first so settings from the previous index don't carry over; indexes 0 and
	/// 7 keep them unchanged, with the trail's own time and widths.
	/// </summary>
	public virtual void  SetupTrail (){
		plasmaTrace = false;
		tr.enabled = true;
		tr.time = trailTime;
		tr.startWidth = trailStartWidth;
		tr.endWidth = trailEndWidth;
		delayedDestroy = 0.5f;
		destroyAfter = 3.5f;
		bulletSpeed = 975.0f;
		tr.material = normalTrail;
		currentPickedColor = normalTrailColor;
		// Indexes 1, 2 and 4 share a short, thin 0.05 s trail and differ only in tint.
		if (setupIndex==1 || setupIndex==2 || setupIndex==4)
		{
			if (setupIndex == 1)
				currentPickedColor = normalTrailColor;
			else if (setupIndex == 4)
				currentPickedColor = railTrailColor;
			else
				currentPickedColor = blastTrailColor;
			tr.time = 0.05f;
			tr.startWidth = 0.11f;
			tr.endWidth = 0.05f;
		}
		if (setupIndex==3) {
			plasmaTrace = true;
			delayedDestroy = 3.5f;
			currentPickedColor = plasmaTrailColor;
			tr.time = 100;
			tr.startWidth = 0.15f;
			tr.endWidth = 0.05f;
		}
		if (setupIndex==5) {
			plasmaTrace = true;
			delayedDestroy = 3.5f;
			tr.material = gravityTrail;
			currentPickedColor = gravityTrailColor;
			tr.time = 100;
			tr.startWidth = 0.75f;
			tr.endWidth = 0.05f;
		}
        // A short-lived, slow shot. With 0.02 s steps it makes 4 steps of 1.14 units, about 4.6
        // units of reach.
        if (setupIndex == 6)
		{
			tr.enabled = false;
			destroyAfter = 0.075f;
			bulletSpeed = 57.0f;
		}
		if (setupIndex == 8)
		{
			tr.enabled = false;
			destroyAfter = 0.00f;
			bulletSpeed = 0.0f;
		}
		if (setupIndex == 9)
		{
			currentPickedColor = vehicleTrailColor;
			tr.time = 0.07f;
			tr.startWidth = 0.15f;
			tr.endWidth = 0.09f;
			plasmaTrace = true;
		}
		tr.material.SetColor("_TintColor", currentPickedColor);
	}

	public virtual IEnumerator  UpdateFunction (){
		// After a hit the loop keeps running until destroyAfter so the fade can continue, but the
		// position no longer changes.
		while (currentTime < destroyAfter) {
			yield return new WaitForFixedUpdate();
			if (weHitSomething) {
				if (plasmaTrace && tr && tr.enabled) {
					// Each step removes a fixed fraction of the remaining color. With
					// delayedDestroy 3.5 and a 0.02 s step, that is about 1.1% per step.
					color = Color.Lerp(color, new Color(0,0,0,0), Time.deltaTime/(delayedDestroy/2));
					tr.material.SetColor("_TintColor", color);
				}
			}
			else {
				newPos += velocity*Time.deltaTime;
				direction = newPos-oldPos; distance = direction.magnitude ;
				if (distance>0 && Physics.Raycast(oldPos, direction, out hit, distance, layerMask)) {
					newPos = hit.point;
					weHitSomething = true;
					hitTransform = hit.transform;

					bool canApplyDamage = false;
					// Body-part and vehicle tags mark targets that can take damage, and these
					// never get a bullet hole.
					if (hitTransform.CompareTag("Head") || hitTransform.CompareTag("Torso") || hitTransform.CompareTag("Limbs")
					    || hitTransform.CompareTag("Car") || hitTransform.CompareTag("Jet"))
						canApplyDamage = true;

					if (setupIndex!=5) {
						finalRotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
						if (!canApplyDamage && !hitTransform.CompareTag("Spectator") && !hitTransform.CompareTag("Metal") && bulletHole) {
							// The hole sits 0.01 units off the surface and is turned to face along
							// the normal.
							bulletHole.Initialize(hit.point+hit.normal*0.01f, Quaternion.identity);
							bulletHole.transform.LookAt(bulletHole.transform.position + hit.normal);
						}
						if ((hitTransform.CompareTag("Head") || hitTransform.CompareTag("Torso") || hitTransform.CompareTag("Limbs")) 
						    && bloodParticle) {
							// Effects are pulled 0.1 units back along the shot direction, so they
							// sit in front of the surface.
							bloodParticle.Initialize(hit.point-transform.forward*0.1f, finalRotation);
						}
						if ((hitTransform.CompareTag("Metal") || hitTransform.CompareTag("Car") || hitTransform.CompareTag("Jet")) 
						    && sparkParticle) {
							sparkParticle.Initialize(hit.point-transform.forward*0.1f, finalRotation);
						}
					}

					if (!isRemote) {
						if (canApplyDamage)
							if (hitTransform.CompareTag("Car") || hitTransform.CompareTag("Jet")) {
								 hit.transform.SendMessage ("DoDamage", -1f, SendMessageOptions.DontRequireReceiver);
							}
							else {
								passInfo[0] = wp;
								passInfo[1] = 0;
								passInfo[2] = hit.point.x;
								passInfo[3] = hit.point.z;
								passInfo[4] = playerPos.x;
								passInfo[5] = playerPos.z;
								hit.transform.SendMessage ("ApplyDamage", passInfo, SendMessageOptions.DontRequireReceiver);
							}
					}

					if (hitTransform.CompareTag("Car")){
						hit.transform.SendMessage ("MineDamage", 1f, SendMessageOptions.DontRequireReceiver);
					}
				}
				// oldPos takes the position from before this move, so each later cast starts one
				// step behind and spans two steps, for example from P0 to P2.
				oldPos = transform.position;
				transform.position = newPos;
			}
			currentTime += Time.deltaTime;
		}
		if (tr && tr.time>0.0f) tr.time = -tr.time;
	}
	
	/// <summary>
	/// Runs only for locally owned flame. A sphere cast of radius 1 and range 10 is tried first,
	/// and the raycast runs only when the sphere cast hits nothing; in that case the target also
	/// needs a Remote-tagged trigger collider.
	/// </summary>
	public virtual void  FlameDamage (){
		if (!isRemote) {
			passInfo[0] = wp;
			passInfo[1] = 3;
			passInfo[2] = 0;
			passInfo[3] = 0;
			passInfo[4] = playerPos.x;
			passInfo[5] = playerPos.z;
			flameRay.origin = transform.position;
			flameRay.direction = transform.forward;
			if (Physics.SphereCast(flameRay, 1.0f, out flameHit, 10.0f, flameLayerMask)) {
				if (flameHit.transform.CompareTag("Remote")) {
					passInfo[2] = flameHit.point.x;
					passInfo[3] = flameHit.point.z;
					// Slots 2 and 3 get the hit x and z only on a Remote hit. SendMessageUpwards
					// also reaches parent objects.
					flameHit.transform.SendMessageUpwards ("FlameThrowerDamage", passInfo, SendMessageOptions.DontRequireReceiver);
				}
			}
			else {
				if (Physics.Raycast(flameRay, out flameHit, 10.0f, flameLayerMask)){
					if (flameHit.transform.CompareTag("Remote") && flameHit.collider.isTrigger) {
						passInfo[2] = flameHit.point.x;
						passInfo[3] = flameHit.point.z;
						flameHit.transform.SendMessageUpwards ("FlameThrowerDamage", passInfo, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}

	public virtual void  Main (){
	}
	
}
