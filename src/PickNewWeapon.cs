/*
 * Tracks the pickup the player is touching, publishes whether one exists, and on Interact swaps
 * the held weapon for it. AssignWeapon turns a pickup of a weapon already carried into ammo.
 */
using UnityEngine;

public class PickNewWeapon : MonoBehaviour
{
	public GameObject gunSelector;
	[HideInInspector]
	public PickItem currentWeapon;
	[HideInInspector]
	public float distanceToWeapon;

    
	private PlayerLocationSync pls;
	
	private void Setup(bool setup)
	{
		if(!setup)
		pls = gameObject.GetComponent<PlayerLocationSync>();
	}
	
	void Update()
	{		
		pls.vh.nullPickItem = (currentWeapon == null);
		
		if(currentWeapon)
		{
			distanceToWeapon = Vector3.Distance(transform.position, currentWeapon.transform.position);
			
			// The item is dropped from tracking beyond 2 units, and the Interact check below is
			// skipped this frame.
			if(distanceToWeapon > 2.0f)
			{
				currentWeapon = null;
				pls.pg.RemovePickItem();
			}
			else if(pls.im.isInputDown[(int)InputKeys.Interact] && pls.im.enableHelper.activeSelf)
			{
				pls.DestroyWeaponItem(currentWeapon.identificator);
				pls.ThrowWeapon(pls.vh.controlObjects.selectedWeapon);
				gunSelector.SendMessage("PickNewWeapon", currentWeapon.name);
			}
		}

		// Clears the reference once the pickup has despawned or been taken, since its isActive
		// turns false.
		if(currentWeapon && !currentWeapon.isActive)
		{		
			currentWeapon = null;
		}
	}
	
	public void AssignWeapon(PickItem weapon)
	{
		currentWeapon = weapon;
		
		// The match is a substring test of the full '§'-joined pickup name against the primary and
		// secondary weapon names.
		if(currentWeapon.name.Contains(pls.vh.controlObjects.selectedWeapon) || currentWeapon.name.Contains(pls.vh.controlObjects.secondaryWeapon))
		{
			gunSelector.SendMessage("PickUpAmmo", currentWeapon.name, SendMessageOptions.DontRequireReceiver);
			// Only the first '§' field is shown to the player.
			pls.pg.bm.WeJustPickedAWeapon("You just picked ammo for " + weapon.name.Split('§')[0]);
			pls.DestroyWeaponItem(currentWeapon.identificator);
		}

		pls.pg.AssignWeapon(weapon.name.Split('§')[0]);
	}
}
