/*
 * Chooses which weapon object under the player is active and drives it from input. In first-person
 * mode Setup fills three slots from the armory menu's primary and secondary picks plus a shield or
 * knife. Update then turns input into fire, reload, scope and slot changes on the active
 * MachineGun while easing the camera field of view. In third-person mode Update instead follows
 * the weapon name and fire flag in variableHolder.controlObjects, so a remote copy mirrors the
 * first-person one. SelectOurWeapon is the one path that activates a weapon, deactivates the rest
 * and configures its MachineGun.
 */
using System;
using UnityEngine;

[Serializable]
public class GunSelector : MonoBehaviour
{
	public bool thirdPerson;

	public VariableHolder variableHolder;

	public GameObject[] weaponList;

	[HideInInspector]
	public GameObject[] chosenWeapons;

	private string previousWeapon = string.Empty;

	private ArmoryMainMenu amm;

	private ObjectPooling op;

	[HideInInspector]
	public InputManager im;

	[HideInInspector]
	public MachineGun weaponScript;

	[HideInInspector]
	public bool canFire = true;

	/// <summary>
	/// Gates the slot-change inputs 16 and 17 in Update.
	/// </summary>
	[HideInInspector]
	public bool canChange = true;

	[HideInInspector]
	public GameObject selectedWeapon;

	private string previousWeaponName = string.Empty;

	/// <summary>
	/// -1 marks the default FOV as not yet read, so Setup copies ColorHelper.defaultFOV only on its
	/// first first-person call.
	/// </summary>
	private float defaultFOV = -1f;

	private bool enableShield;

	/// <summary>
	/// Pass false on the first call, because only that branch looks up im, amm and op. The slot
	/// filling and SelectOurWeapon read amm, so Setup(true) depends on an earlier Setup(false).
	/// </summary>
	public virtual void Setup(bool setup)
	{
		if (!setup)
		{
			im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
			GameObject menuObject = GameObject.FindWithTag("xxx8");
			amm = menuObject.GetComponent<ArmoryMainMenu>();
			op = menuObject.GetComponent<ObjectPooling>();
			if (!thirdPerson && defaultFOV == -1f)
			{
				defaultFOV = ColorHelper.defaultFOV;
			}
			for (int i = 0; i < weaponList.Length; i++)
			{
				// A weapon without a MachineGun throws here on the null result and is passed over.
				// Setting setupDone to false makes MachineGun.Setup copy its stats again when it
				// is next selected.
				try
				{
					weaponList[i].GetComponent<MachineGun>().setupDone = false;
				}
				catch (Exception)
				{
				}
				if (weaponList[i].activeSelf)
				{
					weaponList[i].SetActive(false);
				}
			}
		}
		if (selectedWeapon)
		{
			selectedWeapon.SetActive(false);
		}
		// Clearing the name makes the third-person Update reselect the weapon on its next frame.
		previousWeaponName = string.Empty;
		if (!thirdPerson)
		{
			// Slot 0 is the primary, slot 1 the secondary, and slot 2 the shield when
			// amm.CanShield() is true, otherwise the knife. Matching is by GameObject name, so a
			// slot stays null if no weapon carries that name.
			chosenWeapons = new GameObject[3];
			enableShield = amm.CanShield();
			variableHolder.aup = amm.AdvancedU();
			for (int j = 0; j < weaponList.Length; j++)
			{
				if (weaponList[j].name == amm.selectedPrimary.name)
				{
					chosenWeapons[0] = weaponList[j];
				}
				if (weaponList[j].name == amm.selectedSecondary.name)
				{
					chosenWeapons[1] = weaponList[j];
				}
				if (enableShield)
				{
					if (weaponList[j].name == "Shield")
					{
						chosenWeapons[2] = weaponList[j];
					}
				}
				else if (weaponList[j].name == "Knife")
				{
					chosenWeapons[2] = weaponList[j];
				}
			}
			// Starts on the primary, which must have been found or this line throws.
			SelectOurWeapon(chosenWeapons[0].name);
		}
		variableHolder.controlObjects.Scope = false;
	}

