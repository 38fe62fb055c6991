/*
 * Makes the throw animation affect only the left arm's bones, and replays the reload animation
 * stretched to a requested duration.
 */
using UnityEngine;

public class AddMixedTransform : MonoBehaviour
{
	public Transform leftArm;
	public string throwAnimation = "NadeThrow";
	public string reloadAnimation = "Reload";
	
	void Awake()
	{
		animation[throwAnimation].AddMixingTransform(leftArm);
	}
	
	void Update ()
	{
	}
	
	private void Reload(float reloadTime)
	{
		animation.Stop(reloadAnimation);
		// Speed is clip length over the wanted time, so a 2 s clip with reloadTime 1 plays at
		// speed 2 and ends after 1 s.
		animation[reloadAnimation].speed = animation[reloadAnimation].clip.length / reloadTime;
		animation.Rewind(reloadAnimation);
		animation.Play(reloadAnimation);
	}
}
