using UnityEngine;

/// <summary>
/// Chooses locomotion clips per weapon and movement state, then adds aim pitch to the spine bones
/// and strafe yaw to the root and torso. It runs in LateUpdate so these bone changes are applied on
/// top of the pose the animation has already sampled this frame.
/// </summary>
public class SoldierAnimation : MonoBehaviour {
	
	public VariableHolder vh;
	
	[System.Serializable]
	public class AnimationSet
	{
		public AnimationClip idle;
		public AnimationClip walk;
		public AnimationClip fire;
		public AnimationClip crouchIdle;
		public AnimationClip crouchWalk;
		public AnimationClip crouchFire;
	}
	public AnimationSet normalSet;
	public AnimationSet pistolSet;
	public AnimationSet knifeSet;
	
	private AnimationSet currentSet;
	
	public AnimationClip running;
	public AnimationClip jumpPose;
	public AnimationClip reload;
	
	public Transform aimTarget;
	public Transform angleReference;
	public Transform spine1;
	public Transform spine2;
	public Transform soldierRoot;
	public Transform torsoRoot;
	
	private float rotateToThisAngle = 0.0f;
	
	 // Differences between the angles (each axis), of spines and the root.
	 // Used to distibute the X&Y rotation between parts of the spine, equally, and avoid camera rotation.
	private Vector3 spineAngleDifference1;
	private Vector2 percentageOfRotation1;
	private Vector3 spineAngleDifference2;
	private Vector2 percentageOfRotation2;
	
	private Animation anm;
	
	public float forwardSpeed = 0.0f;
	public float strafeSpeed = 0.0f;
	
	public bool isRunning = false;
	public bool isCrouching = false;
	public bool isMoving = false;
	public bool isGrounded = false;
	
	private float rotateAngle;
    