	public virtual void Update()
	{
		if (!thirdPerson)
		{
			if (weaponScript)
			{
				// Automatic weapons fire on every frame the input is held. With user setting 14
				// on, input 55 also fires, but not inside a car or while running.
				if (!weaponScript.singleFire)
				{
					if ((im.isInput[0] && canFire && !variableHolder.controlObjects.Run) || (touchControl.userSettingBool[14] && im.isInput[55] && canFire && amm && !variableHolder.controlObjects.InsideCar && !variableHolder.controlObjects.Run))
					{
						weaponScript.Fire(false);
					}
					else
					{
						// fireReference is the held-fire flag that Fire(false) raises, and it is
						// cleared on any frame without fire input.
						variableHolder.controlObjects.fireReference = false;
					}
				}
				else
				{
					// Single-fire weapons take input 0 only on the frame it goes down.
					if ((im.isInputDown[0] || (touchControl.userSettingBool[14] && im.isInput[55])) && canFire && !variableHolder.controlObjects.Run)
					{
						weaponScript.Fire(true);
					}
					variableHolder.controlObjects.fireReference = false;
				}
				weaponScript.CrosshairSetup();
				if (im.isInputDown[15])
				{
					Reload();
				}
				if (im.isInputDown[1])
				{
					variableHolder.controlObjects.Scope = !variableHolder.controlObjects.Scope;
				}
				// Scope cannot stay on while running or reloading.
				if (variableHolder.controlObjects.Run || weaponScript.bulletTraceGeneratorScript.isReloading)
				{
					variableHolder.controlObjects.Scope = false;
				}
			}
			else
			{
				variableHolder.controlObjects.fireReference = false;
				variableHolder.controlObjects.isReload = false;
			}
			// The FOV moves 25 × deltaTime of the remaining way each frame. With setting 17 the
			// zoom goes only a third of the way, so aimFOV 45 and a default of 60 give (45 − 60) /
			// 3 + 60 = 55.
			if (variableHolder.controlObjects.Scope)
			{
				if (touchControl.userSettingBool[17] && amm)
				{
					variableHolder.playerCamera.fieldOfView = Mathf.Lerp(variableHolder.playerCamera.fieldOfView, (weaponScript.aimFOV - ColorHelper.defaultFOV) / 3f + ColorHelper.defaultFOV, Time.deltaTime * 25f);
				}
				else
				{
					variableHolder.playerCamera.fieldOfView = Mathf.Lerp(variableHolder.playerCamera.fieldOfView, weaponScript.aimFOV, Time.deltaTime * 25f);
				}
			}
			else
			{
				variableHolder.playerCamera.fieldOfView = Mathf.Lerp(variableHolder.playerCamera.fieldOfView, defaultFOV, Time.deltaTime * 25f);
			}
			// Input 16 swaps from the primary to the secondary, and from the secondary or slot 2
			// back to the primary.
			if (im.isInputDown[16] && canChange)
			{
				variableHolder.controlObjects.Scope = false;
				if (selectedWeapon == chosenWeapons[0])
				{
					SelectOurWeapon(chosenWeapons[1].name);
				}
				else
				{
					SelectOurWeapon(chosenWeapons[0].name);
				}
			}
			// Input 17 selects slot 2 only when it is not already held, so MachineGun.Setup and
			// its take-in are not replayed.
			if (im.isInputDown[17] && canChange)
			{
				variableHolder.controlObjects.Scope = false;
				if (selectedWeapon != chosenWeapons[2])
				{
					SelectOurWeapon(chosenWeapons[2].name);
				}
			}
		}
		else if (!variableHolder.disableRemoteWeapons)
		{
			// On the remote copy, the weapon is reselected whenever the replicated name changes,
			// and it fires while the replicated fireReference is set.
			if (previousWeaponName != variableHolder.controlObjects.selectedWeapon)
			{
				previousWeaponName = variableHolder.controlObjects.selectedWeapon;
				SelectOurWeapon(previousWeaponName);
			}
			if (weaponScript)
			{
				if (variableHolder.controlObjects.fireReference && weaponScript)
				{
					weaponScript.Fire(false);
				}
				if (variableHolder)
				{
					variableHolder.controlObjects.InvisibleRadar = weaponScript.invisibleToRadar;
				}
			}
		}
		else if (previousWeaponName != "NULL")
		{
			previousWeaponName = "NULL";
			if (selectedWeapon)
			{
				selectedWeapon.SetActive(false);
			}
		}
	}

