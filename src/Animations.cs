/*
 * Serializable holder for a weapon's animation clips and fire speed value.
 */
using System;
using UnityEngine;

[Serializable]
public class Animations
{
	public AnimationClip idle;

	public AnimationClip fire;

	public AnimationClip reload;

	public AnimationClip takeIn;

	public AnimationClip noAmmoTakeIn;

	public float fireSpeed = 1f;
}
