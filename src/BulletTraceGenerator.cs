/*
 * Drives a weapon's shooting. Setup copies clip and reserve counts from the MachineGun `mg` and
 * publishes them to the shared VariableHolder. Fire emits shots on a fixed-rate schedule, and each
 * shot runs AssignBulletProperties as a coroutine that plays audio and takes a bullet trace or
 * projectile from `mg.op`. When a first-person clip empties with reserve left, Fire starts the
 * Reload coroutine, which waits, plays sound and animation, then moves rounds from reserve into
 * the clip. CFR runs before each emitted shot and updates the `outOfSync`, `ttlBullts` and
 * `wrnings` counters from VariableHolder timing fields, and Setup must run before Fire because it
 * assigns `thisT`, `aimObject`, `variableHolder` and, in first person, `ml`.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class BulletTraceGenerator : MonoBehaviour
{

	[HideInInspector]
    public AudioClip fireAudio;

	[HideInInspector]
    public AudioClip reloadAudio;
    
	[HideInInspector]
    public AudioSource audioSource;

    public AudioSource pointAudioSource;

	[HideInInspector]
    public int ammo = 30;

	[HideInInspector]
    public int reserveAmmo = 120;

	[HideInInspector]
    public float rate;
	
	[HideInInspector]
    public float reloadTime;
    
	[HideInInspector]
    public float bulletSpread = 1;
    
	[HideInInspector]
    public Vector3 velocity;
    
	[HideInInspector]
    public float amount;
    
	[HideInInspector]
    public bool thirdPerson;
    
	[HideInInspector]
    public bool isReloading;
    
	[HideInInspector]
    public Transform aimObject;
    
	[HideInInspector]
    public MachineGun mg;
    
    /// <summary>
    /// Scheduled time of the next shot; Fire advances it by `rate` per shot, and Reload zeroes it
    /// so the next Fire call can shoot at once.
    /// </summary>
    float nextbulletTraceTime;

	[HideInInspector]
    public int maxAmmoPerClip;
    
	[HideInInspector]
    public int ammoLimit;

    TPSMouseLook ml;
    GameObject player;
    VariableHolder variableHolder;

	[HideInInspector]
    public float itj4r;

	[HideInInspector]
    public bool setupDone;
    
    Vector3 defaultGrabPos;
    
	/// <summary>
	/// Seconds AssignBulletProperties waits before a knife shot, after which it re-aims from the
	/// current transform instead of using the pose passed in.
	/// </summary>
	float knifeBulletAndSoundDelay = 0.39f;

	[HideInInspector]
    public int wp;
    
    /// <summary>
    /// Last seen `mg.variableHolder.resetAmmo`; when that value changes, Setup refills the clip and
    /// reserve even after setupDone is true.
    /// </summary>
    int previousResetAmmo = -1;

    float freRtCheck;
    
	int outOfSync;
    
	int wrnings;
    
	int ttlBullts;

	Transform thisT;

    public virtual void Setup()
    {		
		
		// Full initialisation runs on the first call or when resetAmmo changes; the rest of Setup
		// runs on every call, clearing isReloading and republishing the counts.
		if (!setupDone || (previousResetAmmo != mg.variableHolder.resetAmmo))
		{	
			variableHolder = mg.variableHolder;
			player = variableHolder.gameObject;
			aimObject = variableHolder.controlObjects.AimObject.transform;
			thisT = transform;
			
			if (!thirdPerson)
				ml = variableHolder.controlObjects.playerCamera.GetComponent<TPSMouseLook>();
								
			// The sizes read here become the caps: maxAmmoPerClip bounds reloads and the firing
			// gates, and ammoLimit is what AddAmmo restores the reserve to.
			ammo = mg.ammoPerClip;
			reserveAmmo = (int)mg.totalAmmo;
		
			maxAmmoPerClip = ammo;
			ammoLimit = reserveAmmo;
			
			itj4r = 0f;
			
			freRtCheck = 0f;
			
			outOfSync = 0;
			wrnings = 0;
			ttlBullts = 0;
			previousResetAmmo = mg.variableHolder.resetAmmo;
			setupDone = true;
		}
		
		isReloading = false;
		
		// Stops any fire or reload clip still playing on the shared source.
		audioSource.Stop();
		
		variableHolder.controlObjects.isReload = isReloading;
		
		if (!thirdPerson)
		{ // Send ammo count to UI only if firstperson

            // Knife counts are fixed values, and Fire never overwrites ammoCounter for knives.
            if (mg.gunType == GunType.Knife)
            {
                variableHolder.controlObjects.ammoCounter = 999999;
                variableHolder.controlObjects.reserveAmmo = -375;
            }
            else
            {
                variableHolder.controlObjects.ammoCounter = ammo;
                variableHolder.controlObjects.reserveAmmo = reserveAmmo;
            }

		}
		
		variableHolder.wrnings = wrnings;
		variableHolder.previousWrnings = wrnings;
		
		variableHolder.localRate = freRtCheck;
			
    }

    public virtual void Fire()
    {
        // With a zero rate the scheduling loop below would never advance, so nothing fires until
        // AssignRate sets a rate.
        if (rate == 0) return;
        // If the schedule has fallen more than one interval behind, it restarts one frame back so
        // no long burst fires. Example: rate 0.1, Time.time 5.0, deltaTime 0.02, next 3.0 gives
        // next 4.98, so one shot fires and next becomes 5.08.
        if (Time.time - rate > nextbulletTraceTime) nextbulletTraceTime = Time.time - Time.deltaTime;
        // One shot per elapsed interval, so a slow frame can fire several shots in one call.
        while (nextbulletTraceTime < Time.time)
        {
            nextbulletTraceTime += rate;
            if (!isReloading)
                if (ammo > 0 || thirdPerson)
                {
                    thisT.LookAt(aimObject.position);
                    // Gates: itj4r, the shot count since the last reload or setup, must stay below
                    // clip size plus one, ammo must stay below clip size plus one, and
                    // `mg.amm.blk` must be false.
                    if (!(itj4r >= maxAmmoPerClip + 1))
                        if (ammo < (maxAmmoPerClip + 1))
                            if (!mg.amm.blk)
                            {
                                CFR();
								if(mg.gunType == GunType.Shotgun)
                                {
                                    // Seven pellets, each jittered by up to bulletSpread degrees
                                    // per axis; re-aiming after each pellet keeps the jitter from
                                    // accumulating.
                                    for (int i = 0; i < 7; i++)
                                    {
                                        thisT.rotation = Quaternion.Euler(Random.insideUnitSphere * bulletSpread) * thisT.rotation;
                                        StartCoroutine(AssignBulletProperties(thisT.position, thisT.rotation));
                                        thisT.LookAt(aimObject.position);
                                    }
                                        
                                }
                                else
                                {
                                    float tempBulletSpreadReduction = (variableHolder.controlObjects.Scope) ? 0f : bulletSpread; // Remove bullet spread if in scope
                                    thisT.rotation = Quaternion.Euler(Random.insideUnitSphere * tempBulletSpreadReduction) * thisT.rotation;
                                    StartCoroutine(AssignBulletProperties(thisT.position, thisT.rotation));
                                }


                                if (mg.muzzleFlashGeneratorScript)
                                    StartCoroutine(mg.muzzleFlashGeneratorScript.Fire());

                                //Eject bullet case;
                                if (mg.bulletCaseGeneratorScript)
                                    mg.bulletCaseGeneratorScript.Fire();

                            }

                    // Only the first-person copy counts ammo; a third-person copy fires whenever
                    // the rate allows and just sets fireState.
                    if (!thirdPerson)
                    {
                        ammo--;
                        itj4r += 1;
						
						
                        if (mg.gunType != GunType.Knife)
							variableHolder.controlObjects.ammoCounter = ammo;
							
						
						
                        // Recoil is halved while crouching.
                        ml.Recoil(!variableHolder.controlObjects.Crouch ? mg.recoil : mg.recoil / 2);
                        FireLocal();

                        if (ammo == 0)
                            if (reserveAmmo > 0)
                            {
                                // Starting by name lets StopCoroutine("Reload") cancel a pending
                                // reload, so only one runs; 0.79 s is the wait before the reload
                                // proper.
                                StopCoroutine("Reload");
								StartCoroutine("Reload", 0.79f);
							}
                    }
                    else variableHolder.fireState = 1;

                    if (ammo < 0)
                        ammo = 0;
                }
        }

    }

    /// <summary>
    /// When the reserve is empty, the clip is full or the weapon is a knife, this only clears
    /// isReloading.
    /// </summary>
    public virtual IEnumerator Reload(float wait)
    {
        if(reserveAmmo > 0 && ammo != maxAmmoPerClip && mg.gunType != GunType.Knife)
		{
			isReloading = true;
		    // Wait for anim intro to play
		    yield return new WaitForSeconds(wait);
            PlayReloadSound();
            variableHolder.controlObjects.isReload = isReloading;

            // Any component on the parent may react to the reload duration; no receiver is
            // required.
            thisT.parent.SendMessage("Reload", reloadTime, SendMessageOptions.DontRequireReceiver);

            ReloadLocal(reloadTime);
            // Wait for reload to finish
            yield return new WaitForSeconds(reloadTime);
			
		    // Reload code/stuff;
		    int addAmm;
		    
			
			
			
		    // addAmm is the clip's shortfall: clip 30 with 12 left gives 18. With reserve 40 the
		    // clip fills and reserve drops to 22; with reserve 10 the else branch adds all 10,
		    // leaving 22 in the clip and 0 in reserve.
		    if (ammo < maxAmmoPerClip) addAmm = (maxAmmoPerClip - ammo);
		    else addAmm = maxAmmoPerClip;
		    
		    
		    
		    if (reserveAmmo > addAmm)
		    {
			    
			    ammo += addAmm;
			    reserveAmmo -= addAmm;
			    
		    }
		    else
		    {
			    
			    ammo += reserveAmmo;
			    
			    reserveAmmo = 0;
			    

			    
			    
			}
		
		
		// Zeroing the schedule lets the catch-up clamp in Fire shoot immediately; itj4r restarts
		// the per-clip shot count.
		nextbulletTraceTime = 0f;
		
		itj4r = 0f;
		isReloading = false;
			
		variableHolder.controlObjects.isReload = isReloading;
	
		variableHolder.controlObjects.ammoCounter = ammo;
		variableHolder.controlObjects.reserveAmmo = reserveAmmo;
		
		audioSource.Stop();
		}

		else
		{
			isReloading = false; // To prevent guns that don't have reload reloading when there is no clip available to reload
		}
    }

    /// <summary>
    /// Runs as a coroutine so a knife can delay its hit and sound; other weapons finish within the
    /// same frame.
    /// </summary>
    public virtual IEnumerator AssignBulletProperties(Vector3 pos, Quaternion rot)
    {
		if (mg.gunType == GunType.Knife)
		{
		    yield return new WaitForSeconds(knifeBulletAndSoundDelay);

		    thisT.LookAt(aimObject.position);
		    rot = thisT.rotation;
		    pos = thisT.position;
		}
		
		// Play fire audio clip;
        if (fireAudio)
        {
            if (audioSource.clip != fireAudio)
                audioSource.clip = fireAudio;

            audioSource.Play();
        }


        if (mg.bulletType != BulletType.Rocket)
        {
            // setupIndex is the BulletType value plus one.
            BulletTrace tempTrace = mg.op.GetBullet();
			tempTrace.isRemote = thirdPerson;
			tempTrace.playerPos = new Vector3(thisT.position.x, thisT.position.y, thisT.position.z);
            tempTrace.wp = wp;
			tempTrace.setupIndex = (int)(mg.bulletType+1);
            tempTrace.Initialize(pos, rot);
        }
        else
        {
            Projectile tempProjectile = mg.op.GetProjectile();
            tempProjectile.isRemote = thirdPerson;
            tempProjectile.aimObject = aimObject;
            tempProjectile.missileType = 1;
            tempProjectile.wp = wp;
            tempProjectile.explosionRadius = mg.explosionRadius;
            // The projectile ignores every enabled collider under the shooter's root, so it does
            // not collide with the shooter at launch.
            Collider[] colliders = thisT.root.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; i++)
                if (colliders[i].enabled)
                    Physics.IgnoreCollision(tempProjectile.missileCollider, colliders[i]);
            tempProjectile.Initialize(pos, rot);
        }
    }

    /// <summary>
    /// Refills only the reserve, to ammoLimit; if ammoLimit is below 1 it first adopts the current
    /// reserve as the limit. The clip is left unchanged.
    /// </summary>
    public virtual void AddAmmo(bool updateAmmo)
    {

		if (ammoLimit < 1)
			ammoLimit = reserveAmmo;
			
		reserveAmmo = ammoLimit;
		
		// variableHolder is assigned only in Setup, so before Setup the UI update is skipped.
		if (variableHolder)
		{
			if(updateAmmo)
			{
			    variableHolder.controlObjects.ammoCounter = ammo;
			    variableHolder.controlObjects.reserveAmmo = reserveAmmo;
			}
		}
    }
    
    public virtual void UpdateAmmo()
    {
	    variableHolder.controlObjects.reserveAmmo = reserveAmmo;
    }
    
    public virtual void FireLocal()
    {
		mg.animation.Rewind(mg.animations.fire.name);
		
		mg.animation[mg.animations.fire.name].speed = mg.animations.fireSpeed;

		mg.animation.Play(mg.animations.fire.name);

    }
    
    public virtual void ReloadLocal(float timeToTake)
    {
		
		variableHolder.SendMessage("PlayReloadAnimationCall", timeToTake, SendMessageOptions.DontRequireReceiver);
		
		mg.animation.Rewind(mg.animations.reload.name);
		
		// Speed stretches the clip to last timeToTake: a 2 s clip with reloadTime 1.5 plays at
		// about 1.33.
		mg.animation[mg.animations.reload.name].speed = mg.animation[mg.animations.reload.name].length / timeToTake;
		
		mg.animation.Play(mg.animations.reload.name);
    }
    
    public virtual void AssignRate(float fireRate)
    {
	    rate = fireRate;
    }
    
    public virtual void PlayReloadSound()
    {
        if (reloadAudio)
        {
            if (audioSource.clip != reloadAudio)
            {
                audioSource.volume = 1;
                audioSource.clip = reloadAudio;
            }

            audioSource.Play();
        }
		// Clearing ttlBullts here makes CFR count shots since the last reload sound.
		ttlBullts = 0;
    }
    
    /// <summary>
    /// freRtCheck is the gap between successive totalFeTime readings. outOfSync rises when
    /// remoteRate is under 89% of rate and otherwise decays by one. wrnings rises while outOfSync
    /// exceeds 17 or more than 2.5 clips fire without a reload sound (over 75 shots for a 30-round
    /// clip), and decays otherwise.
    /// </summary>
    public virtual void CFR()
    {
    	
        if (variableHolder.canCheckFR)
        {
		    if (!thirdPerson)
		    {
		    	freRtCheck = variableHolder.totalFeTime - variableHolder.previousFireRate;
			    variableHolder.previousFireRate = variableHolder.totalFeTime;

			    variableHolder.localRate = freRtCheck;
			    
			    // When mcour is set, the local measurement is also stored as remoteRate.
			    if(variableHolder.mcour)
				    variableHolder.remoteRate = freRtCheck;
		    }

			if (variableHolder.remoteRate - rate < -rate * 0.11f)
				outOfSync++;
			else
			{
				if (outOfSync > 0)
					outOfSync--;
			}
	
			if (maxAmmoPerClip > 0)
				ttlBullts++;

			if (outOfSync > 17 || maxAmmoPerClip  > 0 && ttlBullts > (maxAmmoPerClip) * 2.5f)
				wrnings++;
			else
			{
				if (wrnings > 0)
					wrnings--;
			}
		
		    variableHolder.wrnings = wrnings;
		}

    }
}
