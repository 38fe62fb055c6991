/*
 * Keeps one networked player avatar in step across Photon clients. The owner packs stance flags,
 * fire rate, aim point, surface tag and, on foot, its position into a float array each serialize
 * tick, and rarer data (vehicle seat, typing flag, weapon indices) into a Quaternion stored as a
 * player custom property that is written only when it changes. Remote copies check the array,
 * unpack it into the shared VariableHolder, and move the avatar in Update toward a short buffer of
 * timestamped positions, or pin it to a vehicle seat. DelayedSetup must finish before Update does
 * any work. On the master client, Update also counts warnings and jumps and stamps the owner's
 * last firing time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerLocationSync : Photon.MonoBehaviour {

	[HideInInspector]
	public string playerName;
	[HideInInspector]
	public string teamName="Spectator";
	public Transform lookTarget;
	/// <summary>
	/// Remote minigun barrels take their pitch from this transform's local X angle.
	/// </summary>
	public Transform cameraRotation;//We send the animation to the remotes from here.
	public GameObject teleportEffect;
	public Renderer isTyping;
	public GameObject gunSelector;
	public Transform weaponSpawnObject;
	[HideInInspector]
	public CharacterController controller;
	
	public VehicleMiniGun vmg;
	private Driver ps;
	private Transform parentVehicle;
	
	private DoubleFire df;
	
	/// <summary>
	/// Replaced every write or accepted read by an 8- or 11-entry array, so the starting size only
	/// matters before the first packet.
	/// </summary>
	private float[] sendFloats=new float[19];
	[HideInInspector]
	public Transform player;
	
	[HideInInspector]
	public PlayerGUI pg;
	[HideInInspector]
	public RoomMultiplayerMenu rmm;
	[HideInInspector]
	public VariableHolder vh;
	[HideInInspector]
	public uy75 uy;
	[HideInInspector]
	public RadarSystem rs;
	[HideInInspector]
	public PlayerDamage pd;
	[HideInInspector]
	public WhoKilledWho wkw;
	[HideInInspector]
	public ObjectPooling op;
	[HideInInspector]
	public ObjectPoolingCS opcs;
	[HideInInspector]
	public GameObject tmpXX8;
	[HideInInspector]
	public InputManager im;
	[HideInInspector]
	public ArmoryMainMenu amm;
	[HideInInspector]
	public xXx88 xx8;
	private TeamSetup ts;
	
	[HideInInspector]
	public int memberType;
	[HideInInspector]
	public int jumpCount=0;
	private bool isMoving;
	
	private Vector3 aimTargetPos,aimTargetPosFinal;
	
	/// <summary>
	/// Vehicle index plus a seat suffix: 0.01 driver, 0.02 gunner, 0.03 passenger; -1 means on
	/// foot. For example, the gunner seat of vehicle 2 is 2.02.
	/// </summary>
	private float vehicleref=-1.0f;
	private string currentParentName=string.Empty;
	/// <summary>
	/// Starts as a name no seat is expected to have, so the owner's first parent lookup always
	/// runs.
	/// </summary>
	private string previousParentName="-Z-";
	private string previousWeaponName=string.Empty;
	
	public List<Points> points;
	public float d;
	private float dReference;
	private float previousTime;
	private float timeDifference;
	private float mediumSpeed;
	
	public float barrelRotation;
	public float timeOut=5.0f;
	
	private float totalTime;
	/// <summary>
	/// Seconds between buffered remote positions in SaveVariables.
	/// </summary>
	private float updateRate=0.05f;
	/// <summary>
	/// Scales deltaTime in the aim lerp; at 60 fps each frame covers about 0.29 of the gap.
	/// </summary>
	private float positionSmoother=17.5f;
	
	private bool playerTyping;
	
	private int primaryWeaponRef;
	private int secondaryWeaponRef;
	
	/// <summary>
	/// Slot 0 stays null; slots 1 to 4 hold the four combinations of two bools, so one float index
	/// carries two flags.
	/// </summary>
	private StringBoolReferences[] strRefs=new StringBoolReferences[5];
	
	public bool setupDone=false;
	
	private GameObject isChattingReference;
	
	/// <summary>
	/// Used as a container for four floats (vehicleref, typing, primary and secondary weapon
	/// index), not as a rotation.
	/// </summary>
	private Quaternion lessFrequentStates=new Quaternion();
	private Quaternion previousStates=new Quaternion();
	
	private string[] firstSplit;
	
	public float lastPhotonTime;
	public float lastSetPhotonTime;
	
	private float nextUpdateTime;

	/// <summary>
	/// With false it first caches components from this object and from the objects tagged "Network"
	/// and "xxx8", and fills the bool table. Both calls then make the PhotonView observe only this
	/// component, unreliably, clear the position buffer and counters, and restart DelayedSetup with
	/// a 3.5 second timeout.
	/// </summary>
	private void Setup(bool setup) {
		if (!setup) {
			vh=gameObject.GetComponent<VariableHolder>();
			controller=gameObject.GetComponent<CharacterController>();
			ts=gameObject.GetComponent<TeamSetup>();
			pd=gameObject.GetComponent<PlayerDamage>();
			
			GameObject networkObject=GameObject.FindWithTag("Network");
			rmm=networkObject.GetComponent<RoomMultiplayerMenu>();
			rs=networkObject.GetComponent<RadarSystem>();
			pg=networkObject.GetComponent<PlayerGUI>();
			wkw=networkObject.GetComponent<WhoKilledWho>();
			im=networkObject.GetComponent<InputManager>();
			
			tmpXX8=GameObject.FindWithTag("xxx8");
			uy=tmpXX8.GetComponent<uy75>();
			op=tmpXX8.GetComponent<ObjectPooling>();
			opcs=tmpXX8.GetComponent<ObjectPoolingCS>();
			amm=tmpXX8.GetComponent<ArmoryMainMenu>();
			xx8=tmpXX8.GetComponent<xXx88>();
			
			isChattingReference=GameObject.FindWithTag("isTyping");
			
			player=transform;
			vh.controlObjects.InsideCar=false;
			
			//Used for single bool storage
			strRefs[1]=new StringBoolReferences(true,true);
			strRefs[2]=new StringBoolReferences(false,false);
			strRefs[3]=new StringBoolReferences(true,false);
			strRefs[4]=new StringBoolReferences(false,true);
		}

		PhotonView pw=GetComponent<PhotonView>();
		List<Component> lstComp=new List<Component>();
		lstComp.Add(this);
		pw.ObservedComponents=lstComp;
		pw.synchronization=ViewSynchronization.Unreliable;
		// Clearing the last sent and received data keeps stale packets from before the reset from
		// being compared against.
		pw.lastOnSerializeDataSent=null;
		pw.lastOnSerializeDataReceived=null;
		
		points.Clear();
		jumpCount=0;
		vh.tn=0;
		vh.controlObjects.jetFire=false;
		timeOut=3.5f;

		isTyping.enabled=false;
		setupDone=false;

		lastPhotonTime=0.0f;
		lastSetPhotonTime=0.0f;
		
		StopAllCoroutines();
		StartCoroutine(DelayedSetup());
	}
	
	/// <summary>
	/// The view is destroyed after ClearVehicle, so seat references and vehicle passenger lists are
	/// freed first.
	/// </summary>
	private void OnDisable() {
		ClearVehicle();
		Destroy(photonView);
		if (vh) {
			vh.playerTeam=string.Empty;
		}
	}
	
	/// <summary>
	/// Polls each frame until the view has an ID, an owner and a "TeamName" property. If that takes
	/// longer than timeOut, the player is handed to pd.DestroyIt. Only then is setupDone set, which
	/// unlocks Update.
	/// </summary>
	IEnumerator DelayedSetup() {
		//Take in propriety to be safe only when our PhotonView is Active.
		while (photonView.viewID<1 || photonView.owner==null || (string)photonView.owner.customProperties["TeamName"]==null) {
			timeOut-=Time.deltaTime;
			if (timeOut<0.0f) {
				StopAllCoroutines();
				pd.DestroyIt();
			}
			yield return null;
		}
		
		teamName=(string)photonView.owner.customProperties["TeamName"];
		if (photonView.isMine) {
			rmm.Player=gameObject;
			pg.playerDamage=pd;
			pg.variableHolder=vh;
		}
		
		if (photonView.owner.customProperties["Logged"]!=null) {
			memberType=(int)photonView.owner.customProperties["Logged"];
		}
		else {
			memberType=0;
		}
		
		// For remote players, a negative "Logged" value enables vh.nanocompressors and is stored
		// as its absolute value; zero or positive disables them.
		if (!photonView.isMine) {
			if (memberType>=0) {
				for (int n=0;n<vh.nanocompressors.Length;n++) {
					vh.nanocompressors[n].enabled=false;
				}
			}
			else {
				for (int n=0;n<vh.nanocompressors.Length;n++) {
					vh.nanocompressors[n].enabled=true;
				}
				memberType=-memberType;
			}
		}
		setupDone=true;
	}
	
	/// <summary>
	/// Runs the rare-state sync on both sides before the per-tick array.
	/// </summary>
	private void OnPhotonSerializeView(PhotonStream stream,PhotonMessageInfo info) {
		SetLessFrequentStates();//Setup variables got sent less frequentlu.
		
		if (stream.isWriting) { 
			SetupVariables();
			stream.SendNext(sendFloats);
		}
		else {                         
			float[] receivedFloats=stream.ReceiveNext() as float[];
			// Rejected packets leave the previous state in place, so a bad array cannot index
			// strRefs out of range.
			if (IsValidStatePackage(receivedFloats)) {
				sendFloats=receivedFloats;
				SaveVariables();
			}
		}
		
		// Also set when writing, so on the owner this tracks its own send time.
		lastPhotonTime=(float)PhotonNetwork.time;//We log the time of last message received from this player for FP Cam
	}
	
	private void Update() {
		// Reset before the setupDone check so landing clears the jump count that
		// PlayJumpSoundRemote checks.
		if (vh.controlObjects.isGrounded) {
			jumpCount=0;
		}
		
		if (!setupDone) {
			return;
		}
		
		if (photonView.owner==null || PhotonNetwork.room==null) {
			pd.DestroyIt();
			return;
		}
		
		if (!photonView.isMine) {	
			totalTime+=Time.deltaTime;
			pd.CheckIfPlayerActive();

			if (!vh.controlObjects.InsideCar) {
				if (points.Count>2) {
					// d is how far the avatar is from the newest sample, and dReference is the
					// length of the buffered path.
					d=Vector3.Distance(transform.position,points[points.Count-1].pos);
					dReference=Vector3.Distance(points[0].pos,points[points.Count-1].pos);
					
					// If the avatar has fallen more than 15% behind the buffered span, it snaps to
					// the oldest sample instead of gliding. For example, with dReference 2 and d
					// 2.4, 2.4 is over 2.3, so it snaps.
					if (d>dReference*1.15f) {
						player.position=points[0].pos;
					}
					else {
						// Seconds per unit along the buffer. For example, timestamps 0.10 apart
						// over 1 unit give 0.1, so at deltaTime 0.016 the step is 0.16 units. The
						// clamp keeps a zero-length path from dividing by zero.
						mediumSpeed=(points[points.Count-1].timestamp-points[0].timestamp)/Mathf.Clamp(dReference,0.01f,75000);
						player.position=Vector3.MoveTowards(player.position,points[points.Count-1].pos,Time.deltaTime/mediumSpeed);
					}
					isMoving=d>0.1f;
				}
				else {
					if (points.Count>0) {
						player.position=points[points.Count-1].pos;
					}
					isMoving=false;
				}
				
				player.LookAt(new Vector3(aimTargetPosFinal.x,player.position.y,aimTargetPosFinal.z),player.up);
				
				//In case they were Driver, Gunner, Passenger of Vehicle
				if (parentVehicle || vmg!=null || ps!=null || df!=null) {
					ClearVehicle();
				}
			}
			//Taking care of Vehicles now
			else {
				if (parentVehicle || vmg!=null || ps!=null || df!=null) {
					//Driver, but not passenger.
					if (ps==null) {
						player.position=parentVehicle.position;
						player.rotation=parentVehicle.rotation;//Driver will have his hierarchy in local orientation (0,0,0) as whole body will be rotated
						
						//Mini Gun
						if (vmg!=null) {
							vmg.gunRoot.LookAt(new Vector3(aimTargetPosFinal.x,vmg.gunRoot.position.y,aimTargetPosFinal.z),vmg.gunRoot.up);
							// Adds 180 degrees of yaw and keeps only Y, so the gun faces the aim
							// point in the seat's local frame.
							vmg.gunRoot.localEulerAngles=new Vector3(0,vmg.gunRoot.localEulerAngles.y+180,0);
							vmg.gunBarrel.localEulerAngles=new Vector3(cameraRotation.localEulerAngles.x,180,0);
						}
						
					}
					else {
						player.position=ps.transform.position;
						player.rotation=ps.transform.rotation;
						player.LookAt(new Vector3(aimTargetPosFinal.x,player.position.y,aimTargetPosFinal.z),player.up);
					}
				}
				else {
					// The float's text suffix picks the seat. For example, 2.02 prints as "2.02",
					// ends with "02", and (int) truncates it to vehicle 2.
					if (vehicleref.ToString().EndsWith("01")) {
						parentVehicle=rs.vehicles[(int)vehicleref].driverSeat;
						controller.enabled=false;
						vh.disableRemoteWeapons=true;
						
						if (rs.vehicles[(int)vehicleref].GetComponent<DoubleFire>()!=null) {
							df=rs.vehicles[(int)vehicleref].GetComponent<DoubleFire>();
							df.vh=vh;
						}
					}
					
					if (vehicleref.ToString().EndsWith("02")) {
						parentVehicle=rs.vehicles[(int)vehicleref].gunnerSeat;
						controller.enabled=false;
						if (parentVehicle.GetComponent<VehicleMiniGun>()!=null) {
							vmg=parentVehicle.GetComponent<VehicleMiniGun>();
							vmg.isRemote=true;
							vmg.vh=vh;
						}
						
						vh.disableRemoteWeapons=true;
					}
					
					if (vehicleref.ToString().EndsWith("03")) {
						parentVehicle=rs.vehicles[(int)vehicleref].passengerSeat.transform;
						ps=rs.vehicles[(int)vehicleref].passengerSeat;
						controller.enabled=false;
						ps.vh=vh;//Remote weapons used differently directly from the script. Vehicles used differently. For some is better like this...
						vh.disableRemoteWeapons=false;
					}
					
					isMoving=false;
					// Runs on every frame with no seat references yet, and
					// AddPlayerToVehiclePassengers skips duplicates.
					AddPlayerToVehiclePassengers((int)vehicleref);
				}
				
			}
			
			// Written only on change, so the shared flag is not touched every frame.
			if (vh.controlObjects.isMoving!=isMoving) {
				vh.controlObjects.isMoving=isMoving;
			}
			
			//Aim Position lerping
			aimTargetPosFinal=Vector3.Lerp(aimTargetPosFinal,aimTargetPos,Time.deltaTime*positionSmoother);
			vh.controlObjects.AimObject.transform.position=aimTargetPosFinal;
			
			isTyping.enabled=playerTyping;

		}
		else {
			// The tagged object's name carries the local typing state as the text "True".
			playerTyping=isChattingReference.name=="True";
			isTyping.enabled=playerTyping;
		}
		
		//    ##########    MASTER //SYNCHRO CLIENT LIST	###############
		
		if (PhotonNetwork.isMasterClient) {
			//Kick Condition Server Side. Setup in the game to use WRN.
			if (vh.previousWrnings!=vh.wrnings) {
				vh.previousWrnings=vh.wrnings;
				if (vh.wrnings>3) {
					uy.AddPlayer(photonView.owner);
				}
			}
			
			if (vh.previousTn!=vh.tn) {
				vh.previousTn=vh.tn;
				if (vh.tn>3) {
					uy.AddPlayer(photonView.owner);
				}
			}
			
			//SHOTS SYNCHRONIZED TO FP CAM (removing shot destroying you).
			vh.mcour=photonView.isMine;//Variable used for ActivateCaster
			
			vh.canCheckFR=((float)PhotonNetwork.time-lastPhotonTime)<1.5f;//1.5 Seconds of timeout for latency considered.
		}
		else {
			vh.mcour=false;
			vh.canCheckFR=true;//At client level nothing to worry.
		}
	}
	
	#region UPDATE_VARIABLES
	/// <summary>
	/// On foot the array has 11 entries (position at 8 to 10). In a vehicle it has 8, because
	/// remotes take the position from the seat.
	/// </summary>
	private void SetupVariables() {
		if (!vh.controlObjects.InsideCar) {
			sendFloats=new float[11];
		}
		else {
			//Called at realtime important values.
			sendFloats=new float[8];
		}
		
		//Bit by bit variables
		for (int n=1;n<strRefs.Length;n++) {
			if (vh.controlObjects.Crouch==strRefs[n].ref1 && vh.controlObjects.fireReference==strRefs[n].ref2) {
				sendFloats[0]=n;
			}
			if (vh.controlObjects.isGrounded==strRefs[n].ref1 && vh.controlObjects.jetFire==strRefs[n].ref2) {
				sendFloats[1]=n;
			}
			if (vh.controlObjects.Run==strRefs[n].ref1 && vh.controlObjects.Scope==strRefs[n].ref2) {
				sendFloats[2]=n;
			}
			
		}
		
		
		//Rate Control
		sendFloats[3]=vh.localRate;
		
		//Aim Object Update
		if (vmg==null) {
			sendFloats[4]=vh.controlObjects.AimObject.transform.position.x;
			sendFloats[5]=vh.controlObjects.AimObject.transform.position.y;
			sendFloats[6]=vh.controlObjects.AimObject.transform.position.z;
		}
		else {
			// When manning a minigun, the aim sent is a point 100 units along its fire point
			// instead of the aim object.
			Vector3 fpVector=vmg.firePoint.position+vmg.firePoint.forward*100.0f;
			sendFloats[4]=fpVector.x;
			sendFloats[5]=fpVector.y;
			sendFloats[6]=fpVector.z;
		}
		
		sendFloats[7]=vh.controlObjects.surfaceTag;
		
		if (!vh.controlObjects.InsideCar) {
			//Simple Save Send
			sendFloats[8]=player.position.x;
			sendFloats[9]=player.position.y;
			sendFloats[10]=player.position.z;
			// After an on-foot send, jetFire and any minigun reference are dropped, because
			// neither applies outside a vehicle.
			vh.controlObjects.jetFire=false;
			if (vmg!=null) {
				vmg=null;
			}
		}
		
		CheckForUpdatingFiringState(vh.controlObjects.fireReference || vh.controlObjects.jetFire);
	}
	
	private bool IsValidStatePackage(float[] values) {
		// Only the two lengths SetupVariables produces are accepted, and the first three entries
		// must be valid bool-pair indexes.
		if (values==null || (values.Length!=8 && values.Length!=11)) {
			return false;
		}
		return IsStateIndex(values[0]) && IsStateIndex(values[1]) && IsStateIndex(values[2]);
	}
	
	private bool IsStateIndex(float value) {
		if (float.IsNaN(value) || float.IsInfinity(value)) {
			return false;
		}
		// The cast truncates, so 1.9 is read as 1, while 0.5 and 4.0 fall outside the range 1 to 4
		// and are rejected.
		int index=(int)value;
		return index>=1 && index<strRefs.Length;
	}
	
	private void SaveVariables() {
		vh.controlObjects.Crouch=strRefs[(int)sendFloats[0]].ref1;
		vh.controlObjects.fireReference=strRefs[(int)sendFloats[0]].ref2;
		
		vh.controlObjects.isGrounded=strRefs[(int)sendFloats[1]].ref1;
		vh.controlObjects.jetFire=strRefs[(int)sendFloats[1]].ref2;
		
		vh.controlObjects.Run=strRefs[(int)sendFloats[2]].ref1;
		vh.controlObjects.Scope=strRefs[(int)sendFloats[2]].ref2;
		
		//Local to remote rate
		vh.remoteRate=sendFloats[3];

		aimTargetPos=new Vector3(sendFloats[4],sendFloats[5],sendFloats[6]);
		
		vh.controlObjects.surfaceTag=(int)sendFloats[7];
		
		//Time based packages (off ground)
		if (sendFloats.Length==11) {
			// If the schedule has fallen more than one updateRate behind, it restarts one frame
			// ago. For example, at Time.time 10.0 with nextUpdateTime 9.90, it resets to about
			// 9.98, then one point is added and the next slot becomes about 10.03.
			if (Time.time-updateRate>nextUpdateTime) {
				nextUpdateTime=Time.time-Time.deltaTime;
			}
			while (nextUpdateTime<Time.time) {
				nextUpdateTime+=updateRate;
				// Timestamps use totalTime, the receiver's own clock, so the speed in Update
				// measures local arrival spacing.
				points.Add(new Points(new Vector3(sendFloats[8],sendFloats[9],sendFloats[10]),totalTime));
				
				//Managing List to 3 entries for better resolution.
				if (points.Count>3) {
					points.RemoveAt(0);
				}
			}
		}
		
		CheckForUpdatingFiringState(vh.controlObjects.fireReference || vh.controlObjects.jetFire);
	}
	
	/// <summary>
	/// The owner works out its seat and weapon indexes and publishes them. Remotes read the same
	/// property and apply it only when it differs from the last value applied. Both then derive
	/// InsideCar.
	/// </summary>
	private void SetLessFrequentStates() {
		if (photonView.isMine) {
			//Sending vehicle id
			if (rs.vehicles.Count>0 && player.parent!=null) {
				currentParentName=player.parent.name;
				if (previousParentName!=currentParentName) {
					//Find if this vehicle is a registered one.
					vehicleref=-1.0f;
					for (int o=0;o<rs.vehicles.Count;o++) {
						// A vehicle matches by root name, and the seat by the parent's name; a
						// later matching seat check overwrites an earlier one.
						if (rs.vehicles[o].name==player.root.name) {
							if (rs.vehicles[o].driverSeat && rs.vehicles[o].driverSeat.name==player.parent.name) {
								vehicleref=o+0.01f;
							}
							if (rs.vehicles[o].gunnerSeat && rs.vehicles[o].gunnerSeat.name==player.parent.name) {
								vehicleref=o+0.02f;
								
								//For non flyroller vehicles we get the minigun
								if (rs.vehicles[o].gunnerSeat.GetComponent<VehicleMiniGun>()!=null) {
									vmg=rs.vehicles[o].gunnerSeat.GetComponent<VehicleMiniGun>();
								}
							}
							if (rs.vehicles[o].passengerSeat && rs.vehicles[o].passengerSeat.name==player.parent.name) {
								vehicleref=o+0.03f;
							}
						}
					}
					
					//Update changes
					previousParentName=currentParentName;
				}
			}
			else {
				vehicleref=-1.0f;
				previousParentName=string.Empty;
			}
			
			//Selected Weapons
			if (previousWeaponName!=vh.controlObjects.selectedWeapon) {
				// Indexes are looked up only when the primary weapon name changes; a change to the
				// secondary weapon alone is not picked up until then.
				for (int c=0;c<rmm.amm.miniWeaponList.Count;c++) {
					if (rmm.amm.miniWeaponList[c].name==vh.controlObjects.selectedWeapon) {
						primaryWeaponRef=c;
					}
					if (rmm.amm.miniWeaponList[c].name==vh.controlObjects.secondaryWeapon) {
						secondaryWeaponRef=c;
					}
				}
				previousWeaponName=vh.controlObjects.selectedWeapon;
			}
			
			lessFrequentStates=new Quaternion(vehicleref,playerTyping?1:0,primaryWeaponRef,secondaryWeaponRef);
			
			//Control with previous state
			if (previousStates.x!=lessFrequentStates.x || previousStates.y!=lessFrequentStates.y || previousStates.z!=lessFrequentStates.z || previousStates.w!=lessFrequentStates.w) {
				ExitGames.Client.Photon.Hashtable ht=new ExitGames.Client.Photon.Hashtable();
				ht.Add("UnfrequentStates",lessFrequentStates);
				photonView.owner.SetCustomProperties(ht);
				previousStates=lessFrequentStates;
			}
		}
		else {//Read from ClientList the local player
			if (photonView.owner.customProperties["UnfrequentStates"]!=null) {
				lessFrequentStates=(Quaternion)photonView.owner.customProperties["UnfrequentStates"];
				//Only changed value, control with previous state as well
				if (previousStates.x!=lessFrequentStates.x || previousStates.y!=lessFrequentStates.y || previousStates.z!=lessFrequentStates.z || previousStates.w!=lessFrequentStates.w) {
					vehicleref=lessFrequentStates.x;
					
					playerTyping=lessFrequentStates.y==1.0f;
					
					// Weapon names are applied only when both indexes fall within miniWeaponList.
					if ((int)lessFrequentStates.z>=0 && (int)lessFrequentStates.w>=0 && (int)lessFrequentStates.z<rmm.amm.miniWeaponList.Count && (int)lessFrequentStates.w<rmm.amm.miniWeaponList.Count) {
						vh.controlObjects.selectedWeapon=rmm.amm.miniWeaponList[(int)lessFrequentStates.z].name;
						vh.controlObjects.secondaryWeapon=rmm.amm.miniWeaponList[(int)lessFrequentStates.w].name;
					}
					
					//Only saved change.
					previousStates=lessFrequentStates;
				}
			}

		}
		
		//MUTUAL
		vh.controlObjects.InsideCar=vehicleref>-1.0f && (int)vehicleref<rs.vehicles.Count;
	}
	#endregion
	
	/// <summary>
	/// Every step is guarded, so this can run repeatedly or on a partly set-up object. Seat scripts
	/// lose their vh only if it is still this player's, so another occupant's claim is kept.
	/// </summary>
	private void ClearVehicle() {
		if (parentVehicle) {
			// The controller is switched off for one second after leaving the seat so the avatar
			// does not collide with the vehicle it just left. The coroutine is started only while
			// this component is enabled.
			if (enabled) {
				StopCoroutine("DelayCollision");
				StartCoroutine("DelayCollision");
			}
			
			parentVehicle=null;
		}
		
		if (vmg!=null) {
			if (vmg.vh==vh) {
				vmg.vh=null;
			}
			vmg=null;
		}
		
		if (ps!=null) {
			if (ps.vh==vh) {
				ps.vh=null;
			}
			ps=null;
		}
		
		if (df!=null) {
			if (df.vh==vh) {
				df.vh=null;
			}
			df=null;
		}
		
		if (vh!=null) {
			vh.disableRemoteWeapons=false;
		}
		
		if (rs && rs.vehicles.Count>0) {
			for (int n=0;n<rs.vehicles.Count;n++) {
				if (rs.vehicles[n].playersInside.Contains(pd)) {
					rs.vehicles[n].playersInside.Remove(pd);
				}
			}
		}
		
		//Reset player objects as vehicle is not parent anymore.
		if (player!=null) {
			player.eulerAngles=Vector3.zero;
		}	
	}
	
	IEnumerator DelayCollision() {
		controller.enabled=false;
		
		yield return new WaitForSeconds(1.0f);
		
		controller.enabled=true;
	}
	
	
	private void AddPlayerToVehiclePassengers(int index) {
		if (!rs.vehicles[index].playersInside.Contains(pd)) {
			rs.vehicles[index].playersInside.Add(pd);
			print ("Added PlayerDamage to vehicle playersInside list COUNT: "+rs.vehicles[index].playersInside.Count);
		}
	}
	
	/// <summary>
	/// Sent to all, including the sender, so the master also receives it for its own player.
	/// </summary>
	private void SingleFire() {
		photonView.RPC("SFire",PhotonTargets.All);
	}
	
	[RPC]
	private void SFire() {
		//I do not do anything at client gun, as projectiles are spawned by server only.
		//This message just activates visuals only for the client using his own weapon.
		//This way we avoid (again) abuse with send / spawn more projectiles.
		if (!photonView.isMine) {
			
			
			// Remote copies only play the shot visuals and sound; the existing note says
			// projectiles are spawned elsewhere.
			gunSelector.SendMessage("Fire",SendMessageOptions.RequireReceiver);
			
			//The content is checked if null, but for logs we do not transmit radar if CloakTeam or TeamMate teammates
			if (!vh.controlObjects.InvisibleRadar && !ts.teamMate) {
				rs.AddNewMark(transform.position);
			}
		}
		if (PhotonNetwork.isMasterClient) {
			CheckForUpdatingFiringState(true);
		}
	}
	
	private void PlayJumpSound() {
		photonView.RPC("PlayJumpSoundRemote",PhotonTargets.All);
	}
	
	[RPC]
	private void PlayJumpSoundRemote() {
		if (!photonView.isMine) {
			gameObject.SendMessage("PlayJumpSoundSync",SendMessageOptions.RequireReceiver);
		}
		
		//Counters if more than 5 autokick
		if (PhotonNetwork.isMasterClient) {
			jumpCount++;
			if (jumpCount>5) {
				uy.AddPlayer(photonView.owner);
			}
		}
	}
	
	private void PlayReloadAnimationCall(float duration) {
		// Others only, so the sender never runs the remote handler for its own reload.
		photonView.RPC("PlayReloadAnimationRemote",PhotonTargets.Others,duration);
	}
	
	[RPC]
	private void PlayReloadAnimationRemote(float duration) {
		//Set Value to VH so others will not transmit animations.
		vh.playReload=duration;
		
		//We send sound reload to all.
		if (!photonView.isMine) {
			gunSelector.SendMessage("PlayReloadSoundRemote",SendMessageOptions.RequireReceiver);
		}
	}
	
	/// <summary>
	/// Moves the owner to a random spawn of the opposite team's list: RedTeam goes to blue spawns,
	/// and any other team name to red. An effect RPC is sent at the old position and at the new
	/// one, each 1 unit above the feet.
	/// </summary>
	private void TP() {
		if (photonView.isMine) {
			Transform spawnPoint=null;
			if (rmm.teamName=="RedTeam") {
				spawnPoint=rmm.BlueSpawnPoints[UnityEngine.Random.Range(0,rmm.BlueSpawnPoints.Count)];
			}
			else {
				spawnPoint=rmm.RedSpawnPoints[UnityEngine.Random.Range(0,rmm.RedSpawnPoints.Count)];
			}
			
			//IN - OUT Spawn Effect
			photonView.RPC("SpawnTeleportEffect",PhotonTargets.All,new Vector3(transform.position.x,transform.position.y+1.0f,transform.position.z));
			//FINALIZE SERVER.
			transform.position=spawnPoint.position;
			//OUT - IN Spawn Effect.
			photonView.RPC("SpawnTeleportEffect",PhotonTargets.All,new Vector3(transform.position.x,transform.position.y+1.0f,transform.position.z));
		}
	}
	
	[RPC]
	private void SpawnTeleportEffect(Vector3 pos) {
		Instantiate(teleportEffect,pos,Quaternion.identity);
	}
	
	#region WEAPON_ITEM
	public void DestroyWeaponItem(string identificator) {
		photonView.RPC("DestroyWeaponItemRemote",PhotonTargets.All,identificator);
	}
	
	[RPC]
	private void DestroyWeaponItemRemote(string identificator) {
		//All from PLS for safex
		for (int n=0;n<opcs.items.Length;n++) {
			if (opcs.items[n].identificator==identificator) {
				opcs.items[n].QuickDeactivate ();
			}
		}
	}
	
	
	public void ThrowWeapon(string nm) {
		// The identifier is drawn once by the sender, from 1 to 9996 since the upper bound is
		// exclusive, and passed in the RPC, so every client tags its dropped item the same way and
		// DestroyWeaponItem can match it.
		photonView.RPC("ThrowWeaponRemote",PhotonTargets.All,nm,UnityEngine.Random.Range(1,9997).ToString());
	}
	
	[RPC]
	private void ThrowWeaponRemote(string nm, string identificator) {
		if (photonView.isMine) {
			// The payload is weapon name, loaded ammo, reserve ammo and identifier, joined by "§".
			// Only the owner sends real ammo; other clients send zeros.
			opcs.GetWeaponItem().Initialize(weaponSpawnObject.position,weaponSpawnObject.rotation,vh.controlObjects.selectedWeapon+"§"+vh.controlObjects.ammoCounter.ToString()+"§"+vh.controlObjects.reserveAmmo.ToString()+"§"+identificator);
		}
		else {
			opcs.GetWeaponItem().Initialize(weaponSpawnObject.position,weaponSpawnObject.rotation,vh.controlObjects.selectedWeapon+"§0§0§"+identificator) ;
		}
	}
	#endregion
	
	#region SendingCustomVariables
	/// <summary>
	/// Master only, and at most once per 25 seconds of network time per player. For example, after
	/// Setup zeroes both times, a packet at time 30 gives a gap of 30, over 25, so the
	/// "FiringStamp" is written.
	/// </summary>
	public void CheckForUpdatingFiringState(bool secondaryCondition) {
		if (PhotonNetwork.isMasterClient && secondaryCondition && photonView.viewID>0 && photonView.owner!=null) {
			if (lastPhotonTime-lastSetPhotonTime>25.0f) {
				lastSetPhotonTime=(float)PhotonNetwork.time;
				UpdateFiringState(photonView.owner,lastSetPhotonTime);
			}
		}
	}
	
	public static void UpdateFiringState(PhotonPlayer owner, float time) {
		ExitGames.Client.Photon.Hashtable t = new ExitGames.Client.Photon.Hashtable();
		t.Add("FiringStamp",time);
		owner.SetCustomProperties(t);
	}
	#endregion
	
	private void OnPhotonPlayerPropertiesChanged() {
		if (photonView && photonView.owner!=null && photonView.owner.customProperties["PlayerData"]!=null) {
			// The value from the "PlayerData" property is clamped to the range 0 to 999 before it
			// is stored.
			pd.eeddf=Mathf.Clamp((float)(photonView.owner.customProperties["PlayerData"]),0.0f,999.0f);
		}
	}
	
	[Serializable]
	public class StringBoolReferences {
		public bool ref1;
		public bool ref2;
		
		public StringBoolReferences(bool r1, bool r2) {
			ref1=r1;
			ref2=r2;
		}
	}
	
	[Serializable]
	public class Points {
		public Vector3 pos;
		public float timestamp;
		
		public Points(Vector3 p, float t) {
			pos=p;
			timestamp=t;
		}
	}
}
