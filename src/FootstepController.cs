/*
 * Plays footstep, landing and jump sounds from the movement flags in VariableHolder's
 * controlObjects. LateUpdate turns those flags into a gait state. Whenever that state changes, it
 * restarts a repeating invoke of PlayStepSounds at the gait's interval, and it also times spells
 * in the air so it can play a landing step. PlayStepSounds picks a random clip, and sets the
 * volume, from the WalkAudios set that matches surfaceTag. OnDisable cancels the repetition and
 * resets the state, so the next LateUpdate starts it again.
 */
using System;
using UnityEngine;

/// <summary>
/// Holds one surface's clip pool and its volume. audios needs at least one clip, because the random
/// index is drawn from 0 to its length.
/// </summary>
[Serializable]
public class WalkAudios
{
	public float audioVolume = 1;

	public AudioClip[] audios;
}

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class FootstepController : MonoBehaviour
{
	public AudioSource jumpAudioSource;

	public WalkAudios walkOnSnow;

	public WalkAudios walkOnMetal;

	public WalkAudios walkOnConcrete;

	public WalkAudios climbLadder;

	private float StepLenght;

	public VariableHolder vh;

	public AudioSource audioSource;

	/// <summary>
	/// Gait state: 0 is silent, 1 walk, 2 run, 3 crouched walk. The value -1 exists only before the
	/// first LateUpdate and after OnDisable, so any computed state then counts as a change.
	/// </summary>
	private int state = -1;

	private int previousState = -1;

	private bool previousGrounded = true;

	private float timeInAir;

	public virtual void LateUpdate()
	{
		// Being parented to any object not tagged Respawn silences steps.
		if (transform.parent != null && !transform.parent.CompareTag("Respawn"))
		{
			state = 0;
		}
		else
		{
			if (!vh.controlObjects.InsideCar && (vh.controlObjects.isGrounded || vh.controlObjects.surfaceTag == 3))
			{
				if (vh.controlObjects.isMoving)
				{
					if (!vh.controlObjects.Crouch)
					{
						if (!vh.controlObjects.Run)
						{
							StepLenght = 0.385f;
							state = 1;
						}
						else
						{
							StepLenght = 0.301f;
							state = 2;
						}
					}
					else
					{
						StepLenght = 0.455f;
						state = 3;
					}
				}
				else
				{
					state = 0;
				}
			}
			else
			{
				state = 0;
			}
		}
		if (previousState != state)
		{
			CancelInvoke();
			if (state > 0)
			{
				// The first step comes after 0.19 s, then one every StepLenght seconds: 0.385
				// walking, 0.301 running, 0.455 crouched.
				InvokeRepeating("PlayStepSounds", 0.19f, StepLenght);
			}
			previousState = state;
		}
		if (previousGrounded != vh.controlObjects.isGrounded)
		{
			if (vh.controlObjects.isGrounded)
			{
				// A landing after more than 0.45 s in the air plays one step; shorter hops only
				// reset the timer.
				if (!(timeInAir <= 0.45f))
				{
					PlayStepSounds();
				}
				timeInAir = 0f;
			}
			previousGrounded = vh.controlObjects.isGrounded;
		}
		if (!previousGrounded)
		{
			timeInAir += Time.deltaTime;
		}
	}

	public virtual void PlayStepSounds()
	{
		if (vh.controlObjects.surfaceTag != 0)
		{
			switch (vh.controlObjects.surfaceTag)
			{
			case 1:
				if (audioSource.volume != walkOnMetal.audioVolume)
				{
					audioSource.volume = walkOnMetal.audioVolume;
				}
				audioSource.clip = walkOnMetal.audios[UnityEngine.Random.Range(0, walkOnMetal.audios.Length)];
				break;
			case 2:
				if (audioSource.volume != walkOnSnow.audioVolume)
				{
					audioSource.volume = walkOnSnow.audioVolume;
				}
				audioSource.clip = walkOnSnow.audios[UnityEngine.Random.Range(0, walkOnSnow.audios.Length)];
				break;
			case 3:
				if (audioSource.volume != climbLadder.audioVolume)
				{
					audioSource.volume = climbLadder.audioVolume;
				}
				audioSource.clip = climbLadder.audios[UnityEngine.Random.Range(0, climbLadder.audios.Length)];
				break;
			}
		}
		else
		{
			if (audioSource.volume != walkOnConcrete.audioVolume)
			{
				audioSource.volume = walkOnConcrete.audioVolume;
			}
			audioSource.clip = walkOnConcrete.audios[UnityEngine.Random.Range(0, walkOnConcrete.audios.Length)];
		}
		audioSource.Play();
	}

	public virtual void PlayJumpSound()
	{
		jumpAudioSource.Stop();
		jumpAudioSource.Play();
	}

	public virtual void PlayJumpSoundSync()
	{
		jumpAudioSource.Stop();
		jumpAudioSource.Play();
	}

	public virtual void OnDisable()
	{
		CancelInvoke();
		audioSource.Stop();
		state = -1;
		previousState = -1;
	}
}
