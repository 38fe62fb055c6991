/*
 * Plays named clips on the Animation component for fire, heavy fire, reload, take-in and take-out,
 * each rewound first so it restarts from the beginning.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponAnimation : MonoBehaviour
{
	public string Idle = "Idle";

	public string Reload = "Reload";

	public string Shoot = "Fire";

	public string HeavyShoot = "HeavyRecoil";

	public string TakeIn = "TakeIn";

	public string TakeOut = "TakeOut";

	public float FireAnimationSpeed = 1f;

	public float TakeInOutSpeed = 1f;

	public virtual void Awake()
	{
		// Sets the component default so clips play once.
		GetComponent<Animation>().wrapMode = WrapMode.Once;
	}

	public virtual void Fire()
	{
		GetComponent<Animation>().Rewind(Shoot);
		GetComponent<Animation>()[Shoot].speed = FireAnimationSpeed;
		GetComponent<Animation>().Play(Shoot);
	}

	public virtual void HeavyFire()
	{
		GetComponent<Animation>().Rewind(HeavyShoot);
		GetComponent<Animation>()[HeavyShoot].speed = FireAnimationSpeed;
		GetComponent<Animation>().Play(HeavyShoot);
	}

	public virtual void Reloading(float reloadTime)
	{
		GetComponent<Animation>().Stop(Reload);
		// The speed fits the clip to reloadTime, so a 2 s clip with reloadTime 1 plays at speed 2.
		GetComponent<Animation>()[Reload].speed = GetComponent<Animation>()[Reload].clip.length / reloadTime;
		GetComponent<Animation>().Rewind(Reload);
		GetComponent<Animation>().Play(Reload);
	}

	public virtual void takeIn()
	{
		GetComponent<Animation>().Rewind(TakeIn);
		GetComponent<Animation>()[TakeIn].speed = TakeInOutSpeed;
		GetComponent<Animation>()[TakeIn].time = 0f;
		GetComponent<Animation>().Play(TakeIn);
	}

	public virtual void takeOut()
	{
		GetComponent<Animation>().Rewind(TakeOut);
		GetComponent<Animation>()[TakeOut].speed = TakeInOutSpeed;
		GetComponent<Animation>()[TakeOut].time = 0f;
		GetComponent<Animation>().Play(TakeOut);
	}

	public virtual void Main()
	{
	}
}
