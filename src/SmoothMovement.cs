/*
 * Sways this transform's local rotation toward an angle proportional to mouse movement, scaled by
 * a measured frame rate. Update waits until an object tagged EnableHelper exists. While that
 * object is active, it runs the frame-rate averaging and then RotationRealism each frame.
 */
using System;
using UnityEngine;

[Serializable]
public class SmoothMovement : MonoBehaviour
{
	[HideInInspector]
	public RotationReal RotRealism;

	private float currentAnglex;

	private float currentAngley;

	private float multiplier;

	private float updateInterval = 0.75f;

	private float accum;

	private int frames;

	private float timeleft;

	private float fps;

	private GameObject enablerReferenceObject;

	public virtual void Awake()
	{
		// Awake overrides the inspector values, giving multiplier 1 / 125 = 0.008. At 60 fps with
		// timeScale 1 the amplitude becomes 0.48.
		RotRealism.RotationAmplitude = 1f;
		RotRealism.smooth = 5f;
		multiplier = RotRealism.RotationAmplitude / 125f;
	}

	public virtual void Update()
	{
		if (enablerReferenceObject)
		{
			if (enablerReferenceObject.activeSelf)
			{
				timeleft -= Time.deltaTime;
				// Averages timeScale/deltaTime over 0.75 s windows. A result that is not a positive
				// number, as the 0/0 of a frame with timeScale 0, keeps the previous amplitude.
				accum += Time.timeScale / Time.deltaTime;
				frames++;
				if (!(timeleft > 0f))
				{
					fps = accum / (float)frames;
					timeleft = updateInterval;
					accum = 0f;
					frames = 0;
					if (fps > 0f)
					{
						RotRealism.RotationAmplitude = fps * multiplier;
					}
				}
				RotationRealism();
			}
		}
		else if (GameObject.FindWithTag("EnableHelper"))
		{
			enablerReferenceObject = GameObject.FindWithTag("EnableHelper").gameObject;
		}
	}

	public virtual void RotationRealism()
	{
		float mouseX = Input.GetAxis("Mouse X");
		float mouseY = Input.GetAxis("Mouse Y");
		float y;
		// Movement within ±0.1 counts as none. Mouse X keeps its sign while mouse Y is inverted,
		// so X 0.5 at amplitude 0.48 gives a yaw of 0.24 degrees.
		if (Mathf.Abs(mouseX) > 0.1f)
		{
			if (!(mouseX < 0.1f))
			{
				y = ((!(mouseX > 0.1f)) ? 0f : RotRealism.RotationAmplitude * Mathf.Abs(mouseX));
			}
			else
			{
				y = (0f - RotRealism.RotationAmplitude) * Mathf.Abs(mouseX);
			}
		}
		else
		{
			y = 0f;
		}
		float x;
		if (Mathf.Abs(mouseY) > 0.1f)
		{
			if (!(mouseY < 0.1f))
			{
				x = ((!(mouseY > 0.1f)) ? 0f : ((0f - RotRealism.RotationAmplitude) * Mathf.Abs(mouseY)));
			}
			else
			{
				x = RotRealism.RotationAmplitude * Mathf.Abs(mouseY);
			}
		}
		else
		{
			x = 0f;
		}
		Quaternion targetRotation = Quaternion.Euler(x, y, 0f);
		// With t = deltaTime × smooth the rotation eases toward the target, and back to zero when
		// the mouse stops.
		transform.localRotation = Quaternion.Slerp(transform.localRotation, targetRotation, Time.deltaTime * RotRealism.smooth);
	}

	public virtual void Main()
	{
	}
}
