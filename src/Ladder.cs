using UnityEngine;

/// <summary>
/// GameMenu adds this to each child of a map's "Ladders" object and makes its collider a trigger:
/// a player entering it climbs along the ladder's up axis, leaving it stops climbing.
/// </summary>
public class Ladder : MonoBehaviour
{
	void OnTriggerEnter(Collider other)
	{
		PlayerController pc = other.GetComponent<PlayerController>();
		if (pc)
			pc.OnLadder(transform);
	}

	void OnTriggerExit(Collider other)
	{
		PlayerController pc = other.GetComponent<PlayerController>();
		if (pc)
			pc.OffLadder();
	}
}
