/*
 * Serializable amplitude and smoothing settings read by SmoothMovement's sway.
 */
using System;

[Serializable]
public class RotationReal
{
	public float RotationAmplitude = 1.75f;

	public float smooth = 7f;
}
