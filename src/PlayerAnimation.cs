/*
 * Drives a soldier's legacy Animation component every LateUpdate. It picks a full-body clip
 * (falling, run, idle, crouch run, crouch idle) from flags in vh.controlObjects and from speeds
 * measured from this transform's movement, leans the root, and twists the hips to imitate
 * strafing. Torso-only clips on layer 4 (gun idle, reload, melee and a copy of the run clip) play
 * over the legs. The speeds are measured at the end of LateUpdate, so each clip choice uses the
 * previous frame's values. PlayReloadAnimation switches sAim.allowIK off while a reload plays.
 */
using UnityEngine;
using System.Collections;

public class PlayerAnimation : MonoBehaviour {
	
	public GameObject soldierRoot;
	public Transform torsoBone;
	public Transform hips;
	public GameObject isMoving;
	
	public SoldierAnimationClips ams;
	VariableHolder vh;
	
	#region ControlParameters
	private Transform ourPlayer;
	private Vector3 lastPosition = Vector3.zero;
	public float speed = 0;
	public Vector3 velocity = Vector3.zero;
	public float forwardSpeed = 0;
	public float strafeSpeed = 0;
	private float rotateAngle = 0;
	#endregion
	
	private soldierAim sAim;
	
	private float leanAngleX = 0;
	public bool animateHands;
	
	private AnimationClip tempRunAnim;
	
	public void Awake(){
		ourPlayer 						= transform.root;
		vh 								= ourPlayer.GetComponent<VariableHolder>();
		
				
		// The run clip is copied and added under its name plus "2", so the same motion can run as
		// a separate torso-only, play-once state on layer 4 without changing the looping full-body
		// run state.
		tempRunAnim 					= (AnimationClip)Instantiate(ams.soldierRun);
		
		
		soldierRoot.animation.AddClip(tempRunAnim, tempRunAnim.name+"2");
				
		soldierRoot.animation[ams.soldierRun.name].wrapMode 		= WrapMode.Loop;
		soldierRoot.animation[ams.soldierWalk.name].wrapMode 		= WrapMode.Loop;
		
		soldierRoot.animation[ams.soldierCrouchIdle.name].wrapMode 	= WrapMode.Loop;
		soldierRoot.animation[ams.soldierCrouchRun.name].wrapMode 	= WrapMode.Loop;
		
		soldierRoot.animation[ams.soldierFalling.name].wrapMode 	= WrapMode.Loop;
		
		soldierRoot.animation[ams.gunIdle.name].wrapMode 			= WrapMode.Loop;
		// AddMixingTransform limits the clip to torsoBone and its children, and layer 4 is
		// weighted before the default layer 0 leg clips.
		soldierRoot.animation[ams.gunIdle.name].AddMixingTransform(torsoBone);
		soldierRoot.animation[ams.gunIdle.name].layer = 4;
		
		soldierRoot.animation[ams.soldierReload.name].wrapMode 		= WrapMode.Once;
		soldierRoot.animation[ams.soldierReload.name].AddMixingTransform(torsoBone);
		soldierRoot.animation[ams.soldierReload.name].layer = 4;
		
		soldierRoot.animation[ams.meleeAttack.name].wrapMode 		= WrapMode.Once;
		soldierRoot.animation[ams.meleeAttack.name].AddMixingTransform(torsoBone);
		soldierRoot.animation[ams.meleeAttack.name].layer = 4;
		
		soldierRoot.animation[tempRunAnim.name+"2"].wrapMode 		= WrapMode.Once;
		soldierRoot.animation[tempRunAnim.name+"2"].AddMixingTransform(torsoBone);
		soldierRoot.animation[tempRunAnim.name+"2"].layer = 4;
		
		sAim							= gameObject.GetComponent<soldierAim>();
		
		soldierRoot.animation.Play(ams.soldierIdle.name);
	}
	