	public virtual void SelectOurWeapon(string weaponName)
	{
		// Stops any reload on the outgoing weapon before weaponScript is replaced.
		if (weaponScript && !thirdPerson)
		{
			StopReload();
		}
		for (int i = 0; i < weaponList.Length; i++)
		{
			// Every non-matching weapon is deactivated. If no name matches, selectedWeapon and
			// weaponScript keep their previous values.
			if (weaponList[i].name == weaponName)
			{
				selectedWeapon = weaponList[i];
				selectedWeapon.SetActive(true);
				if (selectedWeapon.GetComponent<MachineGun>() != null)
				{
					weaponScript = selectedWeapon.GetComponent<MachineGun>();
					weaponScript.amm = amm;
					weaponScript.op = op;
					weaponScript.thirdPerson = thirdPerson;
					weaponScript.Setup();
				}
				else
				{
					weaponScript = null;
					// Weapons without a MachineGun leave weaponScript null, so Update has nothing
					// to fire. They receive an Initialize message with the mode instead.
					selectedWeapon.SendMessage("Initialize", thirdPerson, SendMessageOptions.DontRequireReceiver);
				}
			}
			else if (weaponList[i].activeSelf)
			{
				weaponList[i].SetActive(false);
			}
		}
		if (!thirdPerson && selectedWeapon)
		{
			variableHolder.controlObjects.selectedWeapon = selectedWeapon.name;
			// secondaryWeapon is whichever of slots 0 and 1 is not held, and it is the primary
			// while slot 2 is held.
			if (selectedWeapon == chosenWeapons[0])
			{
				variableHolder.controlObjects.secondaryWeapon = chosenWeapons[1].name;
			}
			else
			{
				variableHolder.controlObjects.secondaryWeapon = chosenWeapons[0].name;
			}
		}
		if (thirdPerson)
		{
			variableHolder.StopFlames();
		}
	}

	public virtual void Fire()
	{
		if (weaponScript)
		{
			weaponScript.Fire(false);
		}
	}

	public virtual void Reload()
	{
		if (weaponScript && !weaponScript.bulletTraceGeneratorScript.isReloading && weaponScript.gunType != GunType.Knife && !thirdPerson)
		{
			// The reload is skipped while one is already running, for knives and on the remote
			// copy.
			weaponScript.bulletTraceGeneratorScript.StartCoroutine("Reload", 0f);
		}
	}

	public virtual void PlayReloadSoundRemote()
	{
		// Remote copies only play the sound, since Reload does nothing in third person.
		if (thirdPerson && weaponScript && weaponScript.gunType != GunType.Knife)
		{
			weaponScript.bulletTraceGeneratorScript.PlayReloadSound();
		}
	}

	public virtual void StopReload()
	{
		if (weaponScript)
		{
			// String-based StopCoroutine only stops coroutines started by name, which matches the
			// StartCoroutine("Reload", 0f) call in Reload.
			weaponScript.bulletTraceGeneratorScript.StopCoroutine("Reload");
			weaponScript.bulletTraceGeneratorScript.isReloading = false;
			variableHolder.controlObjects.isReload = false;
		}
	}

