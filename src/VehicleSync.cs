/*
 * Keeps a car or jet consistent across a Photon room by storing its driver, passenger and packed
 * pose in room custom properties whose keys start with n. On each tick of a fixed-rate loop in
 * Update, the client named as owner publishes a float array of engine audio, wheel and pose
 * values, and every other client reads the newest array and eases the vehicle, wheels and engine
 * sound toward it. Seats change through AssignOwner, ClearOwner, AssignPassenger and
 * ClearPassenger, and the master client clears seats of departed players. Start must run first,
 * since rmm, n and passengerSeatObject are set there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class VehicleSync : Photon.MonoBehaviour
{

	public bool jet;
	[HideInInspector]
	public Transform vehicleInitialPoint;
	public GameObject idlePoint;
	public GameObject passengerSeat;
	public Transform carPassenger;
	public GameObject leavePoints;
	public AudioSource engineAudio;
	public GameObject jetBody;
	public string ownerName;
	public GameObject allAudios;
	public MonoBehaviour sitIntoCar;
	public PhotonPlayer owner;
	public PhotonPlayer passenger;

	Vector3 correctCarPos;
	Quaternion correctCarRot;

	Quaternion wheelAngle;
	Quaternion wheelRotation;
	Vector2 volumePitch;

	public Transform[] frontWheels;
	public List<Transform> frontWheelChild;
	
	/// <summary>
	/// Tick length of the sync loop in Update: 0.055 s gives about 18 ticks per second.
	/// </summary>
	float updateRate = 0.055f;
	private float nextUpdateTime = 0;

	float speed;
	private Vector3 lastPosition;

	private RoomMultiplayerMenu rmm;

	string n;
	bool rideLeave;

	FlyController fc;
	Transform passengerSeatObject;
	bool checkClear;

	/// <summary>
	/// Holds one packed sample; the constructor keeps the list it is given rather than copying it.
	/// </summary>
	[System.Serializable]
	public class SharedData
	{
		public List<float> sharedData = new List<float>();
		
		public SharedData(List<float> data)
		{
			this.sharedData = data;
		}
	}

	/// <summary>
	/// Last samples written or read, trimmed to five; only the newest entry is ever read.
	/// </summary>
	List<SharedData> sharedDataBuffer = new List<SharedData>();

	void Start () {
		
		rmm = GameObject.FindWithTag("Network").GetComponent<RoomMultiplayerMenu>();
		allAudios.SetActive(false);
		engineAudio.gameObject.SetActive(false);

		// Suffixing the spawn point name keeps property keys distinct for vehicles whose base
		// names match.
		if(vehicleInitialPoint) name += vehicleInitialPoint.name;

		// n is captured once as the key prefix for the Owner, Passenger and SharedData properties,
		// so later renames do not change the keys.
		n = name;

		if(GetComponent<FlyController>()!=null){
			fc=GetComponent<FlyController>();
		}

		StartCoroutine(CheckGameMode());


		if(jet){
			passengerSeatObject = passengerSeat.transform;
		}else{
			passengerSeatObject = carPassenger;
		}

	}

	/// <summary>
	/// Waits 0.4 s, then disables the whole vehicle when the room's mode is Rambo.
	/// </summary>
	IEnumerator CheckGameMode()
	{
		yield return new WaitForSeconds(0.4f);
		if(rmm.GameMode=="Rambo"){
			gameObject.SetActive(false);
		}
	}
	
	int m_TimestampCount;

	internal struct State {
		internal Vector3 pos;
		internal Quaternion rot;
	}

	/// <summary>
	/// The newest state sits at index 0; Update shifts older ones toward index 9, and
	/// TransformInterpolation reads only index 0.
	/// </summary>
	State[] m_BufferedState = new State[10];

	void Update () {

		if(PhotonNetwork.connected && PhotonNetwork.room != null){

			Transform _transform = GetComponent<Transform>();

			// Outside play the vehicle is frozen and either returned to its spawn point, when
			// nobody holds a seat, or emptied by ejecting or releasing whoever does.
			if(rmm.gameStatus!="Play"){

				GetComponent<Rigidbody>().isKinematic = true;

				if(PhotonNetwork.room.customProperties[(n+"Owner").ToString()]==null&&PhotonNetwork.room.customProperties[(n+"Passenger").ToString()]==null)
				{
					transform.position=vehicleInitialPoint.position;
					transform.rotation=vehicleInitialPoint.rotation;	

					if(PhotonNetwork.isMasterClient)
					{
						// Only the master clears the stored pose, so one client writes the change;
						// with it gone, the spawn check in the play loop and OnJoinedRoom no
						// longer reuse a stale pose.
						if(PhotonNetwork.room.customProperties[(n+"SharedData").ToString()]!=null) {
					                ExitGames.Client.Photon.Hashtable setSharedValues = new ExitGames.Client.Photon.Hashtable(){{(n+"SharedData").ToString(),null}};
					                PhotonNetwork.room.SetCustomProperties(setSharedValues);
					        }
					}
					
					// A zero position marks no pose, which TransformInterpolation and OnJoinedRoom
					// both skip.
					correctCarPos=Vector3.zero;
					correctCarRot=Quaternion.identity;
					
					allAudios.SetActive(false);
					engineAudio.gameObject.SetActive(false);

				}else{

					// With a driver seated, LeaveCar is sent to the seat logic; otherwise
					// ClearOwner releases the property, which it does only when this client is the
					// owner.
					if(idlePoint.transform.childCount>0){
						sitIntoCar.SendMessage("LeaveCar");
					}else{
						ClearOwner();
					}

					if(passengerSeatObject.transform.childCount>0){
						passengerSeat.SendMessage("LeaveCar");
					}else{
						ClearPassenger();
					}

				}


			}else{

				// Leave points are active while either seat has a child.
				if(idlePoint.transform.childCount==0 && passengerSeatObject.transform.childCount==0){
					if(leavePoints.activeSelf){
						leavePoints.SetActive(false);
					}
				}else{
					if(!leavePoints.activeSelf){
						leavePoints.SetActive(true);
					}
				}

				// Example: after a stall with nextUpdateTime 5.0 and Time.time 5.3, nextUpdateTime
				// becomes 5.3 minus deltaTime and the loop below runs a single tick.
				if(Time.time - updateRate > nextUpdateTime){
					// We lost sync somehow, jump ahead to the last sent position. This is cheating, but works for smaller sync errors
					nextUpdateTime = Time.time - Time.deltaTime;
				}

				while(nextUpdateTime < Time.time) {
					// Execute fixed updates in case we missed some
					
					owner = PhotonNetwork.room.customProperties[(n+"Owner").ToString()] as PhotonPlayer;
					// owner has just been re-read from the room, replacing any local value set by
					// AssignOwner or ClearOwner.
					if(owner!=null)
					{
						ownerName = owner.name;
					}else{
						ownerName = "Null";
					}
					
					passenger = PhotonNetwork.room.customProperties[(n+"Passenger").ToString()] as PhotonPlayer;

					Rigidbody _rigidbody = GetComponent<Rigidbody>();

					if(owner == PhotonNetwork.player)
					{
						
						// A local owner with an empty driver seat and speed under 0.1 sends
						// CheckClear to the seat logic.
						if(idlePoint.transform.childCount==0&&speed<0.1f)
						{
							sitIntoCar.SendMessage("CheckClear");
						}

						// The owner turns physics on for a car always, and for a jet only while fc
						// is enabled.
						if(fc && fc.enabled || !jet){
							if(_rigidbody.isKinematic || _rigidbody.useGravity==false){
								_rigidbody.isKinematic = false;
								_rigidbody.useGravity=true;
							}
						}
						
						if(jet){
							GetComponent<Rigidbody>().freezeRotation=true;
						}
						
						// Samples are published only above speed 0.3, so a parked vehicle keeps
						// its last published pose.
						if(speed>0.3f)
						{


							correctCarPos = _transform.position;
							correctCarRot = _transform.rotation;
							
							if(!jet){
								wheelAngle= frontWheels[0].localRotation;
								wheelRotation = frontWheelChild[0].localRotation;
							}

							float[] sharedDataArray;

							// Car layout (17): 0-1 volume and pitch, 2-5 wheel angle, 6-9 wheel
							// rotation, 10-12 position, 13-16 rotation. Jet layout (9): 0-1 volume
							// and pitch, 2-4 position, 5-8 rotation. Every reader uses these same
							// indices.
							if(!jet){
								sharedDataArray = new float[17]{engineAudio.volume, engineAudio.pitch, wheelAngle.x, wheelAngle.y, wheelAngle.z, wheelAngle.w, wheelRotation.x, wheelRotation.y, wheelRotation.z, wheelRotation.w, correctCarPos.x, correctCarPos.y, correctCarPos.z, correctCarRot.x, correctCarRot.y, correctCarRot.z, correctCarRot.w};
							}else{
								sharedDataArray = new float[9]{engineAudio.volume, engineAudio.pitch, correctCarPos.x, correctCarPos.y, correctCarPos.z, correctCarRot.x, correctCarRot.y, correctCarRot.z, correctCarRot.w};
							}
							
							sharedDataBuffer.Add(new SharedData(sharedDataArray.ToList()));
							
							if(sharedDataBuffer.Count>5)
								sharedDataBuffer.Remove(sharedDataBuffer[0]); 

							// Only the newest sample is sent, overwriting the SharedData property.
							ExitGames.Client.Photon.Hashtable setSharedValues = new ExitGames.Client.Photon.Hashtable(){{(n+"SharedData").ToString(), sharedDataBuffer[sharedDataBuffer.Count-1].sharedData.ToArray()}};
							PhotonNetwork.room.SetCustomProperties(setSharedValues);

							// A driver who left while still moving triggers ClearOwner; rideLeave,
							// set by ClearOwner, stops a new release from starting on every tick.
							if(idlePoint.transform.childCount==0&&rideLeave==false)
							{
								ClearOwner();
							}
						}
					
					}
			
					// A remote owner's vehicle is only mirrored here, so physics is kinematic and
					// the pose comes from the room.
					if(owner != null && owner != PhotonNetwork.player)
					{
						
						_rigidbody.isKinematic = true;

						if(jet){
							if(jetBody.transform.localEulerAngles!=Vector3.zero){
								jetBody.transform.localEulerAngles=Vector3.zero;
							}
						}
						
						float[] sharedDataArrayReceived = PhotonNetwork.room.customProperties[(n+"SharedData").ToString()] as float[];
						// The length check against the layout skips a missing or short array,
						// leaving the previous values in place.
						if(sharedDataArrayReceived!=null && sharedDataArrayReceived.Length>=(jet?9:17))
						{
							
							sharedDataBuffer.Add(new SharedData(sharedDataArrayReceived.ToList()));
							
							if(sharedDataBuffer.Count>5)
								sharedDataBuffer.Remove(sharedDataBuffer[0]); 

							if(!jet){
								volumePitch  = new Vector2(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[0],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[1]);
								
								wheelAngle   = new Quaternion(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[2], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[3], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[4], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[5]);
								wheelRotation   = new Quaternion(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[6], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[7], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[8], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[9]);
								
								correctCarPos = new Vector3 (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[10],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[11],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[12]);
								correctCarRot = new Quaternion (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[13],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[14],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[15],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[16]);
							}else{
								volumePitch  = new Vector2(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[0],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[1]);
								correctCarPos = new Vector3 (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[2],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[3],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[4]);
								correctCarRot = new Quaternion (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[5],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[6],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[7],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[8]);
							}
							
						}

						if(sharedDataBuffer.Count>0)
						{
							
							// Shifts every state one slot back, then stores the newest pose at
							// index 0.
							for (var i=m_BufferedState.Length-1; i>=1; i--)
							{
								m_BufferedState[i] = m_BufferedState[i-1];
							}
							
							State state;
							state.pos = correctCarPos;
							state.rot = correctCarRot;
							
							m_BufferedState[0] = state;
							
							m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
						}
							
					}
					
					// With no owner and no stored pose, the vehicle is held at its spawn point on
					// every tick.
					if(owner == null && PhotonNetwork.room.customProperties[(n+"SharedData").ToString()] == null)
					{
					
						_transform.position = vehicleInitialPoint.position;
						_transform.rotation = vehicleInitialPoint.rotation;		
						
					}

					nextUpdateTime += updateRate;
				}

				// idlePoint is active for the local owner and hidden while another client owns the
				// vehicle.
				if(owner!=null){

					if(owner==PhotonNetwork.player){

						if(idlePoint.activeSelf==false){
							idlePoint.SetActive(true);
						}

					}else{

						if(idlePoint.activeSelf==true){
							idlePoint.SetActive(false);
						}

					}

					checkClear=false;
				}else{



					// checkClear limits the activation and CheckClear message to once per unowned
					// stretch; it resets when an owner appears.
					if(checkClear==false){
						if(idlePoint.activeSelf==false){
							idlePoint.SetActive(true);
							idlePoint.SendMessage("CheckClear", SendMessageOptions.DontRequireReceiver);
						}
						checkClear=true;
					}
			
					// A vehicle below y = -100 is put back at its spawn point.
					if(transform.position.y < -100){

						transform.position = vehicleInitialPoint.position;
						transform.rotation = vehicleInitialPoint.rotation;
					}

					if(jet){
						if(jetBody.transform.localEulerAngles!=Vector3.zero){
							jetBody.transform.localEulerAngles=Vector3.zero;
						}
					}


				}

				if(sharedDataBuffer.Count>0)
				{

					if(owner != null && owner != PhotonNetwork.player)
					{
						
						if(!jet){
							for(int wc =0; wc<frontWheels.Length; wc++)
							{
								// Lerp factor deltaTime*25: at 60 fps about 0.42, so each frame
								// closes roughly 42% of the remaining gap to the received wheel
								// pose.
								frontWheels[wc].localRotation = Quaternion.Lerp(frontWheels[wc].localRotation, wheelAngle, Time.deltaTime * 25);
							}
							
							for(int wc =0; wc<frontWheelChild.Count; wc++)
							{
								frontWheelChild[wc].localRotation = Quaternion.Lerp(frontWheelChild[wc].localRotation, wheelRotation, Time.deltaTime * 25);
							}
						}

						// deltaTime*18 at 60 fps moves 0.3 of the way toward the received volume
						// and pitch each frame.
						engineAudio.volume = Mathf.Lerp(engineAudio.volume, volumePitch.x, Time.deltaTime * 18);
						engineAudio.pitch = Mathf.Lerp(engineAudio.pitch, volumePitch.y, Time.deltaTime * 18);
						
					}

					if(owner != null && owner != PhotonNetwork.player)
					{
						TransformInterpolation();
						
					}

				}

				// An unowned vehicle is silent and frozen: kinematic with gravity off.
				if(owner==null){
					
					allAudios.SetActive(false);
					engineAudio.gameObject.SetActive(false);
					
					GetComponent<Rigidbody>().isKinematic = true;
					GetComponent<Rigidbody>().useGravity = false;		
					
				}else if (owner == PhotonNetwork.player)
				{

					// The local owner hears all audio only while the driver seat is occupied;
					// remote clients hear only the engine.
					if(idlePoint.transform.childCount>0){
						allAudios.SetActive(true);
						engineAudio.gameObject.SetActive(true);
						if(!engineAudio.isPlaying){
							engineAudio.Play();
						}
					}else{
						allAudios.SetActive(false);
						engineAudio.gameObject.SetActive(false);
					}

					
				}else{
					
					allAudios.SetActive(false);
					engineAudio.gameObject.SetActive(true);
					
					if(!engineAudio.isPlaying){
						engineAudio.Play();
					}
					
				}

			}

		}
		
	}

	/// <summary>
	/// Photon room-join callback: places the vehicle at the last published pose, if any, using the
	/// same layout and length check as Update.
	/// </summary>
	void OnJoinedRoom()
	{
		GetComponent<Rigidbody>().isKinematic = true;

		float[] sharedDataArrayReceived = PhotonNetwork.room.customProperties[(n+"SharedData").ToString()] as float[];
		if(sharedDataArrayReceived!=null && sharedDataArrayReceived.Length>=(jet?9:17))
		{
			sharedDataBuffer.Add(new SharedData(sharedDataArrayReceived.ToList()));

			if(sharedDataBuffer.Count>5)
				sharedDataBuffer.Remove(sharedDataBuffer[0]); 

			if(!jet){
				volumePitch  = new Vector2(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[0],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[1]);

				wheelAngle   = new Quaternion(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[2], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[3], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[4], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[5]);
				wheelRotation   = new Quaternion(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[6], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[7], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[8], sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[9]);

				correctCarPos = new Vector3 (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[10],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[11],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[12]);
				correctCarRot = new Quaternion (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[13],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[14],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[15],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[16]);
			}else{
				volumePitch  = new Vector2(sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[0],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[1]);
				correctCarPos = new Vector3 (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[2],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[3],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[4]);
				correctCarRot = new Quaternion (sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[5],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[6],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[7],sharedDataBuffer[sharedDataBuffer.Count-1].sharedData[8]);
			}

		}
		
		// A zero position means no valid pose arrived, so the spawn transform is kept.
		if(correctCarPos!=Vector3.zero){
			transform.position = correctCarPos;
			transform.rotation = correctCarRot;	
		}

	}

	void FixedUpdate()
	{

		// A seated driver stops every coroutine here, including a pending owner release or reset,
		// and the next leave may start a release again.
		if(idlePoint.transform.childCount>0){
			StopAllCoroutines();
			rideLeave=false;
		}
		
		// speed is the displacement since the last fixed step times 100; a car ignores height, a
		// jet does not. Example: 0.004 units moved gives 0.4, above the 0.3 publish threshold.
		// Non-owners always read 0.
		if(owner == PhotonNetwork.player) 
		{
			if(!jet){
				speed = ((new Vector3(transform.position.x, 0, transform.position.z) - lastPosition).magnitude) * 100;
				lastPosition = new Vector3(transform.position.x,0,transform.position.z);
			}else{
				speed = ((new Vector3(transform.position.x, transform.position.y, transform.position.z) - lastPosition).magnitude) * 100;
				lastPosition = new Vector3(transform.position.x,transform.position.y,transform.position.z);
			}
		}else{
			speed=0;
		}


	}

	void TransformInterpolation()
	{
		// Only the newest buffered state is used; at 60 fps deltaTime*17 closes about 28% of the
		// gap per frame, and a zero position means nothing has arrived yet.
		State latest=m_BufferedState[0];

		if(latest.pos!=Vector3.zero){
			transform.position = Vector3.Lerp(transform.position, latest.pos , Time.deltaTime * 17);
			transform.rotation = Quaternion.Lerp(transform.rotation, latest.rot , Time.deltaTime * 17);
		}

	}

	/// <summary>
	/// Defers the seat check by 0.15 s; the owner seen then is whatever Update last read from the
	/// room, and EnterCar is sent only when it is null.
	/// </summary>
	void EnterToCar()
	{
		StartCoroutine(EnterToCarCheck());
	}

	IEnumerator EnterToCarCheck()
	{
		yield return new WaitForSeconds(0.15f);

		if(owner==null){
			sitIntoCar.SendMessage("EnterCar", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Claims the driver seat locally and in the room; other clients see it on their next sync
	/// tick.
	/// </summary>
	void AssignOwner()
	{

		owner = PhotonNetwork.player;
		
		ExitGames.Client.Photon.Hashtable setVehicleOwner = new ExitGames.Client.Photon.Hashtable(){{(n+"Owner").ToString(), owner}};
		PhotonNetwork.room.SetCustomProperties(setVehicleOwner);

	}

	void ClearOwner()
	{

		// Only the client that owns the vehicle may release it.
		if(owner != PhotonNetwork.player){
			return;
		}

		rideLeave=true;

		// For a jet, idlePoint is switched off and on again in the same call before the release
		// starts.
		if(jet){
			idlePoint.SetActive(false);
			idlePoint.SetActive(true);
		}

		// The release waits in _ClearOwner; meanwhile a jet is left to fall with gravity and free
		// rotation.
		StartCoroutine(_ClearOwner());

		if(jet){
			GetComponent<Rigidbody>().freezeRotation=false;
			GetComponent<Rigidbody>().useGravity=true;


		  if(jetBody.transform.localEulerAngles!=Vector3.zero){
			jetBody.transform.localEulerAngles=Vector3.zero;
		  }
		}

	}

	/// <summary>
	/// Waits until speed drops to 0.6 for a jet or 0.3 for a car, then gives up ownership if still
	/// held and refreezes a jet. Since speed is 0 on a non-owner, losing ownership meanwhile ends
	/// the wait at once.
	/// </summary>
	IEnumerator _ClearOwner()
	{
		float tempSpeed=0;

		if(jet){
			tempSpeed=0.6f;
		}else{
			tempSpeed=0.3f;
		}

		while(speed>tempSpeed)
		{
			yield return null;
		}
		
		if(owner == PhotonNetwork.player)
		{
			
			owner=null;
			
			ExitGames.Client.Photon.Hashtable setVehicleOwner = new ExitGames.Client.Photon.Hashtable(){{(n+"Owner").ToString(), null}};
			PhotonNetwork.room.SetCustomProperties(setVehicleOwner);		

		}
		rideLeave=false;

		if(jet){
		  GetComponent<Rigidbody>().freezeRotation=true;
		  GetComponent<Rigidbody>().useGravity=false;
		}
	}

	void AssignPassenger()
	{
		passenger = PhotonNetwork.player;
		
		ExitGames.Client.Photon.Hashtable setVehiclePassenger = new ExitGames.Client.Photon.Hashtable(){{(n+"Passenger").ToString(), passenger}};
		PhotonNetwork.room.SetCustomProperties(setVehiclePassenger);
		
	}
	
	/// <summary>
	/// Only the local passenger clears the Passenger property.
	/// </summary>
	void ClearPassenger()
	{

		if(passenger == PhotonNetwork.player)
		{
			
			passenger=null;
			
			ExitGames.Client.Photon.Hashtable setVehiclePassenger = new ExitGames.Client.Photon.Hashtable(){{(n+"Passenger").ToString(), null}};
			PhotonNetwork.room.SetCustomProperties(setVehiclePassenger);		

		}
		
	}

	void OnPhotonPlayerDisconnected( PhotonPlayer otherPlayer )
	{
		resetOwner ( otherPlayer );
	}
	
	/// <summary>
	/// Only the master client writes, so a single client clears the departed player's seats; each
	/// seat is compared and cleared on its own.
	/// </summary>
	void resetOwner(PhotonPlayer otherPlayer)
	{
		
		if(PhotonNetwork.isMasterClient == true)
		{

			if(owner==otherPlayer)
			{
				
				owner=null;
				
				ExitGames.Client.Photon.Hashtable setVehicleOwner = new ExitGames.Client.Photon.Hashtable(){{(n+"Owner").ToString(), null}};
				PhotonNetwork.room.SetCustomProperties(setVehicleOwner);
			}

			if(passenger==otherPlayer)
			{
				
				passenger=null;

				ExitGames.Client.Photon.Hashtable setVehiclePassenger = new ExitGames.Client.Photon.Hashtable(){{(n+"Passenger").ToString(), null}};
				PhotonNetwork.room.SetCustomProperties(setVehiclePassenger);
			}
			
		}
		
	}

	/// <summary>
	/// When a player joins, the local owner writes the Owner property again.
	/// </summary>
	void OnPhotonPlayerConnected()
	{

		if(owner==PhotonNetwork.player)
		{
			
			ExitGames.Client.Photon.Hashtable setVehicleOwner = new ExitGames.Client.Photon.Hashtable(){{(n+"Owner").ToString(), owner}};
			PhotonNetwork.room.SetCustomProperties(setVehicleOwner);
			
			print("playerConnected!_!_!_!_!_!_!_!_!_!");
		}
		
	}

	/// <summary>
	/// Sends FellDown to the first child of each occupied seat, then clears the stored pose once
	/// the vehicle stops.
	/// </summary>
	void FellDownVehicle()
	{
		print("Vehicle Fell Down!");
		
		if(idlePoint.transform.childCount>0){
			idlePoint.transform.GetChild(0).gameObject.SendMessage("FellDown");
		}
		
		if(passengerSeatObject.transform.childCount>0){
			passengerSeatObject.transform.GetChild(0).gameObject.SendMessage("FellDown");
		}

		StartCoroutine(resetJetPos());

	}
	
	/// <summary>
	/// Waits for speed to be exactly 0, which is immediate on non-owners, then clears SharedData;
	/// with no owner, the next sync tick holds the vehicle at its spawn point.
	/// </summary>
	IEnumerator resetJetPos()
	{
		while(speed!=0)
		{
			yield return null;
		}

		if(PhotonNetwork.room.customProperties[(n+"SharedData").ToString()]!=null) {
		        ExitGames.Client.Photon.Hashtable setSharedValues = new ExitGames.Client.Photon.Hashtable(){{(n+"SharedData").ToString(),null}};
		        PhotonNetwork.room.SetCustomProperties(setSharedValues);
		}

	}

}
