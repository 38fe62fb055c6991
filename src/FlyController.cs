/*
 * Flies a gravity-free rigidbody along its own forward axis at a speed that eases toward
 * acelerationSpeed while input slot 1 of the InputManager is held, and toward normalSpeed
 * otherwise. Update sets that speed, the engine audio, the enabled state of scriptstoDeactivate
 * and the camera follow. FixedUpdate applies the velocity and measures jetSpeed from the position
 * change, which Update then reads for the sound. Awake must run first, because it resolves the
 * InputManager, the EnableHelper object and the camera root's first child that the other methods
 * use.
 */
using System;
using UnityEngine;

 
public class FlyController : MonoBehaviour 
{			
	public Transform jetCameraRoot;
	public GameObject jetBody;
	public AudioSource jetEngine;
	public AudioClip engineSound;
	public Transform playerIdlePoint;
	public MonoBehaviour[] scriptstoDeactivate;	
	[HideInInspector]
	public bool canControl = false;
	private GameObject enableHelper;
	private InputManager im;
	
	[Serializable]
	public class RotationReal 
	{
		public float RotationAmplitude = 2.0f;
		public float smooth = 7.0f;
	}
	public RotationReal RotRealism;	
	
	private float targetForwardSpeed;
	private float targetStrafeSpeed;		
	public float normalSpeed = 2.5f;
	public float acelerationSpeed = 5.0f;
	private float speed = 0;
	private float currentAngley = 0;	
	private float jetSpeed;
	
	private Vector3 lastPosition;
	
	void Awake () 
	{
		rigidbody.useGravity = false;
		im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
		jetEngine.clip = engineSound;		
		enablerReferenceObject = GameObject.FindWithTag("EnableHelper").gameObject;	
		cameraRootChild = jetCameraRoot.GetChild(0);
		gameObject.SendMessage("Setup", false);	
	}

	
	void FixedUpdate()
	{
		//Movement		
		if(!rigidbody.isKinematic)
		{
			// Only speed along local +Z is kept, so each physics step overwrites any sideways or
			// vertical velocity, such as one left by a collision.
			Vector3 adjustedVelocity = new Vector3(0,0,speed* 1);		
			adjustedVelocity = transform.TransformDirection(adjustedVelocity);			
			transform.rigidbody.velocity = new Vector3(adjustedVelocity.x, adjustedVelocity.y, adjustedVelocity.z);
		}
		
		//Calc speed
		jetSpeed = (new Vector3(transform.position.x, transform.position.y, transform.position.z) - lastPosition).magnitude*100.0f;	
		lastPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		
		//Play sounds
		if(!jetEngine.isPlaying && jetEngine.pitch != 0)
			jetEngine.Play();		
	}
	
	private GameObject enablerReferenceObject;
	private Transform cameraRootChild;
	
	void Update()
	{			
		//Add acceleration
		if(im.isInput[1])
		{
			// Accelerating closes deltaTime*3 of the gap and releasing closes deltaTime*10. At 60
			// fps, going from 2.5 toward 5, the first frame gives 2.625.
			speed = Mathf.Lerp(speed, acelerationSpeed, Time.deltaTime * 3.0f);
		}
		else
		{
			speed = Mathf.Lerp(speed, normalSpeed, Time.deltaTime * 10);
		}			
		
		//Add sound
		if(jetSpeed > 0.3f && playerIdlePoint.childCount > 0)
		{
			jetEngine.volume = Mathf.Lerp(jetEngine.volume, 0.7f + (jetSpeed/10), Time.deltaTime * 10);
			jetEngine.pitch = Mathf.Lerp(jetEngine.pitch, 0.4f + (jetSpeed/25), Time.deltaTime * 10);			
		}
		else
		{
			jetEngine.volume = 0.35f;
			jetEngine.pitch = 0.4f;
		}
		
		//Activate the BODY when the sphere is active
		if(enablerReferenceObject.activeSelf)
		{
			RotationRealism();
			for (int i = 0; i < scriptstoDeactivate.Length; i++)
			{
				if(scriptstoDeactivate[i].enabled == false)
					scriptstoDeactivate[i].enabled = true;		
			}
		}
		else
		{			
			for (int i = 0; i < scriptstoDeactivate.Length; i++)
			{
				if(scriptstoDeactivate[i].enabled == true)
					scriptstoDeactivate[i].enabled = false;
			}
		}
		
		//Camera Follow
		jetCameraRoot.position = transform.position;		
		// The camera backs off as speed grows: at speed 5 the child sits at z -6.
		cameraRootChild.localPosition = new Vector3(0, 4.5f, -5f - speed/5);
		jetCameraRoot.rotation = Quaternion.Lerp(jetCameraRoot.rotation, transform.rotation, Time.deltaTime * 3.0f);
	}	
	
	
	/// <summary>
	/// Banks jetBody on its local Z axis by RotationAmplitude times the mouse X movement, and
	/// levels it when the movement is within 0.1. With amplitude 2 and movement 0.5 the target roll
	/// is -1 degree, eased in by deltaTime*smooth.
	/// </summary>
	void RotationRealism()
	{	
		float horizontal = Input.GetAxis("Mouse X");	
		if(Mathf.Abs(horizontal) > 0.1)
		{				
		if(horizontal < 0.1)
			{
				currentAngley = -RotRealism.RotationAmplitude * Mathf.Abs(horizontal);					
			}			
			else if(horizontal > 0.1)
			{
				currentAngley = RotRealism.RotationAmplitude * Mathf.Abs(horizontal);				
			}
		}
		else
		{
			currentAngley = 0;			
		}

		// Smoothly interpolate current values
		Quaternion newRotation = Quaternion.Euler(0, 0, -currentAngley);		
		jetBody.transform.localRotation = Quaternion.Slerp(jetBody.transform.localRotation, newRotation, Time.deltaTime * RotRealism.smooth);
	}
}