	/// <summary>
	/// Re-runs selection on the current weapon, which replays MachineGun.Setup, or re-sends
	/// Initialize to a weapon without a MachineGun.
	/// </summary>
	public virtual void SelectCurrentWeapon()
	{
		if (weaponScript)
		{
			SelectOurWeapon(weaponScript.gameObject.name);
		}
		else if (selectedWeapon)
		{
			selectedWeapon.SendMessage("Initialize", thirdPerson, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Active slots receive AddAmmo with true. Inactive slots are briefly activated, since Unity
	/// does not deliver messages to inactive objects, and then receive false.
	/// </summary>
	public virtual void AddAmmo()
	{
		for (int i = 0; i < chosenWeapons.Length; i++)
		{
			if (chosenWeapons[i].activeSelf)
			{
				chosenWeapons[i].BroadcastMessage("AddAmmo", true, SendMessageOptions.DontRequireReceiver);
				continue;
			}
			chosenWeapons[i].SetActive(true);
			chosenWeapons[i].BroadcastMessage("AddAmmo", false, SendMessageOptions.DontRequireReceiver);
			chosenWeapons[i].SetActive(false);
		}
	}

	/// <summary>
	/// weapon has the form name§ammo§reserve, and int.Parse throws if either count is not a number.
	/// </summary>
	public virtual void PickNewWeapon(string weapon)
	{
		int slot = -1;
		string[] parts = weapon.Split("§"[0]);
		BulletTraceGenerator bulletTraceGenerator = null;
		int ammo = int.Parse(parts[1]);
		int reserve = int.Parse(parts[2]);
		// A weapon is taken only when it is not already in a slot. It replaces the held primary or
		// secondary, and while slot 2 is held it replaces the secondary and slot 2 is hidden.
		if (chosenWeapons[0].name != parts[0] && chosenWeapons[1].name != parts[0] && chosenWeapons[2].name != parts[0])
		{
			if (selectedWeapon == chosenWeapons[2])
			{
				slot = 1;
				chosenWeapons[2].SetActive(false);
			}
			if (selectedWeapon == chosenWeapons[0])
			{
				slot = 0;
			}
			if (selectedWeapon == chosenWeapons[1])
			{
				slot = 1;
			}
		}
		// Either the weapon is already owned or the held weapon is in no slot, so nothing changes.
		if (slot <= -1)
		{
			return;
		}
		chosenWeapons[slot].SetActive(false);
		for (int i = 0; i < weaponList.Length; i++)
		{
			if (weaponList[i].name == parts[0])
			{
				weaponList[i].SetActive(true);
				chosenWeapons[slot] = weaponList[i];
				selectedWeapon = weaponList[i];
			}
		}
		SelectOurWeapon(selectedWeapon.name);
		// The picked weapon must carry a MachineGun, or this line throws.
		if (selectedWeapon.GetComponent<MachineGun>().bulletTraceGeneratorScript != null)
		{
			bulletTraceGenerator = selectedWeapon.GetComponent<MachineGun>().bulletTraceGeneratorScript;
		}
		if (bulletTraceGenerator != null)
		{
			// A positive ammo count keeps the dropped weapon's state. Otherwise the weapon gets a
			// full clip and no reserve, so name§0§0 with a 30-round clip gives 30 and 0.
			if (ammo > 0)
			{
				bulletTraceGenerator.ammo = ammo;
				bulletTraceGenerator.reserveAmmo = reserve;
			}
			else
			{
				bulletTraceGenerator.ammo = bulletTraceGenerator.maxAmmoPerClip;
				bulletTraceGenerator.reserveAmmo = 0;
			}
			bulletTraceGenerator.itj4r = 0;
			variableHolder.controlObjects.ammoCounter = bulletTraceGenerator.ammo;
			variableHolder.controlObjects.reserveAmmo = bulletTraceGenerator.reserveAmmo;
		}
	}

	public virtual void PickUpAmmo(string weapon)
	{
		BulletTraceGenerator bulletTraceGenerator = null;
		// Matching is by substring, so the string only has to contain a slot's name, and slot 1
		// wins if both match. Slot 2 is never refilled.
		if (weapon.Contains(chosenWeapons[0].name) && chosenWeapons[0].GetComponent<MachineGun>() != null)
		{
			bulletTraceGenerator = chosenWeapons[0].GetComponent<MachineGun>().bulletTraceGeneratorScript;
		}
		if (weapon.Contains(chosenWeapons[1].name) && chosenWeapons[1].GetComponent<MachineGun>() != null)
		{
			bulletTraceGenerator = chosenWeapons[1].GetComponent<MachineGun>().bulletTraceGeneratorScript;
		}
		if (!(bulletTraceGenerator != null) || bulletTraceGenerator.maxAmmoPerClip <= 0)
		{
			return;
		}
		// Adds one clip to the reserve, then caps it. A 30-round clip with reserve 80 and limit 90
		// gives 110, capped to 90.
		bulletTraceGenerator.reserveAmmo += bulletTraceGenerator.maxAmmoPerClip;
		if (bulletTraceGenerator.reserveAmmo > bulletTraceGenerator.ammoLimit)
		{
			bulletTraceGenerator.reserveAmmo = bulletTraceGenerator.ammoLimit;
		}
		// The HUD shows the held weapon's counts, which can belong to a different slot than the
		// one just refilled.
		if (weaponScript && weaponScript.gunType != GunType.Knife)
		{
			variableHolder.controlObjects.ammoCounter = weaponScript.bulletTraceGeneratorScript.ammo;
			variableHolder.controlObjects.reserveAmmo = weaponScript.bulletTraceGeneratorScript.reserveAmmo;
		}
	}

	public virtual void Main()
	{
	}
}
