/*
 * Runs a reusable ragdoll. Deactivate stores each bone's local pose, makes the bones kinematic and
 * parks the object far away. Initialize places it and starts a timed sequence that restores those
 * poses, lets physics run, then freezes, hides and parks it again. For the local player's ragdoll
 * it also hands the camera to rmm and drives spectating. Deactivate must run before Initialize,
 * because the sequence reads the pose arrays that Deactivate fills.
 */
using UnityEngine;
using System.Collections;

public class RagdollController : MonoBehaviour 
{
	public Renderer body;
	public Renderer[] nanocompressors;
	public Camera cam;
	public CameraCollision cc;
	public Transform defaultCamTarget;
	public AudioSource ragdollAudio;
	
	public Rigidbody[] ragdoll;
    
	[HideInInspector]
	public RoomMultiplayerMenu rmm;
	
    [HideInInspector]
	public bool isTaken;
    private bool isMineRagdoll;
	
	private Vector3[] bonesPos;
	private Quaternion[] bonesRot;
	
	public void Deactivate() 
	{
		isTaken = false;

		// The arrays are resized on every call, so they always match the current ragdoll length.
		bonesPos = new Vector3[ragdoll.Length];
		bonesRot = new Quaternion[ragdoll.Length];
				
		for (int i = 0; i < ragdoll.Length; i++)
		{
			ragdoll[i].isKinematic = true;
			bonesPos[i] = ragdoll[i].transform.localPosition;
			bonesRot[i] = ragdoll[i].transform.localRotation;
		}		
		body.enabled = false;
		cam.gameObject.SetActive(false);
		transform.position = new Vector3(-3000,-3000,-3000);
		cam.fieldOfView = ColorHelper.defaultFOV;
	}
	
	/// <summary>
	/// Unlike Deactivate, this halts a running sequence but keeps the stored poses and leaves the
	/// field of view unchanged.
	/// </summary>
	public void QuickDeactivate()
	{
		StopAllCoroutines();
		isTaken = false;		
		body.enabled = false;
		cam.gameObject.SetActive(false);
		transform.position = new Vector3(-3000,-3000,-3000);
	}
	
	public void Initialize(Vector3 pos, Quaternion rot, bool isMine)
	{
		isMineRagdoll = isMine;
		transform.position = pos;
        transform.rotation = rot;
		
		if (isMineRagdoll)
		{
			cam.gameObject.SetActive(true);
			rmm.ragdollSpectateCamera = cam.gameObject;
			rmm.playerCurrentlySpectating = null;
		}

		// Restarting the sequence instead of adding a second one means a new Initialize resets the
		// timeline, so an older sequence cannot park the ragdoll mid-fall.
		StopAllCoroutines();
		StartCoroutine(SleepRigidbody());		
	}
	
	/// <summary>
	/// Timeline: spectating turns on 1 s after the reset, the bones freeze 5 s later, the welcome
	/// camera may open 1 s after that, and the ragdoll is hidden and parked 7 s later, 14 s in
	/// total.
	/// </summary>
	IEnumerator SleepRigidbody()
	{		
		for (int i = 0; i < ragdoll.Length; i++)
		{
			ragdoll[i].isKinematic = false;
			ragdoll[i].velocity = Vector3.zero;
			ragdoll[i].angularVelocity = Vector3.zero;
			
			ragdoll[i].transform.localPosition = bonesPos[i];
			ragdoll[i].transform.localRotation = bonesRot[i];			
		}
		body.renderer.enabled = true;
		ragdollAudio.Play();
		yield return new WaitForSeconds(1.0f);
		
		if (isMineRagdoll) 
		{
			rmm.spectatePlayer = true;
		}
		
		yield return new WaitForSeconds(5.0f);
        
		for (int i = 0; i < ragdoll.Length; i++)
		{
		    ragdoll[i].isKinematic = true;
		}
        yield return new WaitForSeconds(1.0f);
		
		// Falls back to the welcome camera only if the player is still spectating and has no own
		// player object.
		if (isMineRagdoll && rmm.spectatePlayer && !rmm.Player) {
			rmm.ActivateWellcomeCamera(rmm.spectatorInitialPos.position, rmm.spectatorInitialPos.eulerAngles, true);
		}
		
		yield return new WaitForSeconds(7.0f);
		body.renderer.enabled = false;
		cam.gameObject.SetActive(false);
		transform.position = new Vector3(-3000,-3000,-3000);
	}
	
	public void AssignMaterial(Material mat, bool enableNanocompressors)
	{
		body.material = mat;
		for (int i = 0; i < nanocompressors.Length; i++) {
			nanocompressors[i].material = mat;
			nanocompressors[i].enabled = enableNanocompressors;
		}
	}
}
