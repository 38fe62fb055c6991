using UnityEngine;

/// <summary>
/// Touch-control settings. userSettingBool holds the player's on/off settings that GunSelector
/// reads (14: fire from input 55, 17: scoping zooms only a third of the way), all off until set;
/// instance.taser is the sound that TASER guns fire with.
/// </summary>
public class touchControl : MonoBehaviour
{
	public static bool[] userSettingBool = new bool[18];
	public static touchControl instance;

	public AudioSource taser;

	void Awake()
	{
		instance = this;
	}
}
