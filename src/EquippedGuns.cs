/*
 * Keeps only the reserve weapon object named like the current secondary weapon active, and
 * switches whenever that name changes.
 */
using UnityEngine;

public class EquippedGuns : MonoBehaviour
{
	public VariableHolder vh;
	
	public GameObject[] reserveWeapons;

	private string previousGunName;

	private void FixedUpdate()
	{
		if(previousGunName != vh.controlObjects.secondaryWeapon)
		{
			previousGunName = vh.controlObjects.secondaryWeapon;
			SelectWeapon(previousGunName);
		}
	}
	
	private void SelectWeapon(string weapName)
	{	
		for(int i = 0; i < reserveWeapons.Length; i++)
		{
			// If no name matches, every reserve weapon is hidden.
			reserveWeapons[i].SetActive(reserveWeapons[i].name == weapName);
		}
	}
}
