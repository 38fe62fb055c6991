/*
 * Turns a player's control scripts on or off every frame, following whether a scene object tagged
 * "EnableHelper" exists and is active. Setup looks that object up when called with false, and
 * Update keeps retrying the lookup for as long as none is held. The keepMouseLookDisabled flag,
 * which DeactivateCameraRoot sets, stops mouseLook1 from being switched either way and forces it
 * off whatever the reference object's state.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EnableHelper : MonoBehaviour
{
	public PlayerController fpsController;

	public GunSelector weaponManager;

	public TPSMouseLook mouseLook1;

	public TPSMouseLook mouseLook2;

	public MonoBehaviour anyScript;

	public TPSMouseOrbit tpsMouseOrbit;

	[HideInInspector]
	public bool keepMouseLookDisabled;

	private GameObject enablerReferenceObject;

	public virtual void Setup(bool setup)
	{
		if (!setup && GameObject.FindWithTag("EnableHelper") != null)
		{
			enablerReferenceObject = GameObject.FindWithTag("EnableHelper").gameObject;
		}
		keepMouseLookDisabled = false;
	}

	public virtual void Update()
	{
		// Each member is written only when its state differs, so flags are not reassigned every
		// frame.
		if (enablerReferenceObject && enablerReferenceObject.activeSelf)
		{
			if (fpsController && !fpsController.canControl)
			{
				fpsController.canControl = true;
			}
			if (!keepMouseLookDisabled && mouseLook1 && !mouseLook1.enabled)
			{
				mouseLook1.enabled = true;
			}
			if (mouseLook2 && !mouseLook2.enabled)
			{
				mouseLook2.enabled = true;
			}
			if (weaponManager && !weaponManager.canFire)
			{
				weaponManager.canFire = true;
			}
			if (weaponManager && !weaponManager.canChange)
			{
				weaponManager.canChange = true;
			}
			if (anyScript && !anyScript.enabled)
			{
				anyScript.enabled = true;
			}
		}
		// This test is the exact opposite of the block above. A missing reference object counts as
		// inactive, so control stays off until the tagged object is found.
		if (!enablerReferenceObject || !enablerReferenceObject.activeSelf)
		{
			if (fpsController && fpsController.canControl)
			{
				fpsController.canControl = false;
			}
			if (!keepMouseLookDisabled && mouseLook1 && mouseLook1.enabled)
			{
				mouseLook1.enabled = false;
			}
			if (mouseLook2 && mouseLook2.enabled)
			{
				mouseLook2.enabled = false;
			}
			if (weaponManager && weaponManager.canFire)
			{
				weaponManager.canFire = false;
			}
			if (weaponManager && weaponManager.canChange)
			{
				weaponManager.canChange = false;
			}
			if (anyScript && anyScript.enabled)
			{
				anyScript.enabled = false;
			}
		}
		if (keepMouseLookDisabled)
		{
			mouseLook1.enabled = false;
		}
		if (!enablerReferenceObject && GameObject.FindWithTag("EnableHelper") != null)
		{
			enablerReferenceObject = GameObject.FindWithTag("EnableHelper");
		}
	}
}
