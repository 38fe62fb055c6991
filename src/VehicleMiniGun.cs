/*
 * Fires a vehicle-mounted turret for either the local gunner or a remote copy. Awake finds the
 * shared pooling, armory and input objects by tag and loads the turret's rate, spread and recoil
 * from the weapon list. Update fires while a VariableHolder is set, either from local input or
 * from the fireReference flag that the local side writes into it. Each shot aims at the camera's
 * raycast target, adds random spread and takes a bullet from the pool.
 */
using UnityEngine;
using System.Collections;

public class VehicleMiniGun : MonoBehaviour
{
	public Transform gunnerCamera;
	public Transform firePoint;
	public GameObject muzzleFlash;
	public AudioClip fireAudio;
	public AudioSource audioSource;
	public IgnoreParentRotation ipr;
	public VariableHolder vh;
	public bool isRemote;

	private Vector3 muzzleFlashDefaultScale;
	public Transform gunRoot, gunBarrel;

	private float nextbulletTraceTime;
	private ArmoryMainMenu amm;
	private InputManager im;
	private ObjectPooling op;
	private GameObject enablerReferenceObject;
	private int wp;
	/// <summary>
	/// These defaults are used only if no weapon list entry is named after itemName.
	/// </summary>
	private float rate = 0.15f;
	private float bulletSpread = 0.39f;
	private float recoil = 0.55f;
	private string itemName = "HummerTurret";

	private void Awake()
	{
		GameObject storage = GameObject.FindWithTag("xxx8");
		amm = storage.GetComponent<ArmoryMainMenu>();
		op = storage.GetComponent<ObjectPooling>();
		im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
		
		if(GameObject.FindWithTag("EnableHelper") != null)
		{
			enablerReferenceObject = GameObject.FindWithTag("EnableHelper").gameObject;
		}

		muzzleFlashDefaultScale = muzzleFlash.transform.localScale;
		
		muzzleFlash.SetActive(false);
		
		for(int i = 0; i < amm.miniWeaponList.Count; i++)
		{
			if(amm.miniWeaponList[i].name == itemName)
			{
				wp = i;
				rate = amm.miniWeaponList[i].characteristics.fireRate;
				bulletSpread = amm.miniWeaponList[i].characteristics.bulletSpread;
				recoil = amm.miniWeaponList[i].characteristics.recoil;
			}
		}

		gunRoot.SendMessage("Setup", false);
		gunBarrel.SendMessage("Setup", false);
	}

	void Update()
	{
		if(vh)
		{	
			if(isRemote)
			{
				if(vh.controlObjects.fireReference)
				{
					Fire();
				}
			}
			else
			{
				if(im.isInput[0] && enablerReferenceObject && enablerReferenceObject.activeSelf)
				{
					Fire();
					vh.controlObjects.fireReference = true;
				}
				else
				{
					vh.controlObjects.fireReference = false;
				}
				
				// Crosshair size follows spread; for example, 0.39 × 28 = 10.92.
				vh.crosshairDistance = bulletSpread * 28.0f;
				vh.controlObjects.ammoCounter = 0;
				vh.controlObjects.reserveAmmo = -375;
				vh.wp = wp;
			}
			
			ipr.enabled = true;
			vh.showCrosshair = true;
		}
		else
		{
			ipr.enabled = false;
		}
	}

	private void Fire()
	{
		if (rate == 0) return;
		
		// Uses the same pacing as the grenade thrower. If firing has stalled longer than one
		// interval, the schedule restarts just behind now. Otherwise each loop pass adds one
		// interval and fires one shot, so a frame longer than the interval can fire several shots.
		if (Time.time - rate  > nextbulletTraceTime)
			nextbulletTraceTime = Time.time - Time.deltaTime;

		while (nextbulletTraceTime < Time.time)
		{
			nextbulletTraceTime += rate;
			
			if (fireAudio)
			{
				if (audioSource.clip != fireAudio)
				{
					audioSource.clip = fireAudio;
				}

				audioSource.Play();
			}
			
			firePoint.LookAt(GetBuildPoint());

			if(!amm.blk)
			{
				// insideUnitSphere scaled by bulletSpread gives Euler angles each within
				// ±bulletSpread degrees, applied on top of the aimed rotation.
				firePoint.rotation = Quaternion.Euler(Random.insideUnitSphere * bulletSpread) * firePoint.rotation;
				BulletTrace btr = op.GetBullet();
				btr.isRemote = isRemote;
				btr.setupIndex = 9;
				btr.playerPos = new Vector3(firePoint.position.x, firePoint.position.y, firePoint.position.z);
				btr.wp = wp;
				btr.Initialize(firePoint.position, firePoint.rotation);
				
				if(!isRemote)
				{
					// Only the local gunner's camera receives recoil.
					gunnerCamera.parent.SendMessage("Recoil", recoil, SendMessageOptions.DontRequireReceiver);
				}
				
				if(muzzleFlash)
				{
					StartCoroutine(MuzzleFlashFire());
				}
			}
		}
	}
	
	private IEnumerator MuzzleFlashFire()
	{
		muzzleFlash.SetActive(true);
		// A random roll and a scale of 0.85 to 1.5 times the default make each flash differ; it
		// shows for 0.01 to 0.05 s.
		muzzleFlash.transform.localEulerAngles = new Vector3(muzzleFlash.transform.localEulerAngles.x, muzzleFlash.transform.localEulerAngles.y, Random.Range(0, 359));
		float randomScale = Random.Range(0.85f, 1.5f);
		muzzleFlash.transform.localScale = new Vector3(muzzleFlashDefaultScale.x * randomScale, muzzleFlashDefaultScale.y * randomScale, muzzleFlashDefaultScale.z * randomScale);
		yield return new WaitForSeconds(Random.Range(0.01f, 0.05f));
		muzzleFlash.SetActive(false);
	}
	
	private Vector3 GetBuildPoint()
	{
		Transform tempCam = gunnerCamera;
		var ray = new Ray { origin = tempCam.position + (tempCam.forward * 1.1f), direction = tempCam.transform.forward };

		// The ray starts 1.1 units ahead of the camera and reaches up to 300 units against every
		// layer except those set in 260. With no hit, it aims at a point 100 units ahead.
		var hitMask = new LayerMask();
		hitMask = 260;
		hitMask = ~hitMask;
		
		var hit = new RaycastHit();

		if (Physics.Raycast(ray, out hit, 300.0f, hitMask))
		{
			return hit.point;
		}
		
		return tempCam.position + (tempCam.forward * 100);
	}
}
