using UnityEngine;

/// <summary>
/// The soldier's aim switch: while allowIK is set PlayerAnimation keeps the gun idle pose playing
/// on the upper body; PlayerAnimation clears it for the length of a reload.
/// </summary>
public class soldierAim : MonoBehaviour
{
	[HideInInspector]
	public bool allowIK = true;
}
