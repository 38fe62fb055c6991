/*
 * Writes this hit box's index into slot 1 of the damage array and passes the array on to
 * `PlayerDamage.TotalDamage`.
 */
using UnityEngine;

public class HitBox : MonoBehaviour
{
	[HideInInspector]
	public PlayerDamage playerDamage;

	[HideInInspector]
	public int hitBoxIndex;

	private void ApplyDamage(float[] info)
	{
		info[1] = hitBoxIndex;
		playerDamage.TotalDamage(info);
	}
}
