/*
 * Moves a first-person player with a CharacterController, combining ground, air, ladder, crouch,
 * sprint, jump and outside pushes into one move vector per frame. Setup must run first: called
 * with false, it caches components and reads the speed and regeneration multipliers through xX8Xx,
 * and on every call it resets movement state. FixedUpdate measures distance to ground, horizontal
 * speed and distance to the ladder, and Update reads these to decide grounding and falling. Update
 * writes its results to VariableHolder's controlObjects and keeps an energy value that sprinting
 * drains, jumping spends and CEB refills.
 */
using System;
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class PlayerController : MonoBehaviour
{
	public Transform RayCastPoint;

	public Transform GroundPoint;

	public Transform playerCamera;

	public Transform mainCamera;

	public Transform gunRoot;

	public AudioClip chargeSOund;

	public AudioSource chargeAudioSource;

	/// <summary>
	/// Energy, clamped to 0..100 in FixedUpdate and copied to VariableHolder on every Update.
	/// </summary>
	private float energy = 100f;

	private float gravity = 20f;

	[HideInInspector]
	public bool canControl;

	[HideInInspector]
	public bool isFalling;

	[HideInInspector]
	public float forwardSpeed;

	[HideInInspector]
	public float strafeSpeed;

	[HideInInspector]
	public bool isGrounded;

	[HideInInspector]
	public float temp;

	[HideInInspector]
	public bool sprint;

	[HideInInspector]
	public bool crouch;

	[HideInInspector]
	public float globalCrouchBlend;

	[HideInInspector]
	public float speed;

	[HideInInspector]
	public float fsmp12;

	/// <summary>
	/// xX8Xx fills this and the other private multipliers from settings. If an entry is missing,
	/// its multiplier stays 0, which zeroes speed in that gait.
	/// </summary>
	private float runSpeedMultiplier;

	private float crouchSpeedMultiplier;

	private float airSpeedMultiplier;

	private float regVal;

	private bool canDo;

	private float crouchTogglingTime = 0.1f;

	private Vector3 defaultCamPos;

	private float regNormal;

	private float regCrouch;

	private float globalCrouchBlendTarget;

	private float globalCrouchBlendVelocity;

	[HideInInspector]
	public float targetForwardSpeed;

	[HideInInspector]
	public float targetStrafeSpeed;

	/// <summary>
	/// Downward speed. It grows by gravity, 20 per second, while airborne off a ladder, and eases
	/// back to 0 once grounded.
	/// </summary>
	public float fallSpeed;

	private Vector3 lastPosition;

	private InputManager im;

	private xXx88 settingsHolder;

	private CharacterController controller;

	private float distanceToGround;

	private VariableHolder variableHolder;

	private ArmoryMainMenu amm;

	private Vector3 jumpDirection = Vector3.zero;

	private float jumpDuration;

	private Vector3 tempDir;

	private float jumpHeight = 15f;

	private int jumpState;

	private float strMult = 2f;

	private float saveForwardSpeed;

	private float saveStrafeSpeed;

	private bool previousGrounded;

	private Vector3 saveForwardDirection;

	private Vector3 saveStrafeDirection;

	private bool didFallDamage;

	private bool canJump = true;

	private bool pressedJumpButton;

	private LayerMask layerMask = -5;

	private bool onLadder;

	private float climbDownThreshold = -0.4f;

	private Vector3 climbingDirection;

	public Animation cameraAnimation;

	public Animation weaponAnimation;

	private int animState;

	private int weapAnimState;

	private Vector3 moveDirection;

	private bool haveParent;

	private Vector3 sprintingGunPos = new Vector3(0f, -0.15f, 0f);

	private Vector3 walkingGunPos = new Vector3(0f, -0.03f, 0f);

	private Ray platformRay;

	private float rayDistance = 3f;

	private RaycastHit platformHit;

	private float em;

	private float jumpImpactSlowDown = 1f;

	private bool holdingSprint;

	private Transform player;

	private Transform ladderObject;

	private float distanceToLadder;

	/// <summary>
	/// Update reads settingsHolder, amm, im and variableHolder, so Setup(false) has to run before
	/// the first Update.
	/// </summary>
	public virtual void Setup(bool setup)
	{
		if (!setup)
		{
			controller = GetComponent<CharacterController>();
			im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
			variableHolder = GetComponent<VariableHolder>();
			player = transform;
			// The settings object is looked up only once, and defaultCamPos is captured at that
			// point, before any crouch has lowered the camera.
			if (!settingsHolder)
			{
				GameObject menuObject = GameObject.FindWithTag("xxx8");
				settingsHolder = menuObject.GetComponent<xXx88>();
				amm = menuObject.GetComponent<ArmoryMainMenu>();
				defaultCamPos = playerCamera.localPosition;
			}
			xX8Xx();
		}
		controller.enabled = true;
		isGrounded = true;
		energy = 100f;
		variableHolder.energy = energy;
		haveParent = false;
		onLadder = false;
		isFalling = false;
		crouch = false;
		climbingDirection = player.up;
		targetForwardSpeed = 0f;
		fallSpeed = 0f;
		moveDirection = Vector3.zero;
		// Returns the camera to standing height, so a reset made mid-crouch does not keep the
		// lowered view.
		Vector3 localPosition = playerCamera.localPosition;
		localPosition.y = defaultCamPos.y;
		playerCamera.localPosition = localPosition;
		controller.SimpleMove(Vector3.zero);
		InsideVehicle();
	}

	/// <summary>
	/// Clears the jump push and climbs along the ladder's up axis. FixedUpdate calls OffLadder once
	/// the player is more than 1.75 units away horizontally.
	/// </summary>
	public virtual void OnLadder(Transform ladder)
	{
		onLadder = true;
		jumpDirection = Vector3.zero;
		climbingDirection = ladder.up;
		ladderObject = ladder;
		distanceToLadder = 0f;
	}

	public virtual void OffLadder()
	{
		onLadder = false;
		ladderObject = null;
	}

	public virtual void Uncrouch()
	{
		crouch = false;
		variableHolder.controlObjects.Crouch = false;
	}

	public virtual void Crouch()
	{
		crouch = true;
		variableHolder.controlObjects.Crouch = true;
	}

	public virtual void Update()
	{
		// All movement freezes while the time scale is above 1, timeDrift is over 5, or amm.blk is set.
		if (!(Time.timeScale > 1f) && !(settingsHolder.timeDrift > 5f) && !amm.blk)
		{
			variableHolder.totalFeTime += Time.deltaTime;
			if (haveParent)
			{
				InsideVehicle();
			}
			else
			{
				// There are two thresholds: movement counts as grounded below 0.89, while the
				// shared controlObjects flag accepts up to 1.07, so that flag turns true slightly
				// earlier when descending.
				isGrounded = distanceToGround < 0.89f;
				variableHolder.controlObjects.isGrounded = distanceToGround < 1.07f;
				variableHolder.controlObjects.onLadder = onLadder;
				// Jumping needs GroundPoint tilted less than 75 degrees on x and z. Euler angles
				// run from 0 to 360, so 300 counts as -60 and passes.
				canJump = (GroundPoint.localEulerAngles.x < 75f || GroundPoint.localEulerAngles.x > 285f) && (GroundPoint.localEulerAngles.z < 75f || GroundPoint.localEulerAngles.z > 285f);
				if (isGrounded)
				{
					isFalling = false;
					// A landing faster than 30 deals one hit of 75 percent of fallSpeed (40 gives
					// 30) unless aup is set. At gravity 20 this takes over 1.5 s of free fall, and
					// didFallDamage blocks repeats until the player is airborne again.
					if (fallSpeed > 30f && !didFallDamage)
					{
						didFallDamage = true;
						if (!variableHolder.aup)
						{
							SendMessage("FallDamage", fallSpeed * 0.75f, SendMessageOptions.DontRequireReceiver);
						}
						jumpImpactSlowDown = 0.17f;
					}
					// In the air, moveDirection.y is jumpDirection.y minus fallSpeed, so a 7.75
					// jump peaks after about 0.39 s. Once grounded, the push is dropped only after
					// fallSpeed has passed it.
					if (fallSpeed > jumpDirection.y)
					{
						jumpDirection = Vector3.zero;
					}
					if (fallSpeed > 3.5f)
					{
						// Restarting gives each landing its own dip; StopAllCoroutines also halts
						// any other coroutine on this component.
						StopAllCoroutines();
						StartCoroutine(LandingWeaponBob());
					}
					fallSpeed = Mathf.Lerp(fallSpeed, 0f, Time.deltaTime * 17f);
				}
				else
				{
					if (!onLadder)
					{
						isFalling = true;
						fallSpeed += gravity * Time.deltaTime;
						didFallDamage = false;
					}
					else
					{
						fallSpeed = 0f;
					}
				}
				moveDirection = Vector3.zero;
				if (!onLadder)
				{
					moveDirection.y -= fallSpeed;
				}
				if (canControl)
				{
					if (im.isInput[2] || im.isInput[3])
					{
						// Input 2 gives +1 and input 3 on its own gives -1; when both are held,
						// input 2 wins. Strafe below works the same way with inputs 4 and 5.
						targetForwardSpeed = ((!im.isInput[2]) ? (-1) : 1);
					}
					else
					{
						targetForwardSpeed = 0f;
					}
					if (im.isInput[4] || im.isInput[5])
					{
						targetStrafeSpeed = ((!im.isInput[4]) ? 1 : (-1));
					}
					else
					{
						targetStrafeSpeed = 0f;
					}
				}
				else
				{
					// Without control, the saved air momentum is zeroed too, so no drift carries
					// into a jump.
					targetForwardSpeed = 0f;
					targetStrafeSpeed = 0f;
					saveForwardSpeed = 0f;
					saveStrafeSpeed = 0f;
				}
				if (!onLadder)
				{
					if (isGrounded)
					{
						// Strafe always runs at 70 percent of the forward multiplier: with fsmp12
						// at 5, forward 1 becomes 5 and strafe 3.5.
						if (targetForwardSpeed != 0f || targetStrafeSpeed != 0f)
						{
							if (crouch)
							{
								targetForwardSpeed *= crouchSpeedMultiplier;
								targetStrafeSpeed *= crouchSpeedMultiplier * 0.7f;
							}
							else if (sprint)
							{
								targetForwardSpeed *= runSpeedMultiplier;
								targetStrafeSpeed *= runSpeedMultiplier * 0.7f;
							}
							else
							{
								targetForwardSpeed *= fsmp12;
								targetStrafeSpeed *= fsmp12 * 0.7f;
							}
							if (im.isInput[3])
							{
								targetForwardSpeed *= 0.7f;
							}
						}
						// Speed and facing are saved on every grounded frame until jump is
						// pressed, so air momentum reflects the last grounded moment.
						if (!pressedJumpButton)
						{
							AccumulateSpeedAndDirection();
						}
					}
					else
					{
						targetForwardSpeed *= airSpeedMultiplier;
						targetStrafeSpeed *= airSpeedMultiplier * 0.7f;
					}
				}
				else
				{
					targetForwardSpeed *= crouchSpeedMultiplier;
				}
				if (previousGrounded != isGrounded)
				{
					previousGrounded = isGrounded;
					if (previousGrounded)
					{
						pressedJumpButton = false;
					}
				}
				if (im.isInputDown[8] && CanGetUp())
				{
					crouch = false;
				}
				holdingSprint = im.isInput[8] && (targetForwardSpeed != 0f || targetStrafeSpeed != 0f);
				// Sprint needs input 8 held while moving, no crouch, and energy above 2. Energy
				// drains through holdingSprint alone, even while crouched.
				if (holdingSprint && !crouch && !(energy <= 2f))
				{
					targetForwardSpeed *= strMult;
					targetStrafeSpeed *= strMult;
					strMult = 2f;
					sprint = true;
				}
				else
				{
					sprint = false;
					if (!(strMult <= 1.01f))
					{
						// After release, the 2x boost decays at rate 8, to about 1.87 after one
						// frame at 60 fps, and stops being applied at 1.01.
						strMult = Mathf.Lerp(strMult, 1f, Time.deltaTime * 8f);
						targetForwardSpeed *= strMult;
						targetStrafeSpeed *= strMult;
					}
				}
				if (sprint)
				{
					gunRoot.localPosition = Vector3.Lerp(gunRoot.localPosition, sprintingGunPos, Time.deltaTime * 5f);
				}
				else
				{
					gunRoot.localPosition = Vector3.Lerp(gunRoot.localPosition, walkingGunPos, Time.deltaTime * 5f);
				}
				// Camera and weapon clips cross-fade only when animState or weapAnimState changes,
				// so a clip does not restart every frame.
				if (targetForwardSpeed != 0f || targetStrafeSpeed != 0f)
				{
					if (sprint)
					{
						if (animState != 1)
						{
							cameraAnimation.CrossFade("MainCameraWalk");
							animState = 1;
						}
					}
					else if (animState != 0)
					{
						cameraAnimation.CrossFade("MainCameraIdle");
						animState = 0;
					}
				}
				else if (animState != 0)
				{
					cameraAnimation.CrossFade("MainCameraIdle");
					animState = 0;
				}
				if (isGrounded)
				{
					if (targetForwardSpeed != 0f || targetStrafeSpeed != 0f)
					{
						if (sprint)
						{
							if (weapAnimState != 1)
							{
								weaponAnimation["WeaponWalkSway"].speed = 1.55f;
								weaponAnimation.CrossFade("WeaponWalkSway");
								weapAnimState = 1;
							}
						}
						else if (crouch)
						{
							if (weapAnimState != 3)
							{
								weaponAnimation["WeaponWalkSway"].speed = 0.85f;
								weaponAnimation.CrossFade("WeaponWalkSway");
								weapAnimState = 3;
							}
						}
						else if (weapAnimState != 2)
						{
							weaponAnimation["WeaponWalkSway"].speed = 1.3f;
							weaponAnimation.CrossFade("WeaponWalkSway");
							weapAnimState = 2;
						}
					}
					else if (weapAnimState != 0)
					{
						weaponAnimation.CrossFade("MainCameraIdle");
						weapAnimState = 0;
					}
				}
				else if (weapAnimState != 0)
				{
					weaponAnimation.CrossFade("MainCameraIdle");
					weapAnimState = 0;
				}
				// Resetting to -1 when nothing is playing forces a cross-fade on the next frame,
				// whatever state that frame computes.
				if (!weaponAnimation.isPlaying)
				{
					weapAnimState = -1;
				}
				if (im.isInputDown[6] && isGrounded)
				{
					if (crouch)
					{
						if (CanGetUp())
						{
							crouch = false;
						}
					}
					else
					{
						// Crouching sets height 1.5 and center 0.75, which keeps the capsule
						// bottom at the feet; CanGetUp restores 2.2 and 1.1.
						controller.height = 1.5f;
						controller.center = new Vector3(0f, 0.75f, 0f);
						crouch = true;
					}
				}
				if (crouch)
				{
					globalCrouchBlendTarget = 1f;
					variableHolder.controlObjects.Crouch = true;
				}
				else
				{
					globalCrouchBlendTarget = 0f;
					variableHolder.controlObjects.Crouch = false;
				}
				globalCrouchBlend = Mathf.SmoothDamp(globalCrouchBlend, globalCrouchBlendTarget, ref globalCrouchBlendVelocity, crouchTogglingTime);
				variableHolder.controlObjects.Run = sprint;
				// On a ladder, jump only lets go of it; while crouched, it tries to stand. A real
				// jump needs jumpState 0 and energy above 10, costs 9.75 and saves the current
				// momentum.
				if (canControl && im.isInputDown[7] && canJump)
				{
					if (onLadder)
					{
						onLadder = false;
					}
					else if (!crouch)
					{
						if (jumpState == 0 && !(energy <= 10f))
						{
							jumpDuration = 1f;
							jumpHeight = 7.75f;
							jumpState = 1;
							energy -= 9.75f;
							jumpDirection = new Vector3(0f, jumpHeight, 0f);
							SendMessage("PlayJumpSound", SendMessageOptions.DontRequireReceiver);
							AccumulateSpeedAndDirection();
						}
						// This is set even when no jump happened, and it blocks another jump until
						// the player is grounded with no jump push.
						jumpState = 2;
						pressedJumpButton = true;
					}
					else if (CanGetUp())
					{
						crouch = false;
					}
				}
				if (jumpDirection.y == 0f && isGrounded)
				{
					jumpState = 0;
				}
				// Each outside push decays toward zero at its own rate and is skipped once it is
				// negligible.
				if (!(variableHolder.impact.magnitude <= 0.0001f))
				{
					variableHolder.impact = Vector3.Lerp(variableHolder.impact, Vector3.zero, gravity * Time.deltaTime);
				}
				if (!(variableHolder.gravityGunPush.magnitude <= 0.0001f))
				{
					variableHolder.gravityGunPush = Vector3.Lerp(variableHolder.gravityGunPush, Vector3.zero, 2.5f * Time.deltaTime);
				}
				if (!(variableHolder.pushPlayerByVehicle.magnitude <= 0.0001f))
				{
					variableHolder.pushPlayerByVehicle = Vector3.Lerp(variableHolder.pushPlayerByVehicle, Vector3.zero, 3.5f * Time.deltaTime);
				}
				if (!(variableHolder.weaponSpeed <= 0f))
				{
					targetForwardSpeed *= variableHolder.weaponSpeed;
					targetStrafeSpeed *= variableHolder.weaponSpeed;
				}
				targetForwardSpeed *= ((!variableHolder.aup) ? jumpImpactSlowDown : (1.1f * jumpImpactSlowDown));
				targetStrafeSpeed *= ((!variableHolder.aup) ? jumpImpactSlowDown : (1.1f * jumpImpactSlowDown));
				targetForwardSpeed = Mathf.Lerp(targetForwardSpeed, targetForwardSpeed, globalCrouchBlend);
				forwardSpeed = Mathf.Lerp(forwardSpeed, targetForwardSpeed, Time.deltaTime * 15f);
				strafeSpeed = Mathf.Lerp(strafeSpeed, targetStrafeSpeed, Time.deltaTime * 15f);
				if (onLadder)
				{
					moveDirection += climbingDirection * forwardSpeed * (float)((mainCamera.transform.forward.y <= climbDownThreshold) ? (-1) : 1);
				}
				else
				{
					moveDirection += player.forward * forwardSpeed;
				}
				moveDirection += player.right * strafeSpeed;
				moveDirection += jumpDirection;
				moveDirection += variableHolder.impact;
				moveDirection += variableHolder.gravityGunPush;
				moveDirection -= variableHolder.pushPlayerByVehicle;
				// While airborne off a ladder, the saved ground momentum is added at two thirds
				// strength.
				if (!previousGrounded && !onLadder)
				{
					moveDirection += saveForwardDirection * saveForwardSpeed / 1.5f;
					moveDirection += saveStrafeDirection * saveStrafeSpeed / 1.5f;
				}
				if (controller.enabled)
				{
					controller.Move(moveDirection * Time.deltaTime);
				}
			}
			if (holdingSprint)
			{
				energy = Mathf.Lerp(energy, 0f, Time.deltaTime * regNormal);
			}
			else
			{
				CEB();
			}
			variableHolder.energy = energy;
			// isMoving reflects intended input, not measured motion, so it stays true when walking
			// into a wall.
			variableHolder.controlObjects.isMoving = targetForwardSpeed != 0f || targetStrafeSpeed != 0f;
			CrouchController();
		}
	}

	/// <summary>
	/// Samples the values Update reads at physics rate. It also recovers the landing slowdown and
	/// clamps energy.
	/// </summary>
	public virtual void FixedUpdate()
	{
		haveParent = player.parent != null;
		// Below 0.9, the slowdown eases toward 1 at rate 1.75; above 0.9 it snaps to 1. Starting
		// from 0.17, recovery takes about 1.2 s at the default 0.02 s step.
		jumpImpactSlowDown = ((jumpImpactSlowDown <= 0.9f) ? Mathf.Lerp(jumpImpactSlowDown, 1f, Time.deltaTime * 1.75f) : 1f);
		if (!haveParent)
		{
			// Horizontal distance moved since the last step, times 100: moving 0.05 units gives 5.
			speed = (new Vector3(player.position.x, 0f, player.position.z) - lastPosition).magnitude * 100f;
			lastPosition = new Vector3(player.position.x, 0f, player.position.z);
			distanceToGround = Vector3.Distance(RayCastPoint.position, GroundPoint.position);
		}
		else
		{
			speed = 0f;
			onLadder = false;
		}
		if (energy > 100f)
		{
			energy = 100f;
		}
		if (energy < 0f)
		{
			energy = 0f;
		}
		variableHolder.playerSpeed = speed;
		if (ladderObject)
		{
			distanceToLadder = Vector3.Distance(player.position, new Vector3(ladderObject.position.x, player.position.y, ladderObject.position.z));
			if (!(distanceToLadder <= 1.75f))
			{
				OffLadder();
			}
		}
	}

	/// <summary>
	/// Lowers both gun rest targets by 0.055 for 0.05 s. Update's lerp toward these targets
	/// produces the dip.
	/// </summary>
	public virtual IEnumerator LandingWeaponBob()
	{
		walkingGunPos.y = -0.085f;
		sprintingGunPos.y = -0.205f;
		yield return new WaitForSeconds(0.05f);
		walkingGunPos.y = -0.03f;
		sprintingGunPos.y = -0.15f;
	}

	/// <summary>
	/// Scans propFiles for six named entries and parses each one into its field. A later duplicate
	/// name overwrites an earlier one, and entries with other names are ignored.
	/// </summary>
	public virtual void xX8Xx()
	{
		for (int i = 0; i < settingsHolder.propFiles.Count; i++)
		{
			if (settingsHolder.propFiles[i].name == "ForwardSpeedMultiplier")
			{
				fsmp12 = UnityScript.Lang.UnityBuiltins.parseFloat(settingsHolder.propFiles[i].variable);
			}
			if (settingsHolder.propFiles[i].name == "RunSpeedMultiplier")
			{
				runSpeedMultiplier = UnityScript.Lang.UnityBuiltins.parseFloat(settingsHolder.propFiles[i].variable);
			}
			if (settingsHolder.propFiles[i].name == "CrouchSpeedMultiplier")
			{
				crouchSpeedMultiplier = UnityScript.Lang.UnityBuiltins.parseFloat(settingsHolder.propFiles[i].variable);
			}
			if (settingsHolder.propFiles[i].name == "AirSpeedMultiplier")
			{
				airSpeedMultiplier = UnityScript.Lang.UnityBuiltins.parseFloat(settingsHolder.propFiles[i].variable);
			}
			if (settingsHolder.propFiles[i].name == "RegNormal")
			{
				regNormal = UnityScript.Lang.UnityBuiltins.parseFloat(settingsHolder.propFiles[i].variable);
			}
			if (settingsHolder.propFiles[i].name == "RegCrouch")
			{
				regCrouch = UnityScript.Lang.UnityBuiltins.parseFloat(settingsHolder.propFiles[i].variable);
			}
		}
	}

	/// <summary>
	/// Zeroes motion, pushes and the gun offset, idles both animations and reports
	/// controlObjects.isGrounded as true. It runs on every Update while parented.
	/// </summary>
	public virtual void InsideVehicle()
	{
		sprint = false;
		forwardSpeed = 0f;
		strafeSpeed = 0f;
		variableHolder.controlObjects.Run = false;
		variableHolder.gravityGunPush = Vector3.zero;
		variableHolder.impact = Vector3.zero;
		tempDir = Vector3.zero;
		jumpDirection = Vector3.zero;
		gunRoot.localPosition = Vector3.zero;
		jumpDuration = 0f;
		variableHolder.controlObjects.isGrounded = true;
		if (animState != 0)
		{
			cameraAnimation.CrossFade("MainCameraIdle");
			animState = 0;
		}
		if (weapAnimState != 0)
		{
			weaponAnimation.CrossFade("MainCameraIdle");
			weapAnimState = 0;
		}
	}

	/// <summary>
	/// Regenerates energy only while grounded and below 100. The rate is scaled by regVal, which is
	/// energy/75 clamped to 0.21..1: 30 energy gives 0.4, and 10 bottoms out at 0.21. The crouched
	/// branch is twice as fast, aup adds 15 percent, and targets above 100 let energy reach the
	/// cap.
	/// </summary>
	public virtual void CEB()
	{
		if (!(energy >= 100f) && isGrounded)
		{
			regVal = Mathf.Clamp(energy / 75f, 0.21f, 1f);
			em = ((!variableHolder.aup) ? 1 : 1.15f);
			if (crouch)
			{
				energy = Mathf.Lerp(energy, 101f, Time.deltaTime * regCrouch * 2f * regVal * em);
			}
			else
			{
				energy = Mathf.Lerp(energy, 102f, Time.deltaTime * regCrouch * regVal * em);
			}
			if (!chargeAudioSource.isPlaying && !(energy >= 1f))
			{
				chargeAudioSource.clip = chargeSOund;
				chargeAudioSource.Play();
			}
		}
	}

	/// <summary>
	/// Eases the camera toward -0.6 when crouched, or back to defaultCamPos.y otherwise. It stops
	/// writing within 0.005 or 0.05 of the target.
	/// </summary>
	public virtual void CrouchController()
	{
		if (crouch)
		{
			if (!(playerCamera.localPosition.y <= -0.595f))
			{
				float y = Mathf.Lerp(playerCamera.localPosition.y, -0.6f, Time.deltaTime * 11f);
				Vector3 localPosition = playerCamera.localPosition;
				localPosition.y = y;
				playerCamera.localPosition = localPosition;
			}
		}
		else if (!(playerCamera.localPosition.y >= defaultCamPos.y - 0.05f))
		{
			float y = Mathf.Lerp(playerCamera.localPosition.y, defaultCamPos.y, Time.deltaTime * 11f);
			Vector3 localPosition = playerCamera.localPosition;
			localPosition.y = y;
			playerCamera.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Snapshots speeds and facing for air momentum. A nonzero speed gets half of
	/// airSpeedMultiplier added: a target of 5 with a multiplier of 0.4 saves 5.2.
	/// </summary>
	public virtual void AccumulateSpeedAndDirection()
	{
		saveForwardSpeed = ((targetForwardSpeed != 0f) ? (targetForwardSpeed + airSpeedMultiplier * 0.5f) : 0f);
		saveStrafeSpeed = ((targetStrafeSpeed != 0f) ? (targetStrafeSpeed + airSpeedMultiplier * 0.5f) : 0f);
		saveForwardDirection = player.forward;
		saveStrafeDirection = player.right;
	}

	/// <summary>
	/// Sphere-casts up to 3 units from the feet, slightly wider than the capsule. Standing is
	/// allowed when nothing is hit or the hit is at least 2.3 away, and a success also restores the
	/// standing capsule.
	/// </summary>
	public virtual bool CanGetUp()
	{
		platformRay = new Ray(player.position, player.up);
		if (!Physics.SphereCast(platformRay, controller.radius + 0.05f, out platformHit, rayDistance, layerMask) || !(Vector3.Distance(player.position, platformHit.point) < 2.3f))
		{
			controller.height = 2.2f;
			controller.center = new Vector3(0f, 1.1f, 0f);
			return true;
		}
		return false;
	}
}
