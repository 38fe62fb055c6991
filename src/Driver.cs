/// <summary>
/// Seats a player in a vehicle as driver, gunner or passenger and later puts them back outside.
/// Touching the trigger gives the player's VehicleClient a reference to this seat and an exit
/// distance. Enter methods snap and parent the player to the seat or gun, disable their controller,
/// switch cameras and add them to the shared hs.playersInside list. Leave methods run a coroutine
/// that briefly enables the vehicle's door points, drops the player at the nearest usable one and
/// re-enables their controller afterwards; quick-leave variants skip relocation. Every leave, and
/// every enter that passes its guard, stops this seat's running coroutines, because all exits share
/// the finalPoint, havePoint and distanceFromPlayerToDoor scratch fields.
/// </summary>
public class Driver : UnityEngine.MonoBehaviour
{
    public Driver.SeatType seatType;

    /// <summary>
    /// Vehicle-wide state used by every seat: seat checks, cameras, door points, centre of mass,
    /// jetShip flag and the playersInside list.
    /// </summary>
    public HummerSync hs;

    public UnityEngine.Transform gunTransform;

    public VehicleMiniGun mountedGun;

    private VehicleClient client;

    [UnityEngine.HideInInspector]
    public VariableHolder vh;

    /// <summary>
    /// Exit spot chosen by the last leave coroutine: the first child of the winning door point.
    /// </summary>
    private UnityEngine.Transform finalPoint;

    private bool havePoint;

    /// <summary>
    /// Best player-to-door distance so far, reset to 100 before each search, so a door point 100
    /// units or more from the player is never chosen.
    /// </summary>
    private float distanceFromPlayerToDoor = 100f;

    public Driver()
    {
    }

    private void OnTriggerEnter(UnityEngine.Collider other)
    {
        // Only colliders whose root object is tagged Player are handled; the root must carry a
        // VehicleClient or the next line throws.
        if (other.transform.root.tag == "Player")
        {
            this.client = other.transform.root.GetComponent<VehicleClient>();
            // Sum of the collider's half-extents, for example extents (1, 0.5, 1.5) give 3.
            this.client.offDistance = base.collider.bounds.extents.x + base.collider.bounds.extents.y + base.collider.bounds.extents.z;
            // Tells the client which seat it is near, so its later enter and leave calls reach
            // this component.
            this.client.seat = this;
        }
    }

    public void EnterDriverSeat(UnityEngine.Transform player)
    {
        // hs decides whether the driver seat can be taken; if not, nothing happens.
        if (this.hs.EnterDriverSeatCheck())
        {
            // A leave still pending from this seat must not eject or free the player again.
            this.StopAllCoroutines();
            player.position = base.transform.position;
            player.rotation = base.transform.rotation;
            // Parenting makes the player ride along with the seat until the leave coroutine
            // unparents them.
            player.parent = base.transform;
            player.SendMessage("Crouch", UnityEngine.SendMessageOptions.DontRequireReceiver);
            // Stays disabled until a leave coroutine re-enables it 0.15 s after placing the player
            // outside.
            player.GetComponent<VariableHolder>().controller.enabled = false;
            player.GetComponent<VariableHolder>().playerCameraActivator.SendMessage("Deactivate", UnityEngine.SendMessageOptions.RequireReceiver);
            this.hs.vehicleCamera.SetActive(true);
            if (this.hs.jetShip)
            {
                // For jets, pitch and roll of the seat and the centre of mass are zeroed and only
                // the seat's yaw is kept.
                base.transform.localEulerAngles = new UnityEngine.Vector3(0f, base.transform.localEulerAngles.y, 0f);
                this.hs.CoM.localEulerAngles = UnityEngine.Vector3.zero;
            }
            this.AssignPlayerList(player.GetComponent<PlayerDamage>());
        }
    }

    public void LeaveDriverSeat(UnityEngine.Transform player)
    {
        // Restarting cancels any exit already in progress, so two coroutines never write the
        // shared scratch fields at once.
        this.StopAllCoroutines();
        base.StartCoroutine(this.LeaveDriverSeatEnumerator(player));
    }

