/*
 * Fires pooled rockets from a vehicle, alternating between two fire points, from a magazine of at
 * most four that refills one rocket at a time. Awake reads the rate, radius and refill interval
 * from the matching armory entry. Update fires for the seated player, or replays the stored fire
 * flag once the seat empties. Every shot and refill goes through ActivateRockets, which derives
 * currentAmmo from spentRockets.
 */
using UnityEngine;

public class DoubleFire : MonoBehaviour
{
	
	public AudioClip fireAudio;
	public Transform aimObject;
	public float fireRate = 0.63f;
	public Transform playerSeat;
	private float nextFieTime = 0;
	public Transform firePoint1;
	public Transform firePoint2;

	private int pointTurn = 0;

	public GameObject[] rockets;

	private InputManager im;
	private xXx88 xx8;
	private ArmoryMainMenu amm;
	private ObjectPooling op;

	private float updateRate = 1.95f;
	private float nextbulletUpdateTime = 0;
	
	int spentRockets;
	public int currentAmmo;
	private int wp;

	private float explosionRadius = 11.0f;

	private string itemName = "JetShipRockets";
	
	void Awake () 
	{
		im = GameObject.FindWithTag("Network").GetComponent<InputManager>();

		GameObject armoryHolder = GameObject.FindWithTag("xxx8");
		xx8 = armoryHolder.GetComponent<xXx88>();
		amm = armoryHolder.GetComponent<ArmoryMainMenu>();
		op = armoryHolder.GetComponent<ObjectPooling>();

		// Starting four below the cast constant makes the clamp in ActivateRockets yield exactly
		// four, so the magazine begins full.
		spentRockets = (int)ColorHelper.vcnst-4;
		ActivateRockets();

		for(int i=0; i<amm.miniWeaponList.Count; i++) 
		{
			if(amm.miniWeaponList[i].name==itemName)
			{
				wp = i;
				fireRate = amm.miniWeaponList[i].characteristics.fireRate;
				explosionRadius = amm.miniWeaponList[i].damage.torso;
				updateRate = amm.miniWeaponList[i].characteristics.bulletSpread;
			}
		}
	}

	public VariableHolder vh;
	
	
	void Update ()
	{
		if(xx8.timeDrift>7)
		{
			return;
		}

		if(playerSeat.childCount==1){

			if(!vh){

				vh = playerSeat.GetChild(0).GetComponent<VariableHolder>();

			}else{

				if(im.isInput[0]==true && amm.blk==false) {



					JetFire();

					vh.controlObjects.jetFire = true;

				}else{

					vh.controlObjects.jetFire = false;

				}

			}

		}else if(vh && vh.controlObjects.jetFire){
			JetFire();
		}

		
		
		// nextbulletUpdateTime starts at 0, so the first frame steps it up to Time.time, refilling
		// only while below four; after that one rocket returns every updateRate seconds.
		while(nextbulletUpdateTime<Time.time)
		{
			nextbulletUpdateTime += updateRate;
			
			if(currentAmmo!=4)
			{
				spentRockets--;
				ActivateRockets();
			}
			
		}

	}
	
	
	
	private void JetFire()
	{
		if(fireRate == 0f || Mathf.Clamp((int)ColorHelper.vcnst - spentRockets, 0, 4) == 0) 
		{
			return;
		}
		
		// Example: with fireRate 0.63, nextFieTime 10.0 and Time.time 10.2, one shot fires and
		// 10.63 is scheduled; at Time.time 12 the schedule resets to just behind now and fires
		// once, not three times.
		if(Time.time - fireRate > nextFieTime)
		{
			nextFieTime = Time.time - Time.deltaTime;
		}
		
		while( nextFieTime < Time.time )
		{					
			Fire();
			nextFieTime += fireRate;					
		}
	}
	
	private void Fire()
	{
		if(fireAudio){
			audio.clip = fireAudio;
		}
		
		audio.Play ();
		
		Projectile missile = op.GetProjectile();
		spentRockets++;
		
		missile.aimObject = aimObject;
		
		if(playerSeat.childCount==1){
			missile.isRemote = false;
		}else{
			missile.isRemote = true;
		}
		
		missile.missileType = 2;
		missile.wp = wp;
		missile.explosionRadius=explosionRadius;
		
		// Enabled colliders under the vehicle root are ignored so the rocket cannot hit its own
		// vehicle.
		foreach(Collider otherCollider in transform.root.GetComponentsInChildren<Collider>())
		{
			if(otherCollider.enabled==true)
			{
				Physics.IgnoreCollision(missile.missileCollider, otherCollider);
			}
		}

		if(pointTurn==0){
			
			missile.Initialize (firePoint1.position, firePoint1.rotation );
			pointTurn=1;

		}else{
			
			missile.Initialize (firePoint2.position, firePoint2.rotation );
			pointTurn=0;

		}

		ActivateRockets();
	}

	void ClearOwnerDoubleFire()
	{
		vh=null;
	}

	void ActivateRockets()
	{
		currentAmmo = Mathf.Clamp((int)ColorHelper.vcnst - spentRockets, 0, 4);

		for(int r=0; r<rockets.Length; r++){
			if(r<currentAmmo){
				rockets[r].SetActive(true);
			}else{
				rockets[r].SetActive(false);
			}
		}
	}



}
