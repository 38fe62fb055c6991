/*
 * Lets a player use the vehicle seat assigned to it. Update publishes whether entering is
 * possible, toggles entering or leaving that seat on Interact with a 0.75 s lockout, and copies
 * driving stats to the HUD variables while the player drives. LeaveAllVehicles forces an immediate
 * exit.
 */
using UnityEngine;
using System.Collections;

public class VehicleClient : MonoBehaviour
{
	[HideInInspector]
	public Driver seat;

	[HideInInspector]
	public float offDistance;

	private float distanceToSeat;
	
	private PlayerLocationSync pls;
	
	private bool allowEnteringVehicle = true;
	
	private void Setup(bool setup)
	{
		if(!setup)
			pls = gameObject.GetComponent<PlayerLocationSync>();
			
		allowEnteringVehicle = true;
	}
	
	void Update()
	{
		// Interaction is offered for a free driver seat or for a gunner or passenger seat with no
		// VariableHolder assigned. It is also offered whenever the player is already parented to
		// something.
		pls.vh.enterVehicle = seat != null && ((!seat.hs.haveDriver && seat.seatType == Driver.SeatType.Driver) || transform.parent != null || (seat.seatType == Driver.SeatType.Gunner && seat.mountedGun.vh == null) || (seat.seatType == Driver.SeatType.Passenger && seat.vh == null));
		
		if(seat)
		{
			distanceToSeat = Vector3.Distance(transform.position, seat.transform.position);
			
			// Past offDistance the seat is cleared and this frame's Interact check is skipped.
			if(distanceToSeat > offDistance)
			{
				 seat = null;
			}
			else if(pls.im.isInputDown[(int)InputKeys.Interact] && pls.im.enableHelper.activeSelf && allowEnteringVehicle)
			{
				if(seat.seatType == Driver.SeatType.Driver)
				{
					// Being parented is taken to mean the player is seated, so the same key enters
					// or leaves.
					if(transform.parent == null)
					{
						seat.EnterDriverSeat(transform);
					}
					else
					{
						seat.LeaveDriverSeat(transform);
					}
				}
				
				else if(seat.seatType == Driver.SeatType.Gunner)
				{
					if(transform.parent == null)
					{
						seat.EnterGunnerSeat(transform);
					}
					else
					{
						seat.LeaveGunnerSeat(transform);
					}
					
				}
				
				else if(seat.seatType == Driver.SeatType.Passenger)
				{
					if(transform.parent == null)
					{
						seat.EnterPassengerSeat(transform);
					}
					else
					{
						seat.LeavePassengerSeat(transform);
					}
					
				}	

				// Blocks another toggle for 0.75 s, so one key press cannot enter and immediately
				// leave.
				StartCoroutine(WaitBeforeAction());
			}
		}
		
		pls.vh.areWeDriver = transform.parent != null && seat != null && seat.seatType == Driver.SeatType.Driver;
		
		if(pls.vh.areWeDriver)
		{
			// Speed is shown scaled by 1.5 and truncated; for example, 13.5 becomes 20.
			pls.vh.vehicleSpeed = (int)(seat.hs.speed * 1.5f);
			pls.vh.vehicleHP = (int)seat.hs.currentHPData;
			pls.vh.vehicleIcon = seat.hs.vehicleIcon;
		}
	}
	
	private void LeaveAllVehicles()
	{		
		if(seat && transform.parent != null)
		{
			if(seat.seatType == Driver.SeatType.Driver)
			{
				seat.QuickLeaveDriverSeat();
			}
			
			else if(seat.seatType == Driver.SeatType.Gunner)
			{
				seat.QuickLeaveGunnerSeat(pls.vh);
			}
			
			else if(seat.seatType == Driver.SeatType.Passenger)
			{
				seat.QuickLeavePassengerSeat(pls.vh);
			}
		}
	}
	
	
	private IEnumerator WaitBeforeAction()
	{
		allowEnteringVehicle = false;
		
		yield return new WaitForSeconds(0.75f);
		
		allowEnteringVehicle = true;
	}
}