    private System.Collections.IEnumerator LeaveDriverSeatEnumerator(UnityEngine.Transform player)
    {
        // Scratch state is reset so a previous exit's choice cannot leak into this one.
        this.distanceFromPlayerToDoor = 100f;
        this.finalPoint = null;
        this.havePoint = false;
        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            this.hs.doorPoints[i].SetActive(true);
        }
        // Door points are enabled and the search waits 0.05 s before reading their positions.
        yield return new UnityEngine.WaitForSeconds(0.05f);
        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            // Horizontal distance from the centre of mass: the door point is projected to the
            // centre's height first.
            float tempDistance = UnityEngine.Vector3.Distance(new UnityEngine.Vector3(this.hs.doorPoints[i].transform.position.x, this.hs.CoM.position.y, this.hs.doorPoints[i].transform.position.z), this.hs.CoM.position);
            // A point qualifies only if it lies more than 2.75 units sideways from the centre and
            // is closer to the player than the best so far. With doors at 3 and 2 units out and
            // the player 1.5 and 1 units from them, the first is chosen.
            if (tempDistance > 2.75f && this.distanceFromPlayerToDoor > UnityEngine.Vector3.Distance(this.hs.doorPoints[i].transform.position, player.position))
            {
                this.distanceFromPlayerToDoor = UnityEngine.Vector3.Distance(this.hs.doorPoints[i].transform.position, player.position);
                // The spot the player is moved to is the door point's first child, not the door
                // point itself.
                this.finalPoint = this.hs.doorPoints[i].transform.GetChild(0);
                this.havePoint = true;
            }
        }
        // If no point qualifies, the player stays parented, crouched and without a controller;
        // only the door points are switched off again.
        if (this.havePoint)
        {
            // The player faces the yaw of the seat's parent, with no pitch or roll.
            player.transform.eulerAngles = new UnityEngine.Vector3(0f, base.transform.parent.eulerAngles.y, 0f);
            player.transform.position = this.finalPoint.position;
            // Unparented after the move so the position is applied in world space.
            player.transform.parent = null;
            player.SendMessage("Uncrouch", UnityEngine.SendMessageOptions.DontRequireReceiver);
            this.hs.LeaveDriverSeatCheck();
            this.hs.vehicleCamera.SetActive(false);
            player.GetComponent<VariableHolder>().playerCameraActivator.SendMessage("Activate", UnityEngine.SendMessageOptions.RequireReceiver);
            if (this.hs.jetShip)
            {
                base.transform.root.SendMessage("ClearOwnerDoubleFire", UnityEngine.SendMessageOptions.DontRequireReceiver);
            }
            this.ClearPlayerFromList(player.GetComponent<PlayerDamage>());
        }

        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            this.hs.doorPoints[i].SetActive(false);
        }
        // The controller is re-enabled only after this extra 0.15 s.
        yield return new UnityEngine.WaitForSeconds(0.15f);
        if (this.havePoint)
        {
            player.GetComponent<VariableHolder>().controller.enabled = true;
            if (this.hs.jetShip)
            {
                base.transform.localEulerAngles = new UnityEngine.Vector3(0f, base.transform.localEulerAngles.y, 0f);
                this.hs.CoM.localEulerAngles = UnityEngine.Vector3.zero;
            }
        }
        yield break;
    }

    /// <summary>
    /// Immediate exit: it does not move the player, turn their camera or controller back on, or
    /// remove them from playersInside.
    /// </summary>
    public void QuickLeaveDriverSeat()
    {
        this.StopAllCoroutines();
        this.hs.LeaveDriverSeatCheck();
        this.hs.vehicleCamera.SetActive(false);
        if (this.hs.jetShip)
        {
            base.transform.root.SendMessage("ClearOwnerDoubleFire", UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
    }

    public void EnterGunnerSeat(UnityEngine.Transform player)
    {
        // Another player already holding the gun blocks entry, while the current holder may
        // re-enter.
        if (this.mountedGun.vh && this.mountedGun.vh != player.GetComponent<VariableHolder>())
        {
            return;
        }
        this.StopAllCoroutines();
        player.position = base.transform.position;
        player.eulerAngles = this.gunTransform.eulerAngles;
        // Parented to the gun transform, so the player follows the gun's movement.
        player.parent = this.gunTransform;
        player.SendMessage("Uncrouch", UnityEngine.SendMessageOptions.DontRequireReceiver);
        player.GetComponent<VariableHolder>().controller.enabled = false;
        player.GetComponent<VariableHolder>().playerCameraActivator.SendMessage("Deactivate", UnityEngine.SendMessageOptions.RequireReceiver);
        this.hs.gunnerCamera.SetActive(true);
        this.mountedGun.vh = player.GetComponent<VariableHolder>();
        // Marks the gun as locally operated by this player.
        this.mountedGun.isRemote = false;
        this.AssignPlayerList(player.GetComponent<PlayerDamage>());
    }

    public void LeaveGunnerSeat(UnityEngine.Transform player)
    {
        this.StopAllCoroutines();
        base.StartCoroutine(this.LeaveGunnerSeatEnumerator(player));
    }

    private System.Collections.IEnumerator LeaveGunnerSeatEnumerator(UnityEngine.Transform player)
    {
        this.distanceFromPlayerToDoor = 100f;
        this.finalPoint = null;
        this.havePoint = false;
        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            this.hs.doorPoints[i].SetActive(true);
        }
        yield return new UnityEngine.WaitForSeconds(0.05f);
        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            float tempDistance = UnityEngine.Vector3.Distance(new UnityEngine.Vector3(this.hs.doorPoints[i].transform.position.x, this.hs.CoM.position.y, this.hs.doorPoints[i].transform.position.z), this.hs.CoM.position);
            if (tempDistance > 2.75f && this.distanceFromPlayerToDoor > UnityEngine.Vector3.Distance(this.hs.doorPoints[i].transform.position, player.position))
            {
                this.distanceFromPlayerToDoor = UnityEngine.Vector3.Distance(this.hs.doorPoints[i].transform.position, player.position);
                this.finalPoint = this.hs.doorPoints[i].transform.GetChild(0);
                this.havePoint = true;
            }
        }
        if (this.havePoint)
        {
            player.transform.eulerAngles = new UnityEngine.Vector3(0f, base.transform.parent.eulerAngles.y, 0f);
            player.transform.position = this.finalPoint.position;
            player.transform.parent = null;
            this.hs.gunnerCamera.SetActive(false);
            player.GetComponent<VariableHolder>().playerCameraActivator.SendMessage("Activate", UnityEngine.SendMessageOptions.RequireReceiver);
            // The gun is released only by the player who holds it.
            if (this.mountedGun.vh && this.mountedGun.vh == player.GetComponent<VariableHolder>())
            {
                this.mountedGun.vh = null;
            }
            this.ClearPlayerFromList(player.GetComponent<PlayerDamage>());
        }

        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            this.hs.doorPoints[i].SetActive(false);
        }
        yield return new UnityEngine.WaitForSeconds(0.15f);
        if (this.havePoint)
        {
            player.GetComponent<VariableHolder>().controller.enabled = true;
        }
        yield break;
    }

    /// <summary>
    /// Immediate gunner exit that only turns off the gunner camera and releases the gun if playerVh
    /// holds it.
    /// </summary>
    public void QuickLeaveGunnerSeat(VariableHolder playerVh)
    {
        // Unlike the other leave paths, this does not move the player or remove them from
        // playersInside.
        this.StopAllCoroutines();
        this.hs.gunnerCamera.SetActive(false);
        if (this.mountedGun.vh && this.mountedGun.vh == playerVh)
        {
            this.mountedGun.vh = null;
        }
    }

    public void EnterPassengerSeat(UnityEngine.Transform player)
    {
        // Same guard as the gunner seat, applied to this seat's vh.
        if (this.vh && this.vh != player.GetComponent<VariableHolder>())
        {
            return;
        }
        this.StopAllCoroutines();
        player.position = base.transform.position;
        player.eulerAngles = base.transform.eulerAngles;
        player.parent = base.transform;
        player.SendMessage("Crouch", UnityEngine.SendMessageOptions.DontRequireReceiver);
        player.GetComponent<VariableHolder>().controller.enabled = false;
        // The passenger seat changes no cameras, so the player's own camera stays active.
        this.AssignPlayerList(player.GetComponent<PlayerDamage>());
    }

    public void LeavePassengerSeat(UnityEngine.Transform player)
    {
        this.StopAllCoroutines();
        base.StartCoroutine(this.LeavePassengerSeatEnumerator(player));
    }

    private System.Collections.IEnumerator LeavePassengerSeatEnumerator(UnityEngine.Transform player)
    {
        this.distanceFromPlayerToDoor = 100f;
        this.finalPoint = null;
        this.havePoint = false;
        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            this.hs.doorPoints[i].SetActive(true);
        }
        yield return new UnityEngine.WaitForSeconds(0.05f);
        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            float tempDistance = UnityEngine.Vector3.Distance(new UnityEngine.Vector3(this.hs.doorPoints[i].transform.position.x, this.hs.CoM.position.y, this.hs.doorPoints[i].transform.position.z), this.hs.CoM.position);
            if (tempDistance > 2.75f && this.distanceFromPlayerToDoor > UnityEngine.Vector3.Distance(this.hs.doorPoints[i].transform.position, player.position))
            {
                this.distanceFromPlayerToDoor = UnityEngine.Vector3.Distance(this.hs.doorPoints[i].transform.position, player.position);
                this.finalPoint = this.hs.doorPoints[i].transform.GetChild(0);
                this.havePoint = true;
            }
        }
        if (this.havePoint)
        {
            player.transform.eulerAngles = new UnityEngine.Vector3(0f, base.transform.parent.eulerAngles.y, 0f);
            player.transform.position = this.finalPoint.position;
            player.transform.parent = null;
            player.SendMessage("Uncrouch", UnityEngine.SendMessageOptions.DontRequireReceiver);
            // Occupancy is cleared only if the leaving player is the recorded occupant.
            if (this.vh == player.GetComponent<VariableHolder>())
            {
                this.vh = null;
            }
            this.ClearPlayerFromList(player.GetComponent<PlayerDamage>());
        }

        for (int i = 0; i < this.hs.doorPoints.Length; i++)
        {
            this.hs.doorPoints[i].SetActive(false);
        }
        yield return new UnityEngine.WaitForSeconds(0.15f);
        if (this.havePoint)
        {
            player.GetComponent<VariableHolder>().controller.enabled = true;
        }
        yield break;
    }

    public void QuickLeavePassengerSeat(VariableHolder playerVh)
    {
        this.StopAllCoroutines();
        // Also clears vh when both are null, which changes nothing.
        if (this.vh == playerVh)
        {
            this.vh = null;
        }
    }

    private void AssignPlayerList(PlayerDamage pd)
    {
        // The check prevents duplicate entries when the same player enters more than one seat of
        // the vehicle.
        if (!this.hs.playersInside.Contains(pd))
        {
            this.hs.playersInside.Add(pd);
        }
    }

    private void ClearPlayerFromList(PlayerDamage pd)
    {
        // Removal is skipped if the player was never added, for example after a quick leave
        // followed by a normal one.
        if (this.hs.playersInside.Contains(pd))
        {
            this.hs.playersInside.Remove(pd);
        }
    }

    /// <summary>
    /// The seat roles this component serves; the field above is not read by the shown code.
    /// </summary>
    public enum SeatType
    {
        Driver,
        Passenger,
        Gunner
    }
}
