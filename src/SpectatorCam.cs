/*
 * Flies a gravity-less rigidbody camera for spectators. Awake looks up the input, radar and skin
 * components on the object tagged "Network", so that object must exist when this one wakes. Each
 * physics step sets the velocity directly from held inputs when control is allowed and zeroes it
 * otherwise, while OnGUI draws the radar system's spectator name and main interface.
 */
using UnityEngine;

public class SpectatorCam : MonoBehaviour
{
	
    public float speed = 10.0f;
    public float maxVelocityChange = 10.0f;
	
	public MonoBehaviour mouseLook;
	public MonoBehaviour enableHelperScript;
	[HideInInspector]	public bool canControl = false;
	private GameObject enableHelper;
	
	private InputManager im;
	private float targetForwardSpeed;
	private float targetStrafeSpeed;
	
	private float defaultSpeed;
	
	private RadarSystem rs;
	
	private GUISkin guiSkin;
	
    private void Awake()
    {
        rigidbody.useGravity = false;
		
		rs = GameObject.FindWithTag("Network").GetComponent<RadarSystem>();

        if (GameObject.FindWithTag("EnableHelper") != null)
        {
            enableHelper = GameObject.FindWithTag("EnableHelper").gameObject;
        }
		im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
		defaultSpeed = speed;
		guiSkin = GameObject.FindWithTag("Network").GetComponent<RoomMultiplayerMenu>().guiSkin;
    }

    void FixedUpdate()
    {
        // When a helper object exists, its active state decides whether control is allowed.
        if (enableHelper)
            canControl = enableHelper.activeSelf;

        if (canControl)
        {
			if(im.isInput[2]||im.isInput[3]) {
				if(im.isInput[2]) {
					targetForwardSpeed=1.0f;
				} else if(im.isInput[3]) {
					targetForwardSpeed=-1.0f;
				}
			} else {
				targetForwardSpeed=0;
			}
			if(im.isInput[4]||im.isInput[5]) {
				if(im.isInput[4]) {
					targetStrafeSpeed=-1.0f;	
				} else if(im.isInput[5]) {
					targetStrafeSpeed=1.0f;	
				}
			} else {
				targetStrafeSpeed=0;	
			}
			
			// Holding input 8 doubles the speed, so 10 becomes 20.
			if(im.isInput[8]) {
				speed = defaultSpeed * 2.0f;
			} else {
				speed = defaultSpeed;
			}
			
			// Adds a local upward part scaled by how far forward points up, at half speed, before
			// the whole vector is turned into world space.
			Vector3 targetVelocity = new Vector3(speed * targetStrafeSpeed, transform.forward.y * speed/2 * targetForwardSpeed, speed * targetForwardSpeed);
			targetVelocity = transform.TransformDirection(targetVelocity);
			
			transform.rigidbody.velocity=targetVelocity;
        }
        else
            transform.rigidbody.velocity = Vector3.zero;

    }

	void OnGUI() {
		if(rs) {
		GUI.skin = guiSkin;
		rs.DrawSpectatorName();
		rs.DrawMainGUI();
		}
	}

}
