/*
 * Hides and restores a camera-and-weapon rig. Deactivate stops reloading, clears the fire and
 * reload flags and sets EnableHelper's mouseLook1 lock, while Activate and SpawnActivate show the
 * object again, set up the weapon through GunSelector and release that lock.
 */
using System;
using UnityEngine;

[Serializable]
public class DeactivateCameraRoot : MonoBehaviour
{
	public GunSelector gs;

	public Transform soldierCamera;

	public GameObject objectToDeactivate;

	public EnableHelper enableHelper;

	public virtual void Deactivate()
	{
		gs.StopReload();
		objectToDeactivate.SetActive(false);
		soldierCamera.localEulerAngles = Vector3.zero;
		gs.variableHolder.controlObjects.fireReference = false;
		gs.variableHolder.controlObjects.isReload = false;
		enableHelper.keepMouseLookDisabled = true;
	}

	public virtual void Activate()
	{
		objectToDeactivate.SetActive(true);
		// When no weapon is selected, the name "Next" is passed instead of a weapon name.
		if (gs.selectedWeapon)
		{
			gs.SelectOurWeapon(gs.selectedWeapon.name);
		}
		else
		{
			gs.SelectOurWeapon("Next");
		}
		enableHelper.keepMouseLookDisabled = false;
	}

	public virtual void SpawnActivate(bool setupDone)
	{
		objectToDeactivate.SetActive(true);
		gs.gameObject.SetActive(true);
		gs.Setup(setupDone);
		enableHelper.keepMouseLookDisabled = false;
	}
}
