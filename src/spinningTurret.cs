/// <summary>
/// Spins a machine gun's barrel up while fire input holds and down otherwise. Firing is allowed
/// only at high spin. A looping spin sound's pitch follows the speed. In third person, only the
/// fire input is checked. Otherwise the gun must also not be reloading and must have ammo.
/// </summary>
[System.Serializable]
public class spinningTurret : UnityEngine.MonoBehaviour
{

	public float maxSpeed;

	public float speed;

	public UnityEngine.AudioClip spinSound;

	public MachineGun machineGun;

	public UnityEngine.Transform barrelTransform;

	private float acceleration;

	public spinningTurret() 
	{
		maxSpeed = 1000;
		acceleration = 1;
	}

	public void LateUpdate()
	{
		if (machineGun.thirdPerson)
		{
			if (machineGun.variableHolder.controlObjects.fireReference)
			{
				maxSpeed = 2000;
			}
			else
			{
				maxSpeed = 0;
			}
		}
		else
		{
			if ((machineGun.variableHolder.controlObjects.fireReference && !(machineGun.bulletTraceGeneratorScript.isReloading) && machineGun.bulletTraceGeneratorScript.ammo > 0))
			{
				maxSpeed = 2000;
			}
			else
			{
				maxSpeed = 0;
			}
		}
		// Each frame closes a deltaTime fraction of the gap, e.g. 0.02 s from 0 toward 2000 gives
		// 40.
		speed = UnityEngine.Mathf.Lerp(speed, maxSpeed, UnityEngine.Time.deltaTime * acceleration);
		barrelTransform.Rotate(UnityEngine.Time.deltaTime * speed, 0, 0, UnityEngine.Space.Self);
        this.transform.rotation = barrelTransform.rotation;
		// Below 1000 the gun cannot fire, so shots wait for spin-up.
		if (!(speed >= 1000))
		{
			machineGun.canFire = false;
		}
		else
		{
			machineGun.canFire = true;
		}
		if (!(speed >= 5))
		{
			if (this.audio.isPlaying) this.audio.Stop();
		}
		else
		{
			this.audio.clip = spinSound;
			if (!(this.audio.isPlaying)) this.audio.Play();
			// Pitch scales with speed, about 4.88 at full speed 2000.
			this.audio.pitch = (speed / 410);
		}
	}

	public void OnEnable()
	{
		// Re-enabling restarts from rest, so firing needs a fresh spin-up.
		speed = 0;
	}

}
