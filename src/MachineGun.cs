/*
 * Configures and fires one weapon. Setup runs on every selection: the first time (setupDone false)
 * it copies stats from the armory menu entry with the same name into the trace, case and
 * muzzle-flash generators. On every run it re-arms those generators, plays the take-in animation
 * and sound, and publishes weapon state to variableHolder. The TakeIn coroutine blocks Fire for
 * timeToTake seconds, Fire hands shots to the trace generator and manages the held-fire flag, and
 * CrosshairSetup sets the crosshair gap from spread and movement.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class MachineGun : MonoBehaviour
{
	public GunType gunType;

	public bool singleFire;

	public BulletType bulletType;

	public float timeToTake = 0.5f;

	public float reloadTime = 1f;

	[HideInInspector]
	public int ammoPerClip = 30;

	[HideInInspector]
	public float totalAmmo = 120f;

	[HideInInspector]
	public float fireRate = 0.3f;

	[HideInInspector]
	public float bulletSpread = 1f;

	[HideInInspector]
	public float recoil = 1f;

	public AudioClip fireAudio;

	public AudioClip reloadAudio;

	public AudioClip takeInSound;

	public VariableHolder variableHolder;

	public AudioSource audioSource;

	public AudioSource takeInAudioSource;

	public Texture scopeTexture;

	public Animations animations;

	/// <summary>
	/// This is false while TakeIn runs, and Fire returns early until it is true again.
	/// </summary>
	private bool selectionDone = true;

	private float playerSpeedMultiplier = 1f;

	private float amount;

	[HideInInspector]
	public bool setupDone;

	/// <summary>
	/// Index of this weapon in amm.miniWeaponList, set by AssignValues.
	/// </summary>
	private int wp;

	[HideInInspector]
	public bool invisibleToRadar;

	[HideInInspector]
	public bool canFire = true;

	[HideInInspector]
	public ArmoryMainMenu amm;

	[HideInInspector]
	public ObjectPooling op;

	[HideInInspector]
	public bool thirdPerson = true;

	[HideInInspector]
	public float aimFOV = 45f;

	public BulletTraceGenerator bulletTraceGeneratorScript;

	public BulletCaseGenerator bulletCaseGeneratorScript;

	public muzzleFlashGenerator muzzleFlashGeneratorScript;

	private Texture preview;

	[HideInInspector]
	public float explosionRadius;

	public virtual void Setup()
	{
		if (!setupDone)
		{
			// If several entries share the name the last one wins, and with none the inspector
			// defaults stay.
			for (int i = 0; i < amm.miniWeaponList.Count; i++)
			{
				if (amm.miniWeaponList[i].name == gameObject.name)
				{
					AssignValues(amm.miniWeaponList[i], i);
				}
			}
			if (bulletTraceGeneratorScript)
			{
				bulletTraceGeneratorScript.mg = this;
				bulletTraceGeneratorScript.thirdPerson = thirdPerson;
				bulletTraceGeneratorScript.rate = fireRate;
				bulletTraceGeneratorScript.reloadTime = reloadTime;
				// TASER weapons use the shared taser clip instead of fireAudio.
				if (bulletType == BulletType.TASER)
				{
					bulletTraceGeneratorScript.fireAudio = touchControl.instance.taser.clip;
				}
				else
				{
					bulletTraceGeneratorScript.fireAudio = fireAudio;
				}
				bulletTraceGeneratorScript.reloadAudio = reloadAudio;
				bulletTraceGeneratorScript.bulletSpread = bulletSpread;
				bulletTraceGeneratorScript.audioSource = audioSource;
				bulletTraceGeneratorScript.setupDone = false;
				bulletTraceGeneratorScript.wp = wp;
			}
			if (muzzleFlashGeneratorScript)
			{
				muzzleFlashGeneratorScript.Setup();
			}
			if (bulletCaseGeneratorScript)
			{
				bulletCaseGeneratorScript.rate = fireRate;
				bulletCaseGeneratorScript.mg = this;
			}
			// First-person clips play once and are started manually by PlayTakeInAnimation.
			if (!thirdPerson)
			{
				GetComponent<Animation>().playAutomatically = false;
				if (animations.idle)
				{
					animations.idle.wrapMode = WrapMode.Once;
				}
				if (animations.takeIn)
				{
					animations.takeIn.wrapMode = WrapMode.Once;
				}
				if (animations.fire)
				{
					animations.fire.wrapMode = WrapMode.Once;
				}
				if (animations.reload)
				{
					animations.reload.wrapMode = WrapMode.Once;
				}
				if (animations.noAmmoTakeIn)
				{
					animations.noAmmoTakeIn.wrapMode = WrapMode.Once;
				}
			}
			canFire = true;
			setupDone = true;
		}
		if (muzzleFlashGeneratorScript)
		{
			muzzleFlashGeneratorScript.Setup();
		}
		if (bulletTraceGeneratorScript)
		{
			bulletTraceGeneratorScript.Setup();
		}
		if (!thirdPerson)
		{
			variableHolder.showCrosshair = true;
			// An RPG with no ammo plays noAmmoTakeIn. Other weapons, and an RPG without a trace
			// generator, play takeIn.
			if (gunType != GunType.RPG)
			{
				PlayTakeInAnimation(animations.takeIn.name);
			}
			else if (bulletTraceGeneratorScript)
			{
				if (bulletTraceGeneratorScript.ammo < 1)
				{
					PlayTakeInAnimation(animations.noAmmoTakeIn.name);
				}
				else
				{
					PlayTakeInAnimation(animations.takeIn.name);
				}
			}
			else
			{
				PlayTakeInAnimation(animations.takeIn.name);
			}
			variableHolder.wp = wp;
			variableHolder.weaponSpeed = playerSpeedMultiplier;
			// Sniper and Paintball weapons use the scope overlay, and currentSniperScope is
			// cleared when no texture is set.
			variableHolder.sniperScope = gunType == GunType.Sniper || gunType == GunType.Paintball;
			if (scopeTexture)
			{
				variableHolder.currentSniperScope = scopeTexture;
			}
			else
			{
				variableHolder.currentSniperScope = null;
			}
		}
		else
		{
			// Third-person weaponType codes are Pistol 1, Knife 2, Paintball 3 and 0 for every
			// other type.
			variableHolder.weaponType = 0;
			if (gunType == GunType.Pistol)
			{
				variableHolder.weaponType = 1;
			}
			if (gunType == GunType.Paintball)
			{
				variableHolder.weaponType = 3;
			}
			if (gunType == GunType.Knife)
			{
				variableHolder.weaponType = 2;
			}
			variableHolder.charging = -1;
		}
		// The take-in sound plays only on weapons with a trace generator.
		if (bulletTraceGeneratorScript)
		{
			takeInAudioSource.clip = takeInSound;
			bulletTraceGeneratorScript.pointAudioSource.clip = takeInSound;
			takeInAudioSource.Play();
		}
		if (!thirdPerson)
		{
			amm.IsPaintballWeapon(gunType == GunType.Paintball);
			// First-person weapons wait timeToTake before they can fire, while remote copies can
			// fire at once.
			StartCoroutine(TakeIn());
		}
		else
		{
			selectionDone = true;
		}
		audioSource.pitch = 1f;
	}

	/// <summary>
	/// Speed is clip length / timeToTake, so the clip ends when TakeIn re-enables firing. A 1 s
	/// clip with timeToTake 0.5 plays at speed 2.
	/// </summary>
	public virtual void PlayTakeInAnimation(string animaName)
	{
		GetComponent<Animation>().Rewind(animaName);
		GetComponent<Animation>()[animaName].speed = GetComponent<Animation>()[animaName].length / timeToTake;
		GetComponent<Animation>()[animaName].time = 0f;
		GetComponent<Animation>().Play(animaName);
	}

	/// <summary>
	/// Called from Setup with the menu entry whose name matches this object, along with its index
	/// in miniWeaponList.
	/// </summary>
	public virtual void AssignValues(ArmoryMainMenu.Weapon weapon, int weaponIndex)
	{
		fireRate = weapon.characteristics.fireRate;
		recoil = weapon.characteristics.recoil;
		bulletSpread = weapon.characteristics.bulletSpread;
		playerSpeedMultiplier = weapon.characteristics.playerSpeedMultiplier;
		invisibleToRadar = weapon.characteristics.invisibleToRadar;
		ammoPerClip = weapon.characteristics.ammo;
		totalAmmo = weapon.characteristics.reserveAmmo;
		wp = weaponIndex;
		explosionRadius = weapon.damage.torso;
		aimFOV = weapon.characteristics.aimFOV;
		preview = weapon.icon;
	}

	public virtual IEnumerator TakeIn()
	{
		selectionDone = false;
		yield return new WaitForSeconds(timeToTake);
		audioSource.Stop();
		selectionDone = true;
	}

	/// <summary>
	/// single is true for single-fire presses. Remote copies fire without an ammo check.
	/// </summary>
	public virtual void Fire(bool single)
	{
		if (!selectionDone || !bulletTraceGeneratorScript || bulletTraceGeneratorScript.isReloading)
		{
			return;
		}
		// The held-fire flag stays true while the trigger is held, even when canFire blocks the
		// shot, and it drops to false once the clip is empty.
		if (bulletTraceGeneratorScript.ammo > 0 || thirdPerson)
		{
			if (canFire)
			{
				bulletTraceGeneratorScript.Fire();
				if (!thirdPerson && !single)
				{
					variableHolder.controlObjects.fireReference = true;
				}
				// Single shots send SingleFire to variableHolder instead of raising the held flag.
				if (!thirdPerson && single && variableHolder)
				{
					variableHolder.SendMessage("SingleFire", SendMessageOptions.DontRequireReceiver);
				}
			}
			else if (!thirdPerson && !single)
			{
				variableHolder.controlObjects.fireReference = true;
			}
		}
		else if (!thirdPerson && !single)
		{
			variableHolder.controlObjects.fireReference = false;
		}
	}

	/// <summary>
	/// The gap is 4 when scoped (a shotgun adds spread × 15), spread × 75 running, × 40 moving, ×
	/// 25 crouched and moving, × 20 standing and × 15 crouched. With spread 0.2, running gives 15.
	/// </summary>
	public virtual void CrosshairSetup()
	{
		if (bulletTraceGeneratorScript)
		{
			if (variableHolder.controlObjects.Scope)
			{
				if (gunType == GunType.Shotgun)
				{
					variableHolder.crosshairDistance = 4f + bulletTraceGeneratorScript.bulletSpread * 15f;
				}
				else
				{
					variableHolder.crosshairDistance = 4f;
				}
			}
			else if (variableHolder.controlObjects.Run)
			{
				variableHolder.crosshairDistance = bulletTraceGeneratorScript.bulletSpread * 75f;
			}
			else if (variableHolder.controlObjects.isMoving)
			{
				if (variableHolder.controlObjects.Crouch)
				{
					variableHolder.crosshairDistance = bulletTraceGeneratorScript.bulletSpread * 25f;
				}
				else
				{
					variableHolder.crosshairDistance = bulletTraceGeneratorScript.bulletSpread * 40f;
				}
			}
			else if (variableHolder.controlObjects.Crouch)
			{
				variableHolder.crosshairDistance = bulletTraceGeneratorScript.bulletSpread * 15f;
			}
			else
			{
				variableHolder.crosshairDistance = bulletTraceGeneratorScript.bulletSpread * 20f;
			}
		}
		else
		{
			// Weapons without a trace generator get a fixed gap of 37.
			variableHolder.crosshairDistance = 37f;
		}
		// A zero result, as from spread 0, falls back to 40 while running or 7 otherwise.
		if (!(variableHolder.crosshairDistance == 0f))
		{
			return;
		}
		if (variableHolder.controlObjects.Run)
		{
			variableHolder.crosshairDistance = 40f;
		}
		else
		{
			variableHolder.crosshairDistance = 7f;
		}
	}

	public virtual void Main()
	{
	}
}
