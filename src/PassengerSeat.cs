/*
 * Lets a player standing in this trigger take or leave the passenger seat with the Interact input.
 * The trigger callbacks record the candidate player. LateUpdate tracks the weInside transitions,
 * parents the player to the seat point, sends AssignPassenger or ClearPassenger to the root, and
 * shows the gui behaviour only while weInside. Start has to find the InputManager and the root's
 * VehicleSync before LateUpdate runs.
 */
using UnityEngine;

public class PassengerSeat : MonoBehaviour {

	public MonoBehaviour gui;
	public Transform machineGunPos;
	public Transform[]	 DoorPoints;
	private GameObject OutPlayerInside = null;
	private bool weInside = false;
	private InputManager im;
	private VehicleSync vs;
	private Transform passParent;
	
	void Start () {
		im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
		vs = transform.root.GetComponent<VehicleSync>();
	}

	void LateUpdate () {
		// The seat point is machineGunPos when one is assigned, otherwise this transform, and it
		// is chosen again every frame.
		if(!machineGunPos)
		{
			passParent = transform;
		}
		else
			passParent = machineGunPos;
			
		if(OutPlayerInside && !weInside)
		{
			weInside = true;
		}
		
		if(!OutPlayerInside && weInside)
		{
			weInside = false;			
            //Vehicle refresh code
            transform.root.SendMessage("ClearPassenger");
		}
            
	// While VehicleSync reports a passenger but nothing is parented under the seat point, the
	// local seat state is reset.
	if(vs.passenger != null)
	{
		if(passParent.childCount == 0)
		{
			weInside = false;
			OutPlayerInside = null;
		}		
	}
	
	if(weInside)
	{				
		if(im.isInputDown[(int)InputKeys.Interact])
		{
			// Interact works as a toggle: a player who is not yet parented is seated, and a seated
			// one tries to leave.
			if(OutPlayerInside.transform.parent != passParent)
			{			
				//Set player as chil of player point
				OutPlayerInside.transform.parent = passParent;
				OutPlayerInside.transform.position = passParent.position;
				OutPlayerInside.transform.rotation = passParent.rotation;
                //Vehicle refresh code
                transform.root.SendMessage("AssignPassenger");
                if (machineGunPos)
                {
                    // Resets the rotations of the gun's parent and grandparent, so machineGunPos
                    // needs at least two ancestors.
                    machineGunPos.parent.localRotation = Quaternion.identity;
                    machineGunPos.parent.parent.localRotation = Quaternion.identity;
                }
            }
            else
            {
                LeaveCar();
            }
		}
		gui.enabled = true;
	}
	else
		gui.enabled = false;
	}
	
	/// <summary>
	/// Uses the first entry in DoorPoints that lies more than 2 units from the vehicle root, and
	/// takes its first child as the exit point. With doors at 1.5 and 2.5, the second is used. If
	/// no door qualifies, the player stays seated.
	/// </summary>
	void LeaveCar()
	{
		//Try to get out if we are the passenger
        float closestDoor = 0;
        Transform bestDoor = null;
        if (OutPlayerInside && OutPlayerInside.transform.parent == passParent)
        {
            foreach (Transform door in DoorPoints)
            {
                if (!bestDoor)
                {
                    closestDoor = Vector3.Distance(door.position, transform.root.position);
                    if (closestDoor > 2)
                        bestDoor = door.GetChild(0);
                }
            }
            if (bestDoor)
            {
                OutPlayerInside.transform.parent = null;
                OutPlayerInside.transform.position = bestDoor.position;
                // Keeps only the yaw, so the player stands upright after leaving.
                OutPlayerInside.transform.eulerAngles = new Vector3(0, OutPlayerInside.transform.eulerAngles.y, 0);
                OutPlayerInside.SendMessage("Uncrouch", SendMessageOptions.DontRequireReceiver);

                //Vehicle refresh code
                transform.root.SendMessage("ClearPassenger");

                OutPlayerInside = null;
                if (machineGunPos) {
                    machineGunPos.parent.localRotation = Quaternion.identity;
                    machineGunPos.parent.parent.localRotation = Quaternion.identity;
                }
            }
        }
	}
	
	void OnTriggerEnter(Collider other) {
		// Acts only while the seat point is empty, so players passing an occupied seat do not
		// replace its occupant.
		if(other.tag == "Player" && passParent.childCount == 0)
		{
			OutPlayerInside = other.gameObject;
		}
	}
	
	void OnTriggerExit(Collider other) {
		if(other.tag == "Player" && passParent.childCount == 0)
		{
			OutPlayerInside = null;
		}
	}
	
	void OnEnable()
	{
		weInside = false;
		OutPlayerInside = null;
	}
}