	public void LateUpdate () {
		
		
		#region Player Animation
		// The falling clip is used only when the player is airborne and not inside a car.
		if(!vh.controlObjects.isGrounded && !vh.controlObjects.InsideCar){
			soldierRoot.animation.CrossFade(ams.soldierFalling.name);
		}
		else{
			if(!vh.controlObjects.Crouch){
				// Below the 0.2 speed threshold the idle clip plays; a pure strafe with
				// forwardSpeed inside ±0.2 keeps whatever clip speed was last set.
				if(speed > 0.2f){
					if(forwardSpeed > 0.2f){
						SetAnimationSpeed(ams.soldierRun.name, false, 8);
						leanAngleX = 10;
					}
					
					if(forwardSpeed < -0.2f){
						SetAnimationSpeed(ams.soldierRun.name, true, 8);
						leanAngleX = 0;
					}
					
					soldierRoot.animation.CrossFade(ams.soldierRun.name);
				}
				else{
					//Idle
					soldierRoot.animation.CrossFade(ams.soldierIdle.name);
					leanAngleX = 0;
				}
			}
			else{
				if(speed > 0.2f){
					if(forwardSpeed > 0.2f){
						SetAnimationSpeed(ams.soldierCrouchRun.name, false, 2);
					}
					
					if(forwardSpeed < -0.2f){
						SetAnimationSpeed(ams.soldierCrouchRun.name, true, 2);
					}
					
					soldierRoot.animation.CrossFade(ams.soldierCrouchRun.name);
				}
				else{
					
					soldierRoot.animation.CrossFade(ams.soldierCrouchIdle.name);
				}
				leanAngleX = 0;
			}
			
			// Eases the root's X angle toward the lean, about a sixth of the gap per frame at 60
			// fps (deltaTime times 10).
			float targetX 							= Mathf.Lerp(soldierRoot.transform.localEulerAngles.x, leanAngleX, Time.deltaTime * 10);
			Vector3 rootAngles						= soldierRoot.transform.localEulerAngles;
			rootAngles.x							= targetX;
			soldierRoot.transform.localEulerAngles 	= rootAngles;
		}
		#endregion
		#region Strafe Emulation
		// Moving backwards flips the sign, so strafing right turns the hips to 45 degrees going
		// forward and to -45 going back, to match the reversed run clip.
		if(strafeSpeed > 0.2f || strafeSpeed < -0.2f || forwardSpeed < -0.2f){
			if(forwardSpeed < -0.2f){
				if(strafeSpeed > 0.2f){
					rotateAngle				= Mathf.Lerp(rotateAngle, -45, Time.deltaTime * 8);
				}
				else{
					rotateAngle				= Mathf.Lerp(rotateAngle, 45, Time.deltaTime * 8);
				}
			}
			else{
				if(strafeSpeed > 0.2f){
					rotateAngle				= Mathf.Lerp(rotateAngle, 45, Time.deltaTime * 8);
				}
				else{
					rotateAngle				= Mathf.Lerp(rotateAngle, -45, Time.deltaTime * 8);
				}
			}
		}
		else{
			rotateAngle						= Mathf.Lerp(rotateAngle, 0, Time.deltaTime * 8);
		}
		
		// LateUpdate runs after the animation is sampled, so this twist is applied on top of this
		// frame's pose.
		float targetRotateY											= hips.localEulerAngles.y + rotateAngle;
		Vector3 hipAngles											= hips.localEulerAngles;
		hips.localEulerAngles 										= new Vector3(
																		hipAngles.x, 
																		targetRotateY,
																		hipAngles.z
																	);
		#endregion
		
		// Play stops other clips in the same layer, which is why PlayReloadAnimation turns allowIK
		// off; otherwise this line would cut a reload short.
		if(sAim && sAim.allowIK){
			soldierRoot.animation.Play(ams.gunIdle.name);
		}
		
		
		
		#region Animation Control
		if(!vh.controlObjects.InsideCar){
			// The moving state arrives as the GameObject's name. In this branch speed is kept on
			// frames without movement, so it holds its last nonzero value.
			if(isMoving.name == "True"){
				velocity										= (transform.position - lastPosition) / Time.deltaTime;
				if((transform.position - lastPosition).magnitude/Time.deltaTime != 0)
				speed                                        	= (transform.position - lastPosition).magnitude/Time.deltaTime;
				lastPosition                                 	= transform.position;
				
				if(speed > 0){
					// This is the local displacement per frame scaled by 30, so it depends on
					// frame time: 6 m/s at 60 fps gives 6 × (1/60) × 30 = 3.
					forwardSpeed                                			= transform.InverseTransformDirection(velocity).z * Time.deltaTime *30;
					strafeSpeed												= transform.InverseTransformDirection(velocity).x * Time.deltaTime *30;
				}			
			}
			else{
				velocity										= (transform.position - lastPosition) / Time.deltaTime;
				speed                                        	= (transform.position - lastPosition).magnitude/Time.deltaTime;
				lastPosition                                 	= transform.position;
				
				
				forwardSpeed                                	= transform.InverseTransformDirection(velocity).z * Time.deltaTime *30;
				strafeSpeed										= transform.InverseTransformDirection(velocity).x * Time.deltaTime *30;
				
			}
		}
		else{
			// In a car all speeds are zeroed, so the next frame chooses idle clips and no hip
			// twist.
			speed												= 0;
			velocity											= Vector3.zero;
			forwardSpeed 										= 0;
			strafeSpeed											= 0;
		}
		
		//Setting bool
		animateHands											= vh.controlObjects.Run;
		
		//Setting anim
		if(animateHands && (!sAim || sAim.allowIK)){
			// This replaces the gun idle started above in the same layer whenever the Run flag is
			// set and IK is allowed or no soldierAim exists.
			soldierRoot.animation.Play(tempRunAnim.name+"2");
		}
		#endregion
	}
	
	/// <summary>
	/// Forward clips play at 1.09 while the hands animate, otherwise at 0.93; backward clips play
	/// reversed at -0.89. animateHands here still holds the previous frame's value.
	/// </summary>
	public void SetAnimationSpeed(string animName, bool reverse, int divider){
		if(!reverse){									//Forward
			
			if(animateHands){
				soldierRoot.animation[animName].speed = 1.09f;
			}
			else{
				soldierRoot.animation[animName].speed = 0.93f;
			}
		
			
		}
		else{											//Backward
			soldierRoot.animation[animName].speed = -0.89f;
		}
	}
	
	/// <summary>
	/// This has to be started as a coroutine, and it does nothing without sAim. The speed stretches
	/// the clip to fit the duration: a 2 s clip with a 1.5 s reload plays at 1.33. It is rewound so
	/// a repeated reload starts from the first frame.
	/// </summary>
	public IEnumerator PlayReloadAnimation(float duration, string animationName){
		if(sAim){
			sAim.allowIK 											= false;
			soldierRoot.animation.Rewind(animationName);
			soldierRoot.animation[animationName].speed = soldierRoot.animation[animationName].length/duration;
			soldierRoot.animation.Play(animationName);
			yield return new WaitForSeconds(duration);
			sAim.allowIK 											= true;
		}
	}
}
