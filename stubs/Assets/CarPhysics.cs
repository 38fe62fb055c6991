// Stand-in for the car-physics asset package (Wheel, Axles, AxisCarController, SoundController):
// not the package's simulation, just enough motion that the game's vehicle code runs: the
// controller turns the driver's axes into steering and throttle and moves the car's rigidbody.
using UnityEngine;

public class Wheel : MonoBehaviour
{
	public float steering;
}

[System.Serializable]
public class Axle
{
	public Wheel leftWheel;
	public Wheel rightWheel;
}

public class Axles : MonoBehaviour
{
	public Axle frontAxle;
	public Axle rearAxle;
}

public class AxisCarController : MonoBehaviour
{
	public float steering;
	public float throttle;
	public float topSpeed = 20f;
	public float turnRate = 60f;

	void Update()
	{
		steering = Input.GetAxis("Horizontal");
		throttle = Input.GetAxis("Vertical");
	}

	void FixedUpdate()
	{
		Rigidbody body = rigidbody;
		if (body == null) return;
		Vector3 v = transform.forward * throttle * topSpeed;
		body.velocity = new Vector3(v.x, body.velocity.y, v.z);
		if (throttle != 0) transform.Rotate(0, steering * turnRate * (throttle > 0 ? 1 : -1) * Time.deltaTime, 0);
		Axles axles = GetComponent<Axles>();
		if (axles != null && axles.frontAxle.leftWheel != null) axles.frontAxle.leftWheel.steering = axles.frontAxle.rightWheel.steering = steering;
	}
}

public class SoundController : MonoBehaviour
{
	public AudioSource engineThrottleSource, engineNoThrottleSource, startEngineSource, transmissionSource, brakeNoiseSource,
		crashHiSpeedSource, crashLowSpeedSource, scrapeNoiseSource, ABSTriggerSource, shiftTriggerSource, windSource;
	public AudioSource[] skidSource;
	public AudioSource[] rollingNoiseSource;
}
