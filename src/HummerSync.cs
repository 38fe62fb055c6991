/*
 * Synchronizes a drivable vehicle over Photon through room custom properties keyed by the
 * GameObject name: an owner view ID, the driver player, and a float pair of HP and respawn time.
 * Start builds the keys and reads tuning values. FixedUpdate then polls the properties every 0.25
 * seconds to switch physics scripts, audio, wheels, cameras, damage effects and respawn state. A
 * changed owner ID makes AssignPhotonView rebuild the PhotonView with that ID; its owner streams
 * motion, steering, horn and audio levels, which other clients smooth toward in Update. HP
 * reductions from hits are written back only by the client whose view is mine.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using System.Collections.Generic;

public class HummerSync : Photon.MonoBehaviour
{
	public Texture vehicleIcon;
	/// <summary>
	/// When true, Start skips the sound, car controller and axle lookups, GetData adds 500 to the
	/// base value, and gravity is off while a driver is stored.
	/// </summary>
	public bool jetShip;
	
	public GameObject vehicleBody;
	public Transform CoM;
	
	public Transform driverSeat;
	public Transform gunnerSeat;
	
	public GameObject vehicleCamera;
	public GameObject gunnerCamera;
	public Driver passengerSeat;
	
	public GameObject passengerDoor;
	
	public GameObject destroyedVehicle;
	public ParticleSystem lowDamage;
	public ParticleSystem mediumDamage;
	public ParticleSystem highDamage;
	
	public AudioSource carHorn;
	/// <summary>
	/// Enabled only on the client whose player is stored as driver in the room; disabled everywhere
	/// else and whenever there is no driver.
	/// </summary>
	public MonoBehaviour[] carComponents;
	/// <summary>
	/// Wheel scripts are toggled together with the trigger flag of the collider on each wheel's
	/// first grandchild: trigger while enabled, solid while disabled.
	/// </summary>
	public Wheel[] wheels;
	/// <summary>
	/// Every listed player receives explosion damage when the vehicle's HP drops below zero.
	/// </summary>
	public List<PlayerDamage> playersInside = new List<PlayerDamage>();
	public GameObject[] doorPoints;
	public MonoBehaviour[] gunnerMouseLooks;
	
	/// <summary>
	/// Room property keys built in Start from the GameObject name, so two vehicles with the same
	/// name would share one set of properties.
	/// </summary>
	private string vehicleOwnerIDProperties = string.Empty;
	private string vehicleOwnerProperties = string.Empty;
	private string vehicleHPProperties = string.Empty;
	/// <summary>
	/// Last owner view ID seen in the room; the master client sets it to -1 after issuing a fresh
	/// ID so the next poll sees that ID as a change.
	/// </summary>
	private int currentOwnerID = 0;
	private SoundController sc;
	/// <summary>
	/// Fallback returned by GetData when no VehicleData entry exists.
	/// </summary>
	private float someValue = 8046f;
	/// <summary>
	/// Volume in x and pitch in y for each entry of carAudios, in the same index order, rebuilt on
	/// every send and replaced on every receive.
	/// </summary>
	private Vector2[] audioSourceData;
	public AudioSource[] carAudios;
	
	public bool haveDriver = false;
	
	/// <summary>
	/// Horizontal distance moved since the previous FixedUpdate, times 100; vertical motion is
	/// ignored. For example, 0.01 units sideways in one step gives 1.
	/// </summary>
	public float speed = 0f;
	private Vector3 lastPosition = Vector3.zero;
	
	private Transform vehicle;
	
	private Rigidbody vehicleRigidbody;
	
	[HideInInspector]
	public float currentHPData = 0f;
	/// <summary>
	/// Copy of element 1 of the HP property: 0 while alive, otherwise the PhotonNetwork.time after
	/// which the vehicle may return.
	/// </summary>
	private float respawnTime = 0;
	/// <summary>
	/// FixedUpdate runs its poll body once per updateRate seconds, with nextUpdateTime holding the
	/// next due time.
	/// </summary>
	private float updateRate = 0.25f;
	private float nextUpdateTime = 0.0F;
	/// <summary>
	/// Multiplied by Time.deltaTime as the Lerp factor in Update; at 60 frames per second that
	/// closes 0.3 of the remaining gap each frame.
	/// </summary>
	private float positionSmoother = 18f;
	
	[HideInInspector]
	public Transform spawnPoint;
	
	/// <summary>
	/// One received snapshot. m_BufferedState holds up to 20 of them with the newest at index 0,
	/// and m_TimestampCount counts how many are filled.
	/// </summary>
	private struct State
	{
		internal double timestamp;
		internal Vector3 pos;
		internal Vector3 velocity;
		internal Quaternion rot;
		internal Vector3 angularVelocity;
	}
	
	private State[] m_BufferedState = new State[20];
	private int m_TimestampCount;
	/// <summary>
	/// False while AssignPhotonView is rebuilding the view, which keeps the master client from
	/// treating the temporarily ownerless view as abandoned.
	/// </summary>
	private bool finishedAssigningPhotonView = true;

	private RoomMultiplayerMenu rmm;
	private xXx88 dataHolder;
	/// <summary>
	/// Result of GetData. ColorHelper.vcnst minus this is the full HP used on reset and for the
	/// damage-effect thresholds.
	/// </summary>
	private float vdt;
	private float vhp;
	/// <summary>
	/// Name looked up in miniWeaponList; Start stores the matching index as wp and its damage.torso
	/// as explosionRadius for the wreck's explosion.
	/// </summary>
	private string itemName = "ExplodedVehicle";
	private float explosionRadius = 0f;
	private int wp;
	private InputManager im;
	private bool noOwner = true;
	/// <summary>
	/// True only when our player is the stored driver and the driver seat has a child.
	/// </summary>
	private bool weAreDriver = false;
	/// <summary>
	/// Set from input by the driver and sent as the y component of the fourth data vector; other
	/// clients set it from received data.
	/// </summary>
	private bool doHorn = false;
	private AxisCarController acc;
	private Axles ax;
	
	//Setup data
	public bool setupDone = false;
	/// <summary>
	/// Damage used by DoDamage for the codes -1 and -2; GetData replaces both from VehicleData.
	/// </summary>
	private float dmgBullet = 15f;
	private float dmgExplosive = 45f;

	//Keep sending data for 15 seconds if gamestarts, or if somebody connects
	public bool keepSending = false;

	//Detects if vehicle is flipped for a little while, resets vehicle in that case
	public float flippedVehicleTimer = 0f;

	/// <summary>
	/// Remembers the last status seen so the reset to spawn runs only on the transition into Play.
	/// </summary>
	private string previousGameStatus = string.Empty;

	//Destroyed vehicle object
	private GameObject dvo;

	/// <summary>
	/// Coroutine that prepares keys, cameras, the audio list and tuning data, then waits until a
	/// room exists. Once it does, the master client publishes a fresh owner ID, and only after that
	/// is FixedUpdate allowed to run.
	/// </summary>
	IEnumerator Start()
	{
		setupDone = false;

		vehicle = transform;

		vehicleRigidbody = rigidbody;
		
		vehicleOwnerIDProperties = gameObject.name + " ownerID";
		vehicleOwnerProperties = gameObject.name + " owner";
		vehicleHPProperties = gameObject.name + " HP";

		for (int i = 0; i < doorPoints.Length; i++)
		{
			doorPoints[i].SetActive(false);
		}

		vehicleCamera.transform.parent = null;
		
		if(vehicleCamera.activeSelf)
		{
			vehicleCamera.SetActive(false);
		}
		
		if(gunnerCamera && gunnerCamera.activeSelf)
		{
			gunnerCamera.SetActive(false);
		}
		
		if(!jetShip)
		{
			sc = gameObject.GetComponent<SoundController>();
			acc = gameObject.GetComponent<AxisCarController>();
			ax = gameObject.GetComponent<Axles>();
		}
		
		//Find server functions for data
		dataHolder = GameObject.FindWithTag("xxx8").GetComponent<xXx88>();
		
		// dataHolder has to be found first because GetData reads its propFiles.
		vdt = GetData();
		
		lowDamage.gameObject.SetActive(false);
		mediumDamage.gameObject.SetActive(false);
		highDamage.gameObject.SetActive(false);
		
		GameObject ntwrkObj = GameObject.FindWithTag("Network");
		
		rmm = ntwrkObj.GetComponent<RoomMultiplayerMenu>();
		im = ntwrkObj.GetComponent<InputManager>();

		if(gunnerCamera)
		{
			gunnerCamera.camera.fieldOfView = ColorHelper.defaultFOV;
		}
		
		for (int i = 0; i < gunnerMouseLooks.Length; i++)
		{
			gunnerMouseLooks[i].enabled = false;
		}
		
		if(!jetShip)
		{
			// carAudios holds the 11 fixed sources at indices 0 to 10, then every skid source,
			// then every rolling-noise source. For example, 4 of each give 19 slots, with the
			// rolling sources at 15 to 18. Received audio levels are matched by index, so every
			// client must build the same order.
			int size = 11 + sc.skidSource.Length + sc.rollingNoiseSource.Length;
			carAudios = new AudioSource[size];
			
			carAudios[0] = sc.engineThrottleSource;
			carAudios[1] = sc.engineNoThrottleSource;
			carAudios[2] = sc.startEngineSource;
			carAudios[3] = sc.transmissionSource;
			carAudios[4] = sc.brakeNoiseSource;
			carAudios[5] = sc.crashHiSpeedSource;
			carAudios[6] = sc.crashLowSpeedSource;
			carAudios[7] = sc.scrapeNoiseSource;
			carAudios[8] = sc.ABSTriggerSource;
			carAudios[9] = sc.shiftTriggerSource;
			carAudios[10] = sc.windSource;
			int lastIndex = 10;
			for (int i = 0; i < sc.skidSource.Length; i++)
			{
				lastIndex++;
				carAudios[lastIndex] = sc.skidSource[i];
			}
			
			for (int i = 0; i < sc.rollingNoiseSource.Length; i++)
			{
				lastIndex++;
				carAudios[lastIndex] = sc.rollingNoiseSource[i];
			}
		}

		// If several entries share the name, the last one wins.
		for (int i = 0; i < rmm.amm.miniWeaponList.Count; i++)
		{
			if(rmm.amm.miniWeaponList[i].name == itemName)
			{
				wp = i;
				explosionRadius = rmm.amm.miniWeaponList[i].damage.torso;
			}
		}
		
		//Wait for room to be set
		while(PhotonNetwork.room == null)
		{
			yield return null;
		}

		//Run once (set "owner" to null, and up the ownerID)
		if(PhotonNetwork.isMasterClient)
		{
			// An empty owner key writes only the ID and leaves the driver property untouched.
			SetNewVehicleOwner(vehicleOwnerIDProperties, PhotonNetwork.AllocateViewID(), string.Empty, null);
		}

		setupDone = true;
	}
	
	/// <summary>
	/// Parses the VehicleData entry as dash-separated numbers: index 0 is the base value, 1 the
	/// bullet damage and 2 the explosive damage. For example, "100-15-45" returns 100 (600 for a
	/// jet ship) and sets dmgBullet to 15 and dmgExplosive to 45. Without the entry the field
	/// defaults stay and someValue is returned.
	/// </summary>
	float GetData()
	{
		for (int a = 0; a < dataHolder.propFiles.Count; a++)
		{
			if(dataHolder.propFiles[a].name == "VehicleData")
			{
				string[] retData = dataHolder.propFiles[a].variable.Split('-');
				
				dmgBullet = float.Parse(retData[1]);
				dmgExplosive = float.Parse(retData[2]);
				
				if(!jetShip)
				{
					return float.Parse(retData[0]);
				}
				else
				{
					return float.Parse(retData[0]) + 500f;
				}
			}
		}
		
		if(!jetShip)
		{
			return someValue;
		}
		else
		{
			return someValue + 500f;
		}
	}
	
	private void FixedUpdate()
	{
		//Stop everything until room is set
		if(PhotonNetwork.room == null || !setupDone) return;

		// Mirrors whether a driver player is stored in the room; EnterDriverSeatCheck relies on
		// this value from the last physics step.
		haveDriver = (PhotonNetwork.room.customProperties[vehicleOwnerProperties]!=null) ? true : false;
		
		speed = (new Vector3(vehicle.position.x, 0, vehicle.position.z) - lastPosition).magnitude * 100;
		lastPosition = new Vector3(vehicle.position.x, 0, vehicle.position.z);

		//Reset vehicle if flipped for a while
		if(photonView!=null && photonView.isMine)
		{
			// A local z angle between 145 and 215 means the vehicle is on its roof. After more
			// than 90 accumulated seconds the owner moves it to spawnPoint, and the timer returns
			// to zero once it is upright.
			if(vehicle.localEulerAngles.z > 145 && vehicle.localEulerAngles.z < 215)
			{
				flippedVehicleTimer += Time.deltaTime;
				if(flippedVehicleTimer > 90f)
				{
					vehicle.position = spawnPoint.position;
					vehicle.rotation = spawnPoint.rotation;
				}
			}
			else flippedVehicleTimer = 0f;
		}

		if(passengerDoor != null)
		{
			// The door is shown only while the passenger seat's vh is false and the seat has no
			// children.
			passengerDoor.SetActive(!passengerSeat.vh && passengerSeat.transform.childCount==0);
		}

		// If polling has fallen more than one interval behind, the schedule restarts from the
		// previous frame, so the loop below runs once instead of catching up many times.
		if (Time.time - updateRate > nextUpdateTime)
		{
			nextUpdateTime = Time.time - Time.deltaTime;
		}
		
		while (nextUpdateTime < Time.time)
		{
			nextUpdateTime += updateRate;
			
			//Set car HP at server and reset all of the damage
			if(rmm.gameStatus != "Play")
			{
				previousGameStatus = string.Empty;

				if (PhotonNetwork.isMasterClient)
				{
					if(currentHPData != ColorHelper.vcnst - vdt)
					{
						SetupData(ColorHelper.vcnst - vdt, 0f);
					}
				}
			}
			else
			{
				// On entering Play, the owner (or a vehicle with no view yet) returns to spawn,
				// and the owner streams its state for 15 seconds so others see the reset.
				if(rmm.gameStatus == "Play" && previousGameStatus != rmm.gameStatus)
				{
					if(photonView == null || photonView.isMine)
					{
						vehicle.position = spawnPoint.position;
						vehicle.rotation = spawnPoint.rotation;

						if(photonView!=null && photonView.isMine)
						{
							StopCoroutine("KeppSendingData");
							StartCoroutine("KeppSendingData");	
						}
					}

					previousGameStatus = rmm.gameStatus;
				}
			}
			
			//Check for new owner
			if(PhotonNetwork.room.customProperties[vehicleOwnerIDProperties] != null)
			{
				//Check for ownerID change
				if(currentOwnerID != (int)PhotonNetwork.room.customProperties[vehicleOwnerIDProperties])
				{
					currentOwnerID = (int)PhotonNetwork.room.customProperties[vehicleOwnerIDProperties];
					StopCoroutine("AssignPhotonView");
					StartCoroutine("AssignPhotonView", currentOwnerID);
					print("Assigned new photonView");
				}
				else
				{
					//If player leaves vehicle set this vehicle to no owner
					if(finishedAssigningPhotonView && photonView!=null && photonView.owner == null && currentOwnerID >= 0 && PhotonNetwork.isMasterClient)
					{
						SetNewVehicleOwner(vehicleOwnerIDProperties, PhotonNetwork.AllocateViewID(), string.Empty, null);
						SetupData(ColorHelper.vcnst - vdt, 0f);
						print("Vehicle Owner is Null, set new ID by masterClient");
						currentOwnerID = -1;
					}
				}
			}
			else
			{
				if(PhotonNetwork.isMasterClient)
				{
					SetNewVehicleOwner(vehicleOwnerIDProperties, PhotonNetwork.AllocateViewID(), string.Empty, null);
					print("Vehicle setting viewID by MasterClient");
				}
			}
			
			// While a driver is stored, audio is switched on and each client decides whether it
			// runs the physics scripts.
			if(PhotonNetwork.room.customProperties[vehicleOwnerProperties]!=null)
			{
				if(carAudios != null)
				{
					for (int i = 0; i < carAudios.Length; i++)
					{
						if(!carAudios[i].gameObject.activeSelf)
						{
							carAudios[i].gameObject.SetActive(true);
							carAudios[i].Play();
						}
					}
				}
				
				noOwner = false;
				
				//Check for driver change
				if(PhotonNetwork.player != (PhotonPlayer)PhotonNetwork.room.customProperties[vehicleOwnerProperties])
				{
					//We are not the driver, don't run vehicle physics
					for (int i = 0; i < carComponents.Length; i++)
					{
						carComponents[i].enabled = false;
					}
					
					if(vehicleCamera && vehicleCamera.activeSelf)
					{
						vehicleCamera.SetActive(false);
					}

					weAreDriver = false;
				}
				else
				{
					//We own this vehicle, run our physics enabled scripts
					for (int i = 0; i < carComponents.Length; i++)
					{
						carComponents[i].enabled = true;
					}
					
					if(driverSeat.childCount>0)
					{
						weAreDriver = true;
					}
					else
					{
						weAreDriver = false;
					}

					// Our player is stored as driver but the seat is empty, so the driver entry is
					// cleared.
					if(driverSeat.childCount==0)
					{
						ClearDriver();
					}
				}
				
				if(!jetShip)
				{
					for (int i = 0; i < wheels.Length; i++)
					{
						if(!wheels[i].enabled)
						{
							wheels[i].enabled = true;
							wheels[i].transform.GetChild(0).GetChild(0).collider.isTrigger = true;
						}
					}
				}
				else
				{
					vehicleRigidbody.useGravity = false;
				}
			}
			else
			{
				for (int i = 0; i < carComponents.Length; i++)
				{
					carComponents[i].enabled = false;
				}
				
				if(carAudios != null && carAudios.Length > 0)
				{
					for (int i = 0; i < carAudios.Length; i++)
					{
						carAudios[i].gameObject.SetActive(false);
					}
				}
				
				if(vehicleCamera.activeSelf)
				{
					vehicleCamera.SetActive(false);
				}
				
				noOwner = true;
				weAreDriver = false;
				
				//Turn off wheelColliders if vehicle has no owner or if vehicle respawning
				if(!jetShip)
				{
					// A driverless car still moving faster than 0.75 keeps its wheels on and loses
					// 25% of its velocity per poll, so 10 becomes 7.5 and then 5.625. Once it is
					// slow, or while respawnTime is 3 or more, the wheel scripts are disabled and
					// their colliders become solid.
					if(speed > 0.75f && respawnTime < 3)
					{
						vehicleRigidbody.velocity *= 0.75f;
						vehicleRigidbody.angularVelocity *= 0.75f;
						
						if(!jetShip)
						{
							for (int i = 0; i < wheels.Length; i++)
							{
								if(!wheels[i].enabled && !wheels[i].enabled)
								{
									wheels[i].enabled = true;
									wheels[i].transform.GetChild(0).GetChild(0).collider.isTrigger = true;
								}
							}
						}
					}
					else
					{
						if(!jetShip)
						{
							for (int i = 0; i < wheels.Length; i++)
							{
								if(wheels[i].enabled)
								{
									wheels[i].enabled = false;
									wheels[i].transform.GetChild(0).GetChild(0).collider.isTrigger = false;
								}
							}
						}
					}
				}
				else
				{
					vehicleRigidbody.useGravity = true;
				}
			}
			
			// The gunner camera and mouse looks are active only while something is parented to the
			// gunner seat.
			if(gunnerSeat)
			{
				//Camera switch
				if(gunnerSeat.childCount > 0)
				{
					for (int i = 0; i < gunnerMouseLooks.Length; i++)
					{
						gunnerMouseLooks[i].enabled = true;
					}
					
					if(!gunnerCamera.activeSelf)
					{
						gunnerCamera.SetActive(true);
					}
				}
				else
				{
					for (int i = 0; i < gunnerMouseLooks.Length; i++)
					{
						gunnerMouseLooks[i].enabled = false;
					}
					
					if(gunnerCamera.activeSelf)
					{
						gunnerCamera.SetActive(false);
					}
				}
			}
			
			//Update car HP, if server has it
			if(PhotonNetwork.room.customProperties[vehicleHPProperties] != null)
			{
				currentHPData = ((float[])PhotonNetwork.room.customProperties[vehicleHPProperties])[0];
			}
			else
			{
				// A missing HP property is created by the master client with full HP and no
				// respawn time.
				if (PhotonNetwork.isMasterClient)
				{
					SetupData(ColorHelper.vcnst - vdt, 0f);
				}
			}
			
			// With full HP F, the low effect shows between F/10 and F/3, medium between F/25 and
			// F/10+1, and high below F/25+1, all hidden while respawning. For example, F=300 gives
			// low 30 to 100, medium 12 to 31 and high under 13.
			lowDamage.gameObject.SetActive(currentHPData < (ColorHelper.vcnst - vdt) / 3 && currentHPData > (ColorHelper.vcnst - vdt) / 10 && respawnTime == 0);
			mediumDamage.gameObject.SetActive(currentHPData < (ColorHelper.vcnst - vdt) / 10 + 1 && currentHPData > (ColorHelper.vcnst - vdt) / 25 && respawnTime == 0);
			highDamage.gameObject.SetActive(currentHPData < (ColorHelper.vcnst - vdt) / 25 + 1 && respawnTime == 0);
			
			if(photonView != null && PhotonNetwork.room.customProperties[vehicleHPProperties] != null)
			{
				//Force car to spawn everywhere, and be reset to full damage
				if(respawnTime != ((float[])PhotonNetwork.room.customProperties[vehicleHPProperties])[1] || respawnTime > 0)
				{
					respawnTime = ((float[])PhotonNetwork.room.customProperties[vehicleHPProperties])[1];
					
					if(respawnTime == 0)
					{
						if(photonView.isMine)
						{
							vehicle.position = spawnPoint.position;
							vehicle.rotation = spawnPoint.rotation;
							dvo = null;
							if(jetShip)
							{
								// Jet ships also reset the local rotation of the centre-of-mass
								// transform.
								CoM.localEulerAngles = Vector3.zero;
							}
						}
					}
					else
					{
						if(PhotonNetwork.time < respawnTime)
						{
							vehicle.position = new Vector3(3000,3000,3000);
							vehicle.rotation = Quaternion.identity;
							if(!vehicleRigidbody.isKinematic)
							{
								vehicleRigidbody.isKinematic = true;
							}
						}
						else
						{
							if(photonView.isMine)
							{
								SetupData(ColorHelper.vcnst - vdt, 0f);
							}
							
							if(vehicleRigidbody.isKinematic) vehicleRigidbody.isKinematic = false;
						}
					}
				}
				// Keeps the kinematic flag in step with the respawn state on every client,
				// including those that skipped the branch above.
				if(vehicleRigidbody.isKinematic != (respawnTime==0?false:true))
				{
					vehicleRigidbody.isKinematic = (respawnTime==0?false:true);
				}
			}
		}
	}
	
	/// <summary>
	/// When the stored driver disconnects, the master client publishes a new owner ID and writes a
	/// null driver.
	/// </summary>
	private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		// Check for driver leave
		if(PhotonNetwork.isMasterClient && PhotonNetwork.room.customProperties[vehicleOwnerProperties]!=null && otherPlayer == (PhotonPlayer)PhotonNetwork.room.customProperties[vehicleOwnerProperties])
		{
			SetNewVehicleOwner(vehicleOwnerIDProperties, PhotonNetwork.AllocateViewID(), vehicleOwnerProperties, null);
		}
	}

	/// <summary>
	/// Writes HP and respawn time as one float[2] property so both always change together; a
	/// respawnAt of 0 means not respawning.
	/// </summary>
	private void SetupData(float hp, float respawnAt)
	{
		float[] intialValues = new float[2]{hp,respawnAt};
		
		//Set car HP and respawn time at server
		ExitGames.Client.Photon.Hashtable hT = new ExitGames.Client.Photon.Hashtable();
		hT.Add (vehicleHPProperties, intialValues);
		PhotonNetwork.room.SetCustomProperties(hT);
	}

	/// <summary>
	/// Restarts the 15-second broadcast so a joining player gets the position even while the
	/// vehicle is parked and not sending.
	/// </summary>
	private void OnPhotonPlayerConnected(PhotonPlayer otherPlayer)
	{
		StopCoroutine("KeppSendingData");
		StartCoroutine("KeppSendingData");

		print ("New player connected, update vehicle position for them");
	}

	/// <summary>
	/// Restarted by name through the string overloads of StopCoroutine and StartCoroutine, which
	/// stop only coroutines started by name.
	/// </summary>
	IEnumerator KeppSendingData()
	{
		keepSending = true;
		yield return new WaitForSeconds(15f);
		keepSending = false;
	}
	
	/// <summary>
	/// Claims the seat by writing a new owner ID and our player as driver. It returns false when
	/// haveDriver, as of the last physics step, says the seat is taken.
	/// </summary>
	public bool EnterDriverSeatCheck()
	{
		if(!haveDriver)
		{
			SetNewVehicleOwner(vehicleOwnerIDProperties, PhotonNetwork.AllocateViewID(), vehicleOwnerProperties, PhotonNetwork.player);
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Clears the driver only if our player is the one stored.
	/// </summary>
	public void LeaveDriverSeatCheck()
	{
		//Check for driver leave
		if(PhotonNetwork.room != null && PhotonNetwork.room.customProperties[vehicleOwnerProperties]!=null)
		{
			if(PhotonNetwork.player == (PhotonPlayer)PhotonNetwork.room.customProperties[vehicleOwnerProperties])
			{
				ClearDriver();
			}
		}
	}
	
	/// <summary>
	/// Clears the driver at once but keeps the owner ID until the vehicle stops, so its owner keeps
	/// simulating and streaming it while it rolls.
	/// </summary>
	private void ClearDriver()
	{
		SetNewVehicleOwner(string.Empty, 0, vehicleOwnerProperties, null);
		StartCoroutine(ClearOwnerIDDelay());
	}

	IEnumerator ClearOwnerIDDelay()
	{
		// speed is updated by FixedUpdate, so this waits until it falls to 0.09 or less. The owner
		// then removes the owner ID; a -1 value writes null.
		while(speed > 0.09f)
		{
			yield return null;
		}
		
		if(photonView!=null && photonView.isMine)
		{
			SetNewVehicleOwner(vehicleOwnerIDProperties, -1, string.Empty, null);
		}
	}
	
	/// <summary>
	/// The writer sends three items in order: a Vector3[4] of position, velocity, angular velocity
	/// and (steering, horn, 0), then the rotation, then the per-source volume and pitch. The reader
	/// takes them in that same order.
	/// </summary>
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			if(speed > 0.075f ||  keepSending) //Only send data when car is moving
			{
				// Below y -3500 the vehicle has fallen out of the level, so it is returned to
				// spawn before its position is sent.
				if(vehicle.position.y < -3500)
				{
					vehicle.position = spawnPoint.position;
					vehicle.rotation = spawnPoint.rotation;
				}
				
				//Send steering data
				float steeringValue = 0;
				if(acc)
				{
					steeringValue = acc.steering;
				}
				
				Vector3[] data = new Vector3[4] {vehicle.position, vehicleRigidbody.velocity, vehicleRigidbody.angularVelocity, new Vector3(steeringValue, doHorn ? 1 : 0,0)}; 
				
				if(carAudios != null && carAudios.Length > 0)
				{
					audioSourceData = new Vector2[carAudios.Length];
					for (int i = 0; i < carAudios.Length; i++)
					{
						audioSourceData[i] = new Vector2(carAudios[i].volume, carAudios[i].pitch);
					}
				}
				else
				{
					audioSourceData = new Vector2[0];
				}
				
				stream.SendNext(data);
				stream.SendNext(vehicle.rotation);
				stream.SendNext(audioSourceData);
			}
		}
		else
		{
			//Reveive network data
			Vector3[] data = (Vector3[]) stream.ReceiveNext();
			
			Quaternion receivedRotation = (Quaternion)stream.ReceiveNext();
			
			audioSourceData = (Vector2[]) stream.ReceiveNext();
			
			Vector3 receivedPosition = data[0];
			Vector3 receivedVelocity = data[1];
			Vector3 receivedAngularVelocity = data[2];
			
			float receivedSteerData = data[3].x;
			doHorn = data[3].y == 1 ? true : false;
			
			// Audio levels are applied only when both sides built the same number of sources.
			if(audioSourceData != null && carAudios != null)
			{
				if(audioSourceData.Length == carAudios.Length)
				{
					for (int i = 0; i < audioSourceData.Length; i++)
					{
						carAudios[i].volume = audioSourceData[i].x;
						carAudios[i].pitch = audioSourceData[i].y;
					}
				}
			}
			
			//Lag compensation
			for (int i = m_BufferedState.Length - 1; i >= 1; i--)
			{
				//data storage
				m_BufferedState[i] = m_BufferedState[i - 1];
			}
			
			//Store currect values
			State state;
			state.timestamp = info.timestamp;
			state.pos = receivedPosition;
			state.velocity = receivedVelocity;
			state.rot = receivedRotation;
			state.angularVelocity = receivedAngularVelocity;
			m_BufferedState[0] = state;
			
			// Update used instance time
			m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
			
			// Check if states are in order, if it is inconsistent you could reshuffel or 
			// drop the out-of-order state. Nothing is done here
			for (int i = 0; i < m_TimestampCount - 1; i++)
			{
				if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
				{
					Debug.Log("State inconsistent");
				}
			}
			
			// Received steering is applied to both front wheels so remote vehicles show the wheel
			// angle.
			if(ax)
			{
				ax.frontAxle.leftWheel.steering = receivedSteerData;
				ax.frontAxle.rightWheel.steering = receivedSteerData;
			}
		}
	}
	
	private void Update()
	{
		if(photonView!=null && photonView.owner != null && respawnTime == 0)
		{
			if(carHorn)
			{
				// Only the driver sets doHorn from input slot 0. Remote clients keep the value
				// received from the stream, and with no owner the horn is forced off.
				if(!noOwner)
				{
					if(weAreDriver)
					{
						if(im.isInput[0])
						{
							doHorn = true;
						}
						else
						{
							doHorn = false;
						}
					}
				}
				else
				{
					doHorn = false;
				}
				
				if(doHorn)
				{
					if(!carHorn.isPlaying)
					{
						carHorn.Play();
					}
				}
				else
				{
					if(carHorn.isPlaying)
					{
						carHorn.Stop();
					}
				}
			}
			
			//Put the scripted car to state where we can reach it
			if(!photonView.isMine)
			{
				if(m_TimestampCount > 0)
				{
					State state = m_BufferedState[0];
					
					// Extrapolates the newest snapshot by a fixed 0.05 seconds: position moves by
					// velocity times 0.05, and rotation turns by angular speed times 0.05 in
					// degrees about its axis. For example, 2 rad/s gives about 5.7 degrees.
					float pingInSeconds = 0.05f;
					float timeSinceLastUpdate = pingInSeconds; // how long ago did we get our last position update
					
					float correctAmountAngular = timeSinceLastUpdate * state.angularVelocity.magnitude * Mathf.Rad2Deg;
					Quaternion correctedAngularError = Quaternion.AngleAxis(correctAmountAngular, state.angularVelocity);
					
					vehicle.position = Vector3.Lerp(vehicle.position, state.pos + state.velocity * timeSinceLastUpdate, Time.deltaTime * positionSmoother);
					vehicle.rotation = Quaternion.Lerp(vehicle.rotation, correctedAngularError * state.rot, Time.deltaTime * positionSmoother);
					// Velocities are copied directly so local physics continues the motion between
					// updates.
					vehicleRigidbody.velocity = state.velocity;
					vehicleRigidbody.angularVelocity = state.angularVelocity;
					
				}
			}
		}
	}
	
	/// <summary>
	/// Collision damage is the sum of both speeds when the other body has a rigidbody, otherwise
	/// our own speed, and counts only above 5 unless this is a jet ship; speeds of 8 and 3 give 11.
	/// The hit is applied only if it leaves HP above zero (always for jets), so a crash alone does
	/// not destroy a car.
	/// </summary>
	void OnCollisionEnter(Collision contact)
	{
		if(photonView == null || !photonView.isMine) return;
		
		float colDMG = 0f;
		
		if(contact.rigidbody)
		{
			if(vehicleRigidbody.velocity.magnitude + contact.rigidbody.velocity.magnitude > 5f || jetShip)
			{
				colDMG = vehicleRigidbody.velocity.magnitude + contact.rigidbody.velocity.magnitude;
			}
		}
		else
		{
			if(vehicleRigidbody.velocity.magnitude > 5f || jetShip)
			{
				colDMG = vehicleRigidbody.velocity.magnitude;
			}
		}

		float hpAfterHit = ((float[])PhotonNetwork.room.customProperties[vehicleHPProperties])[0];
		hpAfterHit -= colDMG;
		
		if(hpAfterHit > 0f || jetShip)
		{
			DoDamage(colDMG);
		}
		
		// Above 25 (speed times 1.5) and with a driver, a hit player is pushed along the relative
		// velocity. Severity is 3, or 2 above 45, or 1 above 75, and it is sent in w.
		float _movementSpeed = speed*1.5f;
		if(_movementSpeed > 25f && haveDriver)
		{
			if(contact.gameObject.GetComponent<PlayerDamage>()!=null)
			{
				Vector3 enemyDir = contact.relativeVelocity;
				
				int fallSeverity = 3;
				
				if(_movementSpeed > 45f)
				{
					fallSeverity = 2;
				}
				
				if(_movementSpeed > 75f)
				{
					fallSeverity = 1;
				}
				
				PlayerLocationSync.UpdateFiringState(PhotonNetwork.player, (float)PhotonNetwork.time);
				
				contact.gameObject.GetComponent<PlayerDamage>().VehiclePushDamage(new Vector4(enemyDir.x, enemyDir.y, enemyDir.z, fallSeverity));
			}
		}
	}

	/// <summary>
	/// Negative codes map to configured damage (-1 to dmgBullet, -2 to dmgExplosive); other values
	/// pass through unchanged, and 1100 is sent with a null killer. Without a view owner nothing is
	/// damaged, but 1100 still returns the vehicle to spawn.
	/// </summary>
	private void DoDamage(float dmg)
	{
		if(photonView!=null && photonView.owner != null)
		{
			float damages = dmg;

			if(dmg < 0f)
			{
				if(dmg == -1f)
				{
					damages = dmgBullet;
				}

				if(dmg == -2f)
				{
					damages = dmgExplosive;
				}
			}

			photonView.RPC("DoDamageRemote", PhotonTargets.All, damages, dmg==1100f?null:PhotonNetwork.player);
		}
		else
		{
			if(dmg == 1100f)
			{
				vehicle.position = spawnPoint.position;
				vehicle.rotation = spawnPoint.rotation;
			}
		}
	}

	[RPC]
	private void DoDamageRemote(float dmg, PhotonPlayer killer)
	{
		if(photonView != null && photonView.isMine)
		{
			//Do damage
			float remainingHP = ((float[])PhotonNetwork.room.customProperties[vehicleHPProperties])[0];
			remainingHP -= dmg;
			
			if(remainingHP<0f)
			{
				//Check for player inside
				if(playersInside.Count > 0)
				{
					List <PlayerDamage> pdScript = new List<PlayerDamage>();
					
					//Duplicate list
					for (int i = 0; i < playersInside.Count; i++)
					{
						pdScript.Add(playersInside[i]);
					}

					//Remove player from vehicle and damage them
					for (int i = 0; i < pdScript.Count; i++)
					{
						pdScript[i].VehicleExplosionDamage(killer);
						print ("Sending damage from vehicle to " + pdScript[i].name);
					}
				}

				// When HP is already at or below -9999, it is not rewritten, so further hits do
				// not push the respawn time back.
				if(remainingHP > -9999f)
				{
					SetupData(-9999f, (float)PhotonNetwork.time + 35f);
				}
				
				photonView.RPC("DestroyVehicle", PhotonTargets.All, killer, vehicle.position, vehicle.rotation);
			}
			else
			{
				SetupData(remainingHP, 0f);
			}
		}
	}
	
	/// <summary>
	/// Creates the wreck once per life, since dvo is cleared on respawn. It passes its explosion
	/// true unless this client is the killer, together with wp and explosionRadius. It then parks
	/// the vehicle at 3000,3000,3000 and starts the explosion.
	/// </summary>
	[RPC]
	private void DestroyVehicle(PhotonPlayer killer, Vector3 destroyedSpawn, Quaternion vehicleRotation)
	{
		if(destroyedVehicle)
		{
			if(!dvo)
			{
				dvo = Instantiate(destroyedVehicle, destroyedSpawn, vehicleRotation) as GameObject;
			}
			dvo.GetComponent<DestroyedVehicle>().explosion.BlockDamage(!(killer != null && PhotonNetwork.player == killer), wp, explosionRadius);
		}
		
		//Teleport dead vehicle behind map BOXES
		vehicle.position = new Vector3(3000f,3000f,3000f);
		if(dvo) StartCoroutine(dvo.GetComponent<DestroyedVehicle>().explosion.Initialize(destroyedSpawn, vehicleRotation));
	}
	
	/// <summary>
	/// Destroys the current PhotonView, clears the snapshot buffer, then adds a new unreliable view
	/// that observes this script and has the given ID, with three end-of-frame waits between steps.
	/// Unity removes destroyed components only after the current frame, so the first waits let the
	/// old view go before another is added. Finally it restarts the 15-second broadcast.
	/// </summary>
	IEnumerator AssignPhotonView(int viewID)
	{
		finishedAssigningPhotonView = false;
		
		if(photonView)
		{
			photonView.lastOnSerializeDataReceived = null;
			photonView.lastOnSerializeDataSent = null;
			Destroy(photonView);
		}
		
		m_BufferedState = new State[20];
		m_TimestampCount = 0;
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		gameObject.AddComponent<PhotonView>();
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		photonView.synchronization = ViewSynchronization.Unreliable;
		List<Component> oc = new List<Component>();
		oc.Add(this);
		
		photonView.ObservedComponents = oc;
		
		photonView.viewID = viewID;
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		StopCoroutine("KeppSendingData");
		StartCoroutine("KeppSendingData");
		
		finishedAssigningPhotonView = true;
	}
	
	/// <summary>
	/// Builds a single property update. An empty key skips its entry, a negative value writes null
	/// for the ID, and pl (possibly null) is written under ownerKey; for example, an empty ID key
	/// with ownerKey and null only clears the driver.
	/// </summary>
	private void SetNewVehicleOwner(string ownerIDKey, int value, string ownerKey, PhotonPlayer pl)
	{
		//Set new owner for the vehicle
		ExitGames.Client.Photon.Hashtable hT = new ExitGames.Client.Photon.Hashtable();
		if(ownerIDKey != string.Empty)
		{
			if(value > -1)
			{
				hT.Add (ownerIDKey, value);
			}
			else
			{
				hT.Add (ownerIDKey, null);
			}
		}
		
		if(ownerKey != string.Empty)
		{
			hT.Add (ownerKey, pl);
		}
		
		PhotonNetwork.room.SetCustomProperties(hT);
	}
}