    void Start ()
	{
		// Calculations, find the difference between the player rotation and spines.
		// Calculate percentage of rotation for every spine object.
		// Used for rotating the spines horizontaly and ventically more accurately.
		spineAngleDifference1 = transform.eulerAngles - spine1.eulerAngles;
		// Share of the aim angle each spine bone takes, based on its start offset from the root.
		// For example, a y offset of 90 degrees gives 90 / 360 = 0.25.
		percentageOfRotation1 = new Vector3(Mathf.Abs(spineAngleDifference1.x) / 360, Mathf.Abs(spineAngleDifference1.y) / 360);
		spineAngleDifference2 = transform.eulerAngles - spine2.eulerAngles;
		percentageOfRotation2 = new Vector3(Mathf.Abs(spineAngleDifference2.x) / 360, Mathf.Abs(spineAngleDifference2.y) / 360);
		
		anm = gameObject.GetComponent<Animation>();
		
		// Must run after anm is assigned, because SetMixedTransforms indexes anm.
		SetMixedTransforms(normalSet);
		SetMixedTransforms(pistolSet);
		SetMixedTransforms(knifeSet);
		
		// Other animations.
		
		anm[running.name].wrapMode = WrapMode.Loop;
		anm[jumpPose.name].wrapMode = WrapMode.Loop;
		
		// ClampForever holds the last reload frame. Layer 4 puts it above the default-layer
		// locomotion clips. The mixing transform limits it to spine2 and its children, so the legs
		// keep walking.
		anm[reload.name].wrapMode = WrapMode.ClampForever;
		anm[reload.name].AddMixingTransform(spine2);
		anm[reload.name].layer = 4;
		
		// Knife attacks play at 0.45 of their authored speed, both standing and crouched.
		anm[knifeSet.fire.name].speed = 0.45f;
		anm[knifeSet.crouchFire.name].speed = 0.45f;
		
		transform.localPosition = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z);
	}
	
	void SetMixedTransforms(AnimationSet anmset)
	{
		anm[anmset.idle.name].wrapMode = WrapMode.Loop;
		anm[anmset.walk.name].wrapMode = WrapMode.Loop;
		
		anm[anmset.crouchIdle.name].wrapMode = WrapMode.Loop;
		anm[anmset.crouchWalk.name].wrapMode = WrapMode.Loop;
		
		
		anm[anmset.fire.name].wrapMode = WrapMode.ClampForever;
		anm[anmset.fire.name].AddMixingTransform(spine2);
		anm[anmset.fire.name].layer = 4;
		
		anm[anmset.crouchFire.name].wrapMode = WrapMode.ClampForever;
		anm[anmset.crouchFire.name].AddMixingTransform(spine2);
		anm[anmset.crouchFire.name].layer = 4;
	}
	
	private Vector3 velocity;
	private float speed = 0.0f;
	private Vector3 lastPosition = Vector3.zero;
	
	void LateUpdate ()
	{
		// Any other weaponType value leaves currentSet as it was on the previous frame.
		if (vh.weaponType == 0) {
			currentSet = normalSet;
		}
		if (vh.weaponType == 1) {
			currentSet = pistolSet;
		}
		if (vh.weaponType == 2) {
			currentSet = knifeSet;
		}
		
		if (isGrounded == true)
		{
            if(isRunning == false)
            {
			    // If the character is not running, play idle pose or walking.
			    if (isCrouching == false)
			    {
			    	if(isMoving == true)
			    	{
			    	   	
			    		// Dead zone of plus or minus 0.2. Inside it the idle clip plays even while
			    		// isMoving is true.
			    		if (forwardSpeed > 0.2f || forwardSpeed < -0.2f)
			    		{
				        	if(forwardSpeed > 0.2f) {
			    				SetAnimationSpeed(currentSet.walk.name,false);
			    			}
			    			if(forwardSpeed < -0.2f) {
			    				SetAnimationSpeed(currentSet.walk.name,true);
			    			}
			            	anm.CrossFade(currentSet.walk.name);
			            	
				        }
			    		else
			    		{
			    			anm.CrossFade(currentSet.idle.name);
			    		}
                
			    	}
			    	else
			    	{
			    		anm.CrossFade(currentSet.idle.name);
			    	}
			    }
			    else
			    {
				    if(isMoving == true)
				    {
				    	
				        if (forwardSpeed > 0.2f || forwardSpeed < -0.2f)
			            {
				        	if(forwardSpeed > 0.2f) {
			    				SetAnimationSpeed(currentSet.crouchWalk.name,false);
			    			}
			    			if(forwardSpeed < -0.2f) {
			    				SetAnimationSpeed(currentSet.crouchWalk.name,true);
			    			}
			            	anm.CrossFade(currentSet.crouchWalk.name);
				       }
			    		else
			    		{
			    			anm.CrossFade(currentSet.crouchIdle.name);
			    		}
                    
			    	}
			    	else
			    	{
			    		anm.CrossFade(currentSet.crouchIdle.name);
			    	}
			    }
            }
            else
            {
                // If the character is running going forward.
                if (isMoving == true)
                {
                    anm.CrossFade(running.name);
                }
            }
		}
		else
		{
			// If the character is not on the ground, play jumping pose.
			anm.CrossFade(jumpPose.name);
		}
		
		// playReload holds the wanted reload duration. It is reset to 0 so the reload plays once
		// per request.
		if (vh.playReload > 0f) {
			PlayReloadAnimation(vh.playReload);
			vh.playReload = 0;
		}
		
		// A fireState of 1 is a one-shot trigger and is consumed here.
		if (vh.fireState == 1) {
			PlayFireAnimation();
			vh.fireState = 0;
		}
		
		angleReference.LookAt(aimTarget); //Used for the movement of partial body animations.
		{
		    // If the angle gose higher than 180 (is in the second part of circle) convert it to nagative number from 0 to -179
		    if (angleReference.localEulerAngles.x > 180.0f) {
			    // Maps 180..360 to -180..0. For example, 350 becomes -10.
			    rotateToThisAngle = angleReference.localEulerAngles.x - 360.0f;
		    }else{
			    rotateToThisAngle = angleReference.localEulerAngles.x;
		    }
		    //Doubling the aiming angle because half animation of patitial moves is used for aiming/looking up (Other half is for aiming/looking down)
		    rotateToThisAngle = rotateToThisAngle * 2;
		    // Rotation of the spine depending on where gun is aiming.
		    spine1.localEulerAngles = new Vector3(spine1.localEulerAngles.x + (rotateToThisAngle * percentageOfRotation1.x / 2), spine1.localEulerAngles.y + (rotateToThisAngle * percentageOfRotation1.y / 2), spine1.localEulerAngles.z);
		    spine2.localEulerAngles = new Vector3(spine2.localEulerAngles.x + (rotateToThisAngle * percentageOfRotation2.x / 2), spine2.localEulerAngles.y + (rotateToThisAngle * percentageOfRotation2.y / 2), spine2.localEulerAngles.z);
		}
		
		// Moving backwards mirrors the lean direction. A Lerp factor of deltaTime * 8 covers about
		// 13% of the gap per frame at 60 fps.
		if (strafeSpeed > 0.3f || strafeSpeed < -0.3f)
		{
                    
            if (forwardSpeed < -0.2f)
            {
                if (strafeSpeed > 0.3f)
                {
                    rotateAngle = Mathf.Lerp(rotateAngle, -45.0f, Time.deltaTime*8);
                }
                else
                {
                    rotateAngle = Mathf.Lerp(rotateAngle, 45.0f, Time.deltaTime * 8);
                }
            }
            else
            {
            	if (strafeSpeed > 0.3f)
                {
                    rotateAngle = Mathf.Lerp(rotateAngle, 45.0f, Time.deltaTime * 8);
                }
                else
                {
                    rotateAngle = Mathf.Lerp(rotateAngle, -45.0f, Time.deltaTime * 8);
                }
            }
                    
		}
		else
		{
			rotateAngle = Mathf.Lerp(rotateAngle, 0.0f, Time.deltaTime * 8);
		}
		//Apply torso partial animation (Rotating in forward and backwards directions)
		soldierRoot.localEulerAngles = new Vector3(soldierRoot.localEulerAngles.x, soldierRoot.localEulerAngles.y + rotateAngle, soldierRoot.localEulerAngles.z);
		torsoRoot.localEulerAngles = new Vector3(torsoRoot.localEulerAngles.x + rotateAngle, torsoRoot.localEulerAngles.y, torsoRoot.localEulerAngles.z);
		
		// Calculation of speed.
		isMoving = vh.controlObjects.InsideCar ? false : vh.controlObjects.isMoving;
		isGrounded = vh.controlObjects.isGrounded;
		isRunning = vh.controlObjects.Run;
		isCrouching = vh.controlObjects.Crouch;
		// This will be used for auto dicision for moonwalk or forwardwalk.
		// We could use Mecanim, but it is bad when it comes to multiplayer, sidewalk speed.
		if(isMoving == true)
		{
			velocity = (transform.position - lastPosition) / Time.deltaTime;
			speed = ((transform.position - lastPosition).magnitude/Time.deltaTime);
			lastPosition = transform.position;
		
			if(speed > 0) {
				// velocity * deltaTime is this frame's displacement, so the result depends on
				// frame length. It is positive for motion along local -Z. For example, 0.1 units
				// along -Z gives 3.
				forwardSpeed = -(transform.InverseTransformDirection(velocity).z * Time.deltaTime) * 30;
				strafeSpeed = -(transform.InverseTransformDirection(velocity).x * Time.deltaTime) * 30;
			
				if(strafeSpeed > 0.3f || strafeSpeed < -0.3f) {
					
					// A pure strafe is forced to 0.5 so the walk clip plays forward instead of
					// idle.
					if(forwardSpeed > -0.2f && forwardSpeed < 0.2f) {
						forwardSpeed = 0.5f;
					}
				}
			}
			
		} else {
			speed = 0.0f;
			velocity = Vector3.zero;
			forwardSpeed = 0.0f;
			strafeSpeed = 0.0f;
		}
	}

	/// <summary>
	/// A negative speed plays the clip backwards, which is used for walking in reverse.
	/// </summary>
	void SetAnimationSpeed(string animName,bool reverse)
	{
		if(!reverse) {
			anm[animName].speed = 0.85f;
		} else {
			anm[animName].speed = -0.65f;
		}
	}
	
	/// <summary>
	/// Rewind before Play restarts the clip even if it is still playing.
	/// </summary>
	void PlayFireAnimation()
	{
		if (isCrouching == false) {
			anm.Rewind(currentSet.fire.name);
      		anm.Play(currentSet.fire.name);
		} else {
			anm.Rewind(currentSet.crouchFire.name);
      		anm.Play(currentSet.crouchFire.name);
		}
		
	}
	
	void PlayReloadAnimation(float duration)
	{
		anm.Rewind(reload.name);
		// Stretches the clip to the requested duration. For example, a 2 s clip with 1.5 s
		// requested plays at 1.33x. The caller only passes values above 0.
		anm[reload.name].speed = (anm[reload.name].length/duration);
      	anm.Play(reload.name);
	}
}
