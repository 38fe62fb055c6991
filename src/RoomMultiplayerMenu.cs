/*
 * Runs the client side of a team match inside a Photon room: it tracks which menus are open, keeps
 * the local round state in step with the room's custom properties, spawns or respawns the local
 * player or spectator camera, and drives the timed nuke event and the inactivity and
 * duplicate-login checks. Start wires up sibling components and starts DelayedSetup, which waits
 * for pooling to finish before PlayerJoinedRoom reads the mode and round lengths and sets
 * weConnected, the flag that gates Update and FixedUpdate. FixedUpdate compares the room's
 * GameStatus with the cached gameStatus and, on a change, resets per-round state and either spawns
 * the player or runs RoundOver. Property writes are merged into shared hashtables and sent as one
 * batch 0.15 seconds later. Only the master client publishes RoundTime and changes GameStatus from
 * the round timer, elimination checks and RoundOver.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ExitGames.Client.Photon;

public class RoomMultiplayerMenu : Photon.MonoBehaviour
{
	[HideInInspector] public GUISkin guiSkin;
	public Texture blackScreen, deadIcon, loggedIcon, topIcon, firstIcon, fullStar, halfStar, emptyStar, adminIcon;
	public GUITexture whiteScreen;
	public Material blackSky;
	public GameObject spectatorPrefab, enableHelper;
	[HideInInspector] public GameObject Player, Spectator;
	private SpawnDestroyPlayer sdp;
	private MultiplayerChat mc;
	public AudioClip clickSound, nukeSiren, nukeExplosion, beepSound, swoshSound, redTeamWon,
	 blueTeamWon, draw, prepareToFight, blueTeamLead, redTeamLead;
	[HideInInspector] public Transform spawnPointContainer;
	[HideInInspector] public List<Transform> RedSpawnPoints = new List<Transform>();
	[HideInInspector] public List<Transform> BlueSpawnPoints = new List<Transform>();
	[HideInInspector] public float matchTime;
	/// <summary>
	/// Seconds between the periodic network checks in Update.
	/// </summary>
	private float updateRate = 3.0f;
	[HideInInspector] public bool isPaused, spawnMenu, spawnDelay, unbalancedBlue, unbalancedRed;
	[HideInInspector]public OptionsSetting os;
	[HideInInspector]public bool options;
	[HideInInspector]public int timer = 5;
	/// <summary>
	/// Orders players by kills, highest first, read from the x of each player's KillsDeaths
	/// Vector2; with A on 3 kills and B on 7 it returns 7 - 3 = 4, so B sorts ahead of A.
	/// </summary>
	System.Comparison<PhotonPlayer> kills = (PhotonPlayer A, PhotonPlayer B) =>
	{
		return (int)((Vector2)(B.customProperties["KillsDeaths"])).x - (int)((Vector2)(A.customProperties["KillsDeaths"])).x;
	};
	public AudioSource nukeAudioSource;
	public GameObject spectatorCamera;
	public List<Texture> mapPreviews;
	public PhotonPlayer[] allPlayers;
	private float nextUpdateTime;
	public List<PhotonPlayer> blueTeam = new List<PhotonPlayer>(),
	 redTeam = new List<PhotonPlayer>(), spectators = new List<PhotonPlayer>();
	[HideInInspector] public bool weConnected;
	[HideInInspector] public float fadeValue;
	[HideInInspector] public int fadeDir;
	[HideInInspector] public string teamName, gameStatus = string.Empty;
	private int prevTime = 0;
	[HideInInspector]public InputManager im;
	[HideInInspector]public Transform spectatorInitialPos;
	[HideInInspector]public Vector3 defaultSpectatorPos, defaultSpectatorRot;
	/// <summary>
	/// Default round lengths in seconds; PlayerJoinedRoom resets them and then lets propFiles
	/// entries override them.
	/// </summary>
	private float TDMtime = 600.0f, EGMtime = 150.0f, referenceTime, roundTime;
	[HideInInspector]public BuyMenu bm;
	public string masterClient = string.Empty;
	[HideInInspector]public bool buyMenu;
	private string tempGameStatus;
	private int spectatorSwitch = 1;
	/// <summary>
	/// Every layer except 2 (Unity's Ignore Raycast) and 8 to 13 is hit by the raycasts in
	/// CheckPlayerGlitch.
	/// </summary>
	private LayerMask lineMask = ~((1<<2)|(1<<8)|(1<<9)|(1<<10)|(1<<11)|(1<<12)|(1<<13));
	[HideInInspector] public string GameMode;
	[HideInInspector] public float restSeconds, intervalTime;
	[HideInInspector] public string previousPlayerStatus;
	[HideInInspector] public xXx88 xx8;
	[HideInInspector] public AccountManager am;
	[HideInInspector] public GameObject currentLevel;
	[HideInInspector] public LoadingSequence ls;
	private Scoreboard sb;
	private LoadMainMenu lmm;
	private RadarSystem rs;
	private FinalScreen fs;
	/// <summary>
	/// Pending property changes; AddPlayerPropertiesToList and AddRoomPropertiesToList merge into
	/// these, and the apply coroutines send and clear them.
	/// </summary>
	ExitGames.Client.Photon.Hashtable groupPlayerProperties = new ExitGames.Client.Photon.Hashtable();
	ExitGames.Client.Photon.Hashtable groupRoomProperties = new ExitGames.Client.Photon.Hashtable();
	[HideInInspector]public ArmoryMainMenu amm;
	[HideInInspector]public WhoKilledWho wkw;
	private WarningGUI wgui;
	[HideInInspector]public bool spectatePlayer;
	public Transform playerCurrentlySpectating;
	[HideInInspector]public GameObject ragdollSpectateCamera;
	[HideInInspector]public int spectatingIndex;
	[HideInInspector]public WelcomeCamera welcCam;
	[HideInInspector]public bool nukeMode;
	[HideInInspector]public float timeBeforeNuke, nextNukeTime, nukeDelay;
	[HideInInspector]public bool previousNukeMode, killedByNuke;
	private RaycastHit hit;
	private Vector3 point, direction, playerPos, rmmPos;
	private int checkGlitchIndex;
	public float timeBeingInactive;
	private bool doneCheckingDuplicatedAccounts;
	private Vector3 previousMousePos = Vector3.zero;
	private bool previousInactive, skipFirstPart;
	/// <summary>
	/// Counts are rebuilt from scratch by CheckPlayerCount; the two scores mirror the RedScore and
	/// BlueScore room properties read each FixedUpdate.
	/// </summary>
	[HideInInspector] public int redTeamTotal, blueTeamToTal, spectatorsTotal, redTeamAlive, blueTeamAlive, redTeamScore,
	 blueTeamScore;
	private bool eliminationStarted;
	/// <summary>
	/// previousTeamLead is 1 after the red lead clip and 2 after the blue one, so the same lead is
	/// not announced twice in a row; pingUpdateLimit makes Update send status only on every second
	/// tick.
	/// </summary>
	private int previousTeamLead, pingUpdateLimit;
	/// <summary>
	/// Guards that keep at most one elimination recheck and one batch coroutine of each kind
	/// pending at a time.
	/// </summary>
	private bool checkingEliminationWins, sendingUpdatedHash, sendingRoomUpdatedHash;
	/// <summary>
	/// Alternates the raycast target in CheckPlayerGlitch between a point above the player and this
	/// object's position.
	/// </summary>
	private int checkType; 
	private void Start()
	{
		nukeMode = false;
		killedByNuke = false;
		nukeAudioSource.gameObject.SetActive(false);
		isPaused = true;
		// Gives this object's PhotonView the same fixed view ID on every client.
		photonView.viewID = 1;
		sdp = base.gameObject.GetComponent<SpawnDestroyPlayer>();
		sdp.rmm = this;
		sdp.spectator = spectatorPrefab;
		// Only children named exactly BlueSpawn or RedSpawn become spawn points; SpawnPlayer picks
		// among them at random.
		for (int i=0; i<spawnPointContainer.childCount; i++)
		{
			if (spawnPointContainer.GetChild(i).name == "BlueSpawn") BlueSpawnPoints.Add(spawnPointContainer.GetChild(i));
			if (spawnPointContainer.GetChild(i).name == "RedSpawn") RedSpawnPoints.Add(spawnPointContainer.GetChild(i));
		}
		lmm = GetComponent<LoadMainMenu>();
		sb = GetComponent<Scoreboard>();
		rs = GetComponent<RadarSystem>();
		os = GetComponent<OptionsSetting>();
		bm = GetComponent<BuyMenu>();
		im = GetComponent<InputManager>();
		mc = GetComponent<MultiplayerChat>();
		wgui = GetComponent<WarningGUI>();
		fs = GetComponent<FinalScreen>();
		GameObject tempObj = GameObject.FindWithTag("xxx8");
		xx8 = tempObj.GetComponent<xXx88>();
		ls = tempObj.GetComponent<LoadingSequence>();
		sdp.op = tempObj.GetComponent<ObjectPooling>();
		// The pool is built once, with one player slot for each room seat other than ours.
		if (!sdp.op.doneSpawn)
		{
			sdp.op.playersPoolAmount = PhotonNetwork.room.maxPlayers - 1;
			sdp.op.Begin();
		}
		amm = tempObj.GetComponent<ArmoryMainMenu>();
		amm.type = ArmoryMainMenu.WeaponType.Primary;
		amm.howerIndex = -1;
		// The armory selection starts on the first entry of each weapon list at every room load.
		amm.selectedPrimary = amm.primaryWeapons[0];
		amm.selectedSecondary = amm.secondaryWeapons[0];
		amm.selectedAdditional = amm.additionalWeapons[0];
		wkw = GetComponent<WhoKilledWho>();
		welcCam = spectatorCamera.GetComponent<WelcomeCamera>();
		spectatorCamera.transform.GetChild(0).camera.fieldOfView = ColorHelper.defaultFOV;
		defaultSpectatorPos = spectatorCamera.transform.position;
		defaultSpectatorRot = spectatorCamera.transform.eulerAngles;
		// Unparented after its default pose is captured, so the camera is positioned in world
		// space from then on.
		spectatorCamera.transform.parent = null;
		ActivateWellcomeCamera(defaultSpectatorPos, defaultSpectatorRot, false);
		enableHelper.SetActive(false);
		if (GameObject.FindWithTag("AccountManager") != null)
		{
			am = GameObject.FindWithTag("AccountManager").GetComponent<AccountManager>();
			am.wkw = wkw;
		}
		wgui.enabled = false;
		fs.enabled = false;
		bm.enabled = false;
		sb.enabled = true;
		ls.enabled = false;
		lmm.enabled = false;
		spawnMenu = false;
		options = false;
		buyMenu = false;
		// Cleared so no respawn countdown carries over into the new room.
		timer = 0;
		intervalTime = 0.0f;
		StartCoroutine(DelayedSetup()); // This one must be a Coroutine. Player spawn didn't work due to no network connection yet
		// The white flash overlay is parked at a fixed position and hidden until DoNukeExplosion
		// shows it.
		whiteScreen.transform.parent = null;
		whiteScreen.transform.position = new Vector3(0, 0, -25);
		whiteScreen.gameObject.SetActive(false);
		spectatePlayer = true;
	}
	/// <summary>
	/// Two seconds after joining, compares the loaded level with the room's MapName; a mismatch
	/// sets gameStatus to "Null", which differs from any room status, so the next FixedUpdate runs
	/// the status-change reset and spawn. It also leaves the room if we still have no TeamName.
	/// </summary>
	private IEnumerator CheckOurMap()
	{
		yield return new WaitForSeconds(2.0f);
		if (currentLevel.name != (string)PhotonNetwork.room.customProperties["MapName"])
		{
			gameStatus = "Null";
			print("Wrong map, load current room map");
		}
		else
		{
			print("Map is Ok!");
		}
		if (PhotonNetwork.player.customProperties["TeamName"] == null && PhotonNetwork.room != null)
		{
			PhotonNetwork.LeaveRoom();
		}
	}
	private void Update()
	{
		// Nothing runs until PlayerJoinedRoom has set weConnected.
		if (!PhotonNetwork.connected || PhotonNetwork.room==null || !weConnected) return;
		// Tab toggles the pause/scoreboard view and closes every other menu; the team lists are
		// rebuilt when it opens.
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			buyMenu = false;
			isPaused = !isPaused;
			options = false;
			spawnMenu = false;
			if (isPaused) SortPlayers();
		}
		// The cursor is freed and enableHelper hidden whenever any menu is up; with none up the
		// cursor is locked and options closed.
		if (isPaused || buyMenu || spawnMenu)
		{
			if (enableHelper.activeSelf) enableHelper.SetActive(false);
			Screen.lockCursor = false;
		}
		else
		{
			if (!enableHelper.activeSelf) enableHelper.SetActive(true);
			Screen.lockCursor = true;
			options = false;
		}
		// While bm.blockDisplay is set, bm stays disabled whatever the toggle says.
		if (bm.blockDisplay)
		{
			bm.enabled = false;
		}
		else
		{
			// Input slot 9 toggles buyMenu for anyone not on the Spectator team; bm is enabled
			// only while buyMenu is on and the game is not paused.
			if(im.isInputDown[9] && teamName!="Spectator")
			{
				buyMenu = !buyMenu;
				isPaused = false;
				options = false;
				spawnMenu = false;
				
			}
			if (buyMenu && !isPaused) bm.enabled = true;
			else bm.enabled = false;
		}
		// Input slot 18 toggles the spawn menu and closes the others.
		if (im.isInputDown[18])
		{
			spawnMenu = !spawnMenu;
			isPaused = false;
			options = false;
			buyMenu = false;
		}
		// os mirrors the menu flags every frame; the fullscreen key is handled here only while os
		// is disabled.
		os.options = options;
		os.showButtons = isPaused;
		os.enabled = isPaused;
		if (!os.enabled)
		{
			if (im.isInputDown[(int)InputManager.Keys.FULLSCREEN])os.DoFullScreen();
		}
		if (isPaused || spawnMenu)
		{
			sb.enabled = true;
		}
		else
		{
			sb.enabled = false;
		}
		// Resyncs the tick clock when it fell more than one period behind, so the loop below runs
		// once rather than catching up. With updateRate 3, Time.time 20 and nextUpdateTime 10, 17
		// > 10, so it is set to just under 20 and the loop runs once, leaving about 23.
		if (Time.time - updateRate > nextUpdateTime)
		{
			nextUpdateTime = Time.time - Time.deltaTime;
		}
		while (nextUpdateTime < Time.time)
		{
			nextUpdateTime += updateRate;
			// Status and ping are resent on every second tick, about every 6 seconds at updateRate
			// 3.
			pingUpdateLimit ++;
			if (pingUpdateLimit > 1)
			{
				SetPlayerStatus (new Vector2 (previousPlayerStatus == "Alive" ? 1 : 0, PhotonNetwork.GetPing ()));
				pingUpdateLimit = 0;
			}
			// NukeMode above zero turns nukes on, and its value doubles as the length of the siren
			// window in nukeDelay.
			if (PhotonNetwork.room.customProperties["NukeMode"] != null && (int)PhotonNetwork.room.customProperties["NukeMode"] > 0)
			{
				if (gameStatus == "Play")
				{
					if (PhotonNetwork.room.customProperties["NextNukeExplosion"] != null)
					{
						// Once the scheduled time plus NukeMode + 1 seconds has passed, the window
						// is over and the master schedules the next nuke 150 to 179 seconds ahead
						// (Random.Range with ints excludes the upper bound).
						if (PhotonNetwork.isMasterClient && (float)PhotonNetwork.time > 
						    (float)PhotonNetwork.room.customProperties["NextNukeExplosion"] +
						    ((int)PhotonNetwork.room.customProperties["NukeMode"] + 1)) // This is a bit messy cause of different time counters.
						{
							SetNukeTime ((float)PhotonNetwork.time + UnityEngine.Random.Range (150, 180));
						}
						// Every client copies the shared schedule into its local nuke fields.
						nextNukeTime = (float)PhotonNetwork.room.customProperties["NextNukeExplosion"];
						nukeDelay = (int)PhotonNetwork.room.customProperties["NukeMode"];
					}
					else
					{
						if (PhotonNetwork.isMasterClient) SetNukeTime ((float)PhotonNetwork.time + UnityEngine.Random.Range (150, 180));
					}
				}
				else
				{
					// Outside Play the master removes the schedule and every client drops out of
					// nuke mode.
					if (PhotonNetwork.isMasterClient && PhotonNetwork.room.customProperties["NextNukeExplosion"] != null)
					{
						SetNukeTime (-1);
					}
					nextNukeTime = 0;
					nukeDelay = 0;
					previousNukeMode = false;
					nukeMode = false;
				}
			}
			else
			{
				nextNukeTime = 0;
				nukeDelay = 0;
			}
			// The siren is cut once no nuke is scheduled.
			if (nextNukeTime == 0 && nukeDelay == 0 && nukeAudioSource.isPlaying) nukeAudioSource.Stop ();

			// One anti-clipping check per tick, only while a local player exists.
			if(Player)CheckPlayerGlitch ();
		}
		// Input slots 0 and 1 cycle the spectated player forward or back; ActivateWellcomeCamera
		// performs the step via GetPlayerToSpectate.
		if (spectatePlayer && !isPaused && !buyMenu && !spawnMenu)
		{
			if (im.isInputDown[0])
			{
				spectatorSwitch = 1;
				ActivateWellcomeCamera(spectatorInitialPos.position, spectatorInitialPos.eulerAngles, true);
			}
			if (im.isInputDown[1])
			{
				spectatorSwitch = -1;
				ActivateWellcomeCamera(spectatorInitialPos.position, spectatorInitialPos.eulerAngles, true);
			}
		}
		// Mouse movement or any key resets the idle timer. From 110 seconds a countdown warning
		// shows (at 115 it reads 6.00 seconds), and at 121 LeaveRoom is called once; the timer
		// stops growing there, and previousInactive stops repeat calls.
		if (doneCheckingDuplicatedAccounts)
		{
			if (previousMousePos != Input.mousePosition)
			{
				timeBeingInactive = 0.0f;
				previousMousePos = Input.mousePosition;
			}
			if (Input.anyKey) timeBeingInactive = 0.0f;
			if (timeBeingInactive < 121)
			{
				previousInactive = false;
				timeBeingInactive += Time.deltaTime;
				if (timeBeingInactive < 110)
				{
					if (wgui.enabled)
					{
						wgui.enabled = false;
					}
				}
				else
				{
					if (wgui.enabled ==false)
					{
						wgui.enabled = true;
					}
					wgui.message = "You appear to be inactive. Disconnecting in: "+(121-timeBeingInactive).ToString("F2")+" seconds";
				}
			}
			else
			{
				if(!previousInactive)
				{
					previousInactive = true;
					LeaveRoom ();
				}
			}
		}
	}
	private void FixedUpdate()
	{
		// matchTime and referenceTime are both set by PlayerJoinedRoom, so this waits for setup;
		// the casts below expect RedScore and BlueScore to exist in the room.
		if (!weConnected || xx8.propFiles.Count==0 || matchTime == 0 || referenceTime == 0) return;
		if (PhotonNetwork.connected && PhotonNetwork.room != null)
		{
			teamName = (string)PhotonNetwork.player.customProperties["TeamName"];
			amm.OurTeam = teamName;
			tempGameStatus = (string)PhotonNetwork.room.customProperties["GameStatus"];
			redTeamScore = (int)PhotonNetwork.room.customProperties["RedScore"];
			blueTeamScore = (int)PhotonNetwork.room.customProperties["BlueScore"];
			// A status change resets all per-round state. StopAllCoroutines also ends any pending
			// batch coroutine, so the send flags and pending hashtables are cleared with it to let
			// the next change start a fresh batch.
			if (gameStatus != tempGameStatus)
			{
				spawnDelay = false;
				timer = 0;
				intervalTime = 0f;
				sendingRoomUpdatedHash = false;
				sendingUpdatedHash = false;
				groupRoomProperties.Clear();
				groupPlayerProperties.Clear();
				checkingEliminationWins = false;
				eliminationStarted = false;
				fs.enabled = false;
				StopAllCoroutines();
				CancelInvoke();
				if (tempGameStatus == "Play")
				{
					// Kills and deaths reset at every TDM round but in Elimination only while both
					// scores are below 1, that is for the first round of a match.
					if (GameMode == "TDM" || (GameMode == "Elimination" && redTeamScore < 1 && blueTeamScore < 1)) 
						ResetKillsDeaths ();
					if(Spectator)Spectator.SendMessage("DestroyPlayer", SendMessageOptions.RequireReceiver);
					if (teamName != "Spectator")SpawnPlayer(teamName,true);
					else
					{
						ActivateWellcomeCamera(defaultSpectatorPos, defaultSpectatorRot, false);
						isPaused = true;
					}
					wkw.ClearAllData ();
					rs.ClearAllPoints ();
				}
				else
				{
					// Elimination goes on until a team reaches 10; before that, a round that ran
					// out of time (restSeconds below zero) or ended in Draw reads Tie, otherwise
					// the winner gets the +1 text.
					if (tempGameStatus == "RedWin" || tempGameStatus == "BlueWin" || tempGameStatus == "Draw")
					{
						if (GameMode == "TDM")
						{
							fs.finalText = "Match is Over";
						}
						if (GameMode == "Elimination")
						{
							if (redTeamScore < 10 && blueTeamScore < 10)
							{
								if (restSeconds <0 || tempGameStatus == "Draw")fs.finalText = "Tie";
								else
								{
									if (tempGameStatus == "RedWin") fs.finalText = "+1 for Red Team";
									if (tempGameStatus == "BlueWin") fs.finalText = "+1 for Blue Team";
								}
							}
							else
							{
								fs.finalText = "Match is Over";
							}
						}
						StartCoroutine(RoundOver());
					}
					isPaused = false;
					options = false;
					buyMenu = false;
				}
				// The master restamps RoundTime so the next timer, round or intermission, counts
				// from this change.
				if (PhotonNetwork.isMasterClient)
				{
					referenceTime = (float)PhotonNetwork.time;
					ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
					tempProps.Add("RoundTime", referenceTime);
					PhotonNetwork.room.SetCustomProperties(tempProps);
				}
				gameStatus = tempGameStatus;
			}
			// Non-master clients follow the master's published RoundTime.
			if (!PhotonNetwork.isMasterClient && PhotonNetwork.room.customProperties["RoundTime"] != null &&
			    referenceTime != (float)PhotonNetwork.room.customProperties["RoundTime"])
			{
				referenceTime = (float)PhotonNetwork.room.customProperties["RoundTime"];
			}
			if (gameStatus == "Play")
			{
				// Elapsed round time rounded to tenths; with matchTime 600 and 595.34 seconds
				// elapsed, roundTime is 595.3 and restSeconds 4.7.
				roundTime = Mathf.Round(((float)PhotonNetwork.time - referenceTime) * 10f) / 10f;
				restSeconds = matchTime - roundTime;
				// Beeps once per whole second over the last five seconds; (int)4.7 is 4, so it
				// beeps and stores 4, and the next beep comes at 3.
				if ((int)restSeconds < 5 && (int)restSeconds > -1 && prevTime != (int)restSeconds)
				{
					audio.Stop();
					audio.clip = beepSound;
					audio.Play();
					prevTime = (int)restSeconds;
				}
				// When time runs out the master ends a TDM round on score; an Elimination round
				// that times out is a Draw, since eliminations are decided in
				// RecheckEliminationWins.
				if (restSeconds<0 && PhotonNetwork.isMasterClient)
				{
					if (GameMode == "TDM")
					{
						if (redTeamScore>blueTeamScore)
						{
							SetGameStatus ("RedWin");
						}
						if (redTeamScore<blueTeamScore)
						{
							SetGameStatus ("BlueWin");
						}
						if (redTeamScore == blueTeamScore)
						{
							SetGameStatus ("Draw");
						}
					}
					if (GameMode == "Elimination")
					{
						SetGameStatus ("Draw");
					}
				}
			}
			else
			{
				restSeconds = 0.0f;
				// Seconds since the status change; the announcer plays between 9 and 11 seconds,
				// and after 15 the master starts the next round, zeroing scores in TDM or after an
				// Elimination match was won.
				intervalTime = Mathf.Round(((float)PhotonNetwork.time - referenceTime) * 10f) / 10f;
				if (GameMode == "TDM" || (GameMode == "Elimination" && (redTeamScore == 10 || blueTeamScore ==10)))
				{
					if (intervalTime > 9f && intervalTime < 11f && audio.clip != prepareToFight)
					{
						audio.Stop();
						audio.clip = prepareToFight;
						audio.Play();
					}
				}
				if (intervalTime>15f && PhotonNetwork.player.isMasterClient)
				{
					SetGameStatus ("Play");
					if (GameMode == "TDM" || (GameMode == "Elimination" && (redTeamScore == 10 || blueTeamScore ==10)))
					{
						ResetTeamScores (0, 0);
					}
				}
			}
		}
		// PlayerStatus is x = 1 while we have a Player or Spectator object and 0 otherwise, with y
		// the ping; it is sent only when the state flips or the property is missing.
		if (Player || Spectator)
		{
			if (previousPlayerStatus!="Alive" || PhotonNetwork.player.customProperties["PlayerStatus"] == null)
			{
				previousPlayerStatus = "Alive";
				pingUpdateLimit = 0;
				SetPlayerStatus (new Vector2 (1, PhotonNetwork.GetPing ()));
			}
		}
		else
		{
			if (previousPlayerStatus!="Dead" || PhotonNetwork.player.customProperties["PlayerStatus"] == null)
			{
				previousPlayerStatus = "Dead";
				pingUpdateLimit = 0;
				SetPlayerStatus (new Vector2 (0, PhotonNetwork.GetPing ()));
			}
		}
		if(isPaused)SortPlayers();
		//do nuke stuff
		if (nextNukeTime>0f && nukeDelay>0f)
		{
			// Seconds since the scheduled nuke time; the siren runs while that is between 0 and
			// nukeDelay. With NukeMode 5 scheduled at 1000, at 1002 the window has 3 seconds left.
			timeBeforeNuke = (float)PhotonNetwork.time - nextNukeTime;
			if (timeBeforeNuke > 0 && nukeDelay - timeBeforeNuke > 0)
			{
				nukeMode = true;
				if (!nukeAudioSource.isPlaying || nukeAudioSource.clip!=nukeSiren)
				{
					nukeAudioSource.gameObject.SetActive(true);
					nukeAudioSource.clip = nukeSiren;
					nukeAudioSource.volume = 1f;
					nukeAudioSource.Play();
				}
			}
			else
			{
				nukeMode = false;
			}
			// The explosion fires on the drop from nuke mode to normal, at the end of the siren
			// window.
			if (previousNukeMode != nukeMode)
			{
				if(previousNukeMode)StartCoroutine(DoNukeExplosion());
				previousNukeMode = nukeMode;
			}
			if(!nukeAudioSource.isPlaying && nukeAudioSource.gameObject.activeSelf) nukeAudioSource.gameObject.SetActive(false);
		}
		else
		{
			nukeMode = false;
		}
	}
	/// <summary>
	/// Rebuilds the three team lists from each player's TeamName; players without one are left out.
	/// </summary>
	void SortPlayers()
	{
		if (PhotonNetwork.room != null)
		{
			allPlayers = PhotonNetwork.playerList;
			blueTeam.Clear();
			redTeam.Clear();
			spectators.Clear();
			for (int i = 0; i < allPlayers.Length; i++)
			{
				if (allPlayers[i].customProperties ["TeamName"] != null)
				{
					if ((string)allPlayers[i].customProperties ["TeamName"] == "BlueTeam")blueTeam.Add(allPlayers[i]);
					if ((string)allPlayers[i].customProperties ["TeamName"] == "RedTeam")redTeam.Add(allPlayers[i]);
					if ((string)allPlayers[i].customProperties ["TeamName"] == "Spectator")spectators.Add(allPlayers[i]);
				}
			}
			// The larger team is flagged unbalanced; with equal counts both flags are set unless
			// we are a spectator, in which case both are cleared.
			if (redTeam.Count - blueTeam.Count > 0)
			{
				unbalancedBlue = false;
				unbalancedRed = true;
			}
			if (blueTeam.Count - redTeam.Count > 0)
			{
				unbalancedBlue = true;
				unbalancedRed = false;
			}
			if (blueTeam.Count == redTeam.Count)
			{
				if(teamName=="Spectator")
				{
					unbalancedBlue = false;
					unbalancedRed = false;
				}
				else
				{
					unbalancedBlue = true;
					unbalancedRed = true;
				}
			}
			blueTeam.Sort (kills);
			redTeam.Sort (kills);
		}
	}
	/// <summary>
	/// Shows the result text and swoosh, then either restarts the next Elimination round after 4.5
	/// seconds in total (master only) or, when the match is over, shows the final screen, plays the
	/// result voice and resets the camera.
	/// </summary>
	public IEnumerator RoundOver()
	{
		gameStatus = (string)PhotonNetwork.room.customProperties["GameStatus"];
		fs.enabled = true;
		fs.ShowFinalText();
		audio.Stop();
		audio.clip = swoshSound;
		audio.Play();
		yield return new WaitForSeconds(2f);
		if (GameMode == "Elimination")
		{
			if (redTeamScore<10 && blueTeamScore<10)
			{
				yield return new WaitForSeconds(2.5f);
				if (PhotonNetwork.isMasterClient) SetGameStatus ("Play");
			}
			else
			{
				if (PhotonNetwork.isMasterClient)mc.ShowFinalScreen ();
				FinalVoice ();
				ActivateWellcomeCamera(defaultSpectatorPos, defaultSpectatorRot, false);
			}
		}
		if (GameMode == "TDM")
		{
			if (PhotonNetwork.isMasterClient)mc.ShowFinalScreen();
			FinalVoice ();
			ActivateWellcomeCamera(defaultSpectatorPos, defaultSpectatorRot, false);
		}
		// Clears any nuke flash left over when the round ended.
		whiteScreen.color = new Color(1,1,1,0);
		whiteScreen.gameObject.SetActive(false);
	}
	void FinalVoice()
	{
		if (gameStatus == "BlueWin")
		{
			audio.PlayOneShot(blueTeamWon, os.audioListenerVolume);
		}
		if (gameStatus == "RedWin")
		{
			audio.PlayOneShot(redTeamWon, os.audioListenerVolume);
		}
		if (gameStatus == "Draw")
		{
			audio.PlayOneShot(draw, os.audioListenerVolume);
		}
	}
	/// <summary>
	/// The countdown runs in whole seconds, first tick one second after this call; a nuke death
	/// waits nukeDelay instead. The earlier invoke is cancelled first so two repeating countdowns
	/// cannot run at once.
	/// </summary>
	public void RespawnDelay(string teamName, int delayTime, bool skipFirstP)
	{
		isPaused = false;
		spawnDelay = true;
		skipFirstPart = skipFirstP;
		if(!killedByNuke && !nukeMode) timer = delayTime;
		else timer  = (int)nukeDelay;
		CancelInvoke("RespawnAfter");
		InvokeRepeating("RespawnAfter", 1, 1);
		SwapTeam(teamName);
	}
	public void SwapTeam(string teamName)
	{
		ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
		tempProps.Add("TeamName", teamName);
		AddPlayerPropertiesToList(tempProps);
	}
	/// <summary>
	/// Changes arriving within 0.15 seconds are sent in one SetCustomProperties call; Merge
	/// overwrites existing keys, so the latest value of a key wins.
	/// </summary>
	public void AddPlayerPropertiesToList(ExitGames.Client.Photon.Hashtable h)
	{
		groupPlayerProperties.Merge(h);
		if (!sendingUpdatedHash)
		{
			StartCoroutine(ApplyPLayerPropertiesCoroutine());
		}
	}
	private IEnumerator ApplyPLayerPropertiesCoroutine()
	{
		sendingUpdatedHash = true;
		yield return new WaitForSeconds(0.15f);
		PhotonNetwork.player.SetCustomProperties(groupPlayerProperties);  // send all properties as joined, but only once
		groupPlayerProperties.Clear();
		sendingUpdatedHash = false;
	}
	public void AddRoomPropertiesToList(ExitGames.Client.Photon.Hashtable h)
	{
		groupRoomProperties.Merge(h);
		if (!sendingRoomUpdatedHash)
		{
			StartCoroutine(ApplyRoomPropertiesCoroutine());
		}
	}
	private IEnumerator ApplyRoomPropertiesCoroutine()
	{
		sendingRoomUpdatedHash = true;
		yield return new WaitForSeconds(0.15f);
		PhotonNetwork.room.SetCustomProperties(groupRoomProperties);  // send all properties as joined, but only once
		groupRoomProperties.Clear();
		sendingRoomUpdatedHash = false;
	}
	/// <summary>
	/// With delayTime 3, ticks at 1, 2 and 3 seconds take timer to 0 and spawn on the third.
	/// </summary>
	void RespawnAfter()
	{
		timer--;
		if (timer <= 0)
		{
			spawnDelay = false;
			SpawnPlayer(teamName, skipFirstPart);
			CancelInvoke("RespawnAfter");
		}
	}
	/// <summary>
	/// Removes any existing body first and updates TeamName only when it changed.
	/// </summary>
	public void SpawnPlayer(string team, bool skipFirstPart)
	{
		killedByNuke = false;
		DestroyPlayerIfExist ();
		if ((string)PhotonNetwork.player.customProperties["TeamName"] != team)
		{
			SwapTeam(team);
		}
		if(ragdollSpectateCamera)ragdollSpectateCamera.gameObject.SetActive(false);
		// Joining an Elimination round with both teams populated spectates instead of spawning,
		// unless skipFirstPart is set.
		if (GameMode == "Elimination" &&
		    redTeamTotal > 0 &&
		    blueTeamToTal > 0 && !skipFirstPart)
		{
			ActivateWellcomeCamera(spectatorInitialPos.position, spectatorInitialPos.eulerAngles, true);
		}
		else
		{
			// A body is spawned only while the room is in Play, at a random point of the team's
			// list; the Spectator team spawns at spectatorInitialPos.
			if((string)PhotonNetwork.room.customProperties["GameStatus"]=="Play")
			{
				enableHelper.SetActive (true);
				if (team == "RedTeam")sdp.SpawnPlayerHere(RedSpawnPoints[UnityEngine.Random.Range (0, RedSpawnPoints.Count)], false);
				if (team == "BlueTeam")sdp.SpawnPlayerHere(BlueSpawnPoints[UnityEngine.Random.Range(0, BlueSpawnPoints.Count)], false);
				if (team == "Spectator")sdp.SpawnPlayerHere(spectatorInitialPos, true);
				spectatePlayer = false;
				spectatorCamera.SetActive (false);
				spawnDelay = false;
			}
		}
		amm.OurTeam = team;
	}
	public void LeaveRoom()
	{
		if (PhotonNetwork.connected)
		{
			isPaused = false;
			PhotonNetwork.LeaveRoom();
			weConnected = false;
		}
	}
	/// <summary>
	/// Incoming network messages are held until the pool exists; after 1.75 more seconds a missing
	/// PlayerStatus sends us back out of the room.
	/// </summary>
	private IEnumerator DelayedSetup()
	{
		while (!sdp.op.doneSpawn) yield return null;
		PhotonNetwork.isMessageQueueRunning = true;
		previousPlayerStatus = "Dead";
		yield return new WaitForSeconds(1.75f);
		if (PhotonNetwork.playerList.Length > 0 && PhotonNetwork.player.customProperties["PlayerStatus"] != null)
		{
			PlayerJoinedRoom();
		}
		else
		{
			LeaveRoom();
		}
	}
	private void PlayerJoinedRoom()
	{
		print("We joined room");
		TDMtime = 600f;
		EGMtime = 150f;
		GameMode = (string)PhotonNetwork.room.customProperties["GameMode"];
		gameStatus = (string)PhotonNetwork.room.customProperties["GameStatus"];
		amm.GameMode = GameMode;
		// The master starts the round clock and zeroes both scores; other clients adopt the
		// existing RoundTime.
		if (PhotonNetwork.isMasterClient)
		{
			referenceTime = (float)PhotonNetwork.time;
			ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
			tempProps.Add("RoundTime", referenceTime);
			tempProps.Add("RedScore", 0);
			tempProps.Add("BlueScore", 0);
			PhotonNetwork.room.SetCustomProperties(tempProps);
		}
		else
		{
			referenceTime = (float)PhotonNetwork.room.customProperties["RoundTime"];
		}
		StartCoroutine(CheckOurMap());
		for (int i=0; i<xx8.propFiles.Count; i++)
		{
			if (xx8.propFiles[i].name == "TDMRoundDuration")TDMtime = float.Parse(xx8.propFiles[i].variable);
			if (xx8.propFiles[i].name == "EGMRoundDuration")EGMtime = float.Parse(xx8.propFiles[i].variable);
			// bm.rar and bm.tp are ColorHelper.cnst minus the configured counts.
			if (xx8.propFiles[i].name == "AmmoRestockCount")bm.rar = ColorHelper.cnst - int.Parse(xx8.propFiles[i].variable);
			if (xx8.propFiles[i].name == "TeleportCount")bm.tp = ColorHelper.cnst - int.Parse(xx8.propFiles[i].variable);
		}
		if (GameMode == "Elimination")matchTime = EGMtime;
		if (GameMode == "TDM")matchTime = TDMtime;
		print("Match time has been Setup");
		if (am)StartCoroutine(CheckIfPlayerDuplicated());
		else doneCheckingDuplicatedAccounts = true;
		// Set last, since it enables Update and FixedUpdate.
		weConnected = true;
	}
	public void ActivateWellcomeCamera(Vector3 pos, Vector3 rot, bool canMove)
	{
		DestroyPlayerIfExist();
		// The camera is placed at pos unless a round is in Play, orbiting is allowed and a player
		// is already being followed, in which case it keeps its view.
		if(gameStatus!="Play" || !canMove || (playerCurrentlySpectating == null)) 
		{
			spectatorCamera.transform.position = pos;
			spectatorCamera.transform.eulerAngles = rot;
		}
		spectatorCamera.SetActive(true);
		if(ragdollSpectateCamera)ragdollSpectateCamera.gameObject.SetActive(false);
		welcCam.mouseOrbit.enabled = canMove;
		// In spectate mode with orbiting enabled, steps to the next player in spectatorSwitch's
		// direction and orbits that player's spectatePoint.
		if(spectatePlayer && canMove)
		{
			GetPlayerToSpectate (spectatorSwitch);
			if(playerCurrentlySpectating) 
				welcCam.mouseOrbit.SendMessage ("AssignTarget", playerCurrentlySpectating.GetComponent<VariableHolder> ().spectatePoint, SendMessageOptions.DontRequireReceiver);
		}
	}
	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		// The master wipes the leaver's buffered RPCs and custom properties; every client shows
		// the leave message.
		if (PhotonNetwork.isMasterClient)ClearPlayerProperties (otherPlayer);
		wkw.LeftRoomLocalMessage(otherPlayer.name);
	}
	public void ClearPlayerProperties(PhotonPlayer other)
	{
		if (PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.RemoveRPCs(other);
			ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
			tempProps.Add("TeamName", null);
			tempProps.Add("KillsDeaths", null);
			tempProps.Add("PlayerStatus", null);
			tempProps.Add("Logged", null);
			// Also clears the per-player key formed from the leaver's ID followed by their name.
			tempProps.Add(other.ID.ToString()+other.name, null);
			tempProps.Add("FiringStamp", null);
			tempProps.Add("PlayerData", null);
			tempProps.Add("UnfrequentStates", null);
			other.SetCustomProperties(tempProps);
		}
	}
	/// <summary>
	/// Team counts are recomputed and, during an Elimination round, a win check is started unless
	/// one is already running.
	/// </summary>
	void OnMasterClientSwitched()
	{
		CheckPlayerCount ();
		if (GameMode == "Elimination" && gameStatus == "Play")
		{
			if (!checkingEliminationWins) StartCoroutine (RecheckEliminationWins ());
		}
	}
	void OnPhotonPlayerPropertiesChanged()
	{
		CheckPlayerCount ();
		if (GameMode == "Elimination" && gameStatus == "Play")
		{
			if (!checkingEliminationWins)StartCoroutine (RecheckEliminationWins ());
		}
	}
	private void CheckPlayerCount()
	{
		PhotonPlayer[] tempPlayers = PhotonNetwork.playerList;
		redTeamAlive = 0;
		blueTeamAlive = 0;
		redTeamTotal = 0;
		blueTeamToTal = 0;
		spectatorsTotal = 0;
		for (int i=0; i<tempPlayers.Length; i++)
		{
			if(tempPlayers[i].customProperties ["TeamName"]!=null)
			{
				if((string)tempPlayers[i].customProperties ["TeamName"]=="RedTeam")
				{
					// A player counts as alive when the x of PlayerStatus is nonzero.
					if(((Vector2)tempPlayers[i].customProperties["PlayerStatus"]).x!=0)
					{
						redTeamAlive++;
					}
					redTeamTotal++;
				}
				if((string)tempPlayers[i].customProperties ["TeamName"]=="BlueTeam")
				{
					if(((Vector2)tempPlayers[i].customProperties["PlayerStatus"]).x!=0)
					{
						blueTeamAlive++;
					}
					blueTeamToTal++;
				}
				if((string)tempPlayers[i].customProperties ["TeamName"]=="Spectator")
				{
					spectatorsTotal++;
				}
			}
		}
	}
	/// <summary>
	/// A round only counts as started once both teams have had someone alive, so a team that is
	/// empty from the start does not end it at once. The master waits 0.75 seconds and recounts
	/// before awarding the win; the -1 passed for the loser leaves that score unchanged.
	/// </summary>
	IEnumerator RecheckEliminationWins()
	{
		checkingEliminationWins = true;
		if (!eliminationStarted && redTeamAlive > 0 && blueTeamAlive > 0) eliminationStarted = true;
		if (eliminationStarted && PhotonNetwork.isMasterClient)
		{
			if (redTeamAlive == 0 || blueTeamAlive == 0)
			{
				yield return new WaitForSeconds (0.75f);
				CheckPlayerCount ();
				yield return new WaitForSeconds(0.15f);
				if (redTeamAlive > 0 && blueTeamAlive == 0)
				{
					ResetTeamScores ((int)PhotonNetwork.room.customProperties ["RedScore"]+1, -1);
					SetGameStatus ("RedWin");
				}
				if (redTeamAlive == 0 && blueTeamAlive > 0)
				{
					ResetTeamScores (-1, (int)PhotonNetwork.room.customProperties ["BlueScore"]+1);
					SetGameStatus ("BlueWin");
				}
				if (redTeamAlive == 0 && blueTeamAlive == 0) SetGameStatus("Draw");
				yield return new WaitForSeconds (0.15f);
			}
		}
		yield return new WaitForEndOfFrame ();
		checkingEliminationWins = false;
	}
	void OnPhotonCustomRoomPropertiesChanged()
	{
		if (GameMode == "TDM")
		{
			StartCoroutine (RecheckRoomTeamScores ());
		}
	}
	/// <summary>
	/// After 0.25 seconds, announces a team moving ahead by exactly one point, say red at 4 to 3,
	/// unless that team was the last one announced.
	/// </summary>
	IEnumerator RecheckRoomTeamScores()
	{
		yield return new WaitForSeconds (0.25f);
		if (redTeamScore > blueTeamScore && redTeamScore - blueTeamScore == 1 && previousTeamLead != 1)
		{
			audio.PlayOneShot(redTeamLead, os.audioListenerVolume);
			previousTeamLead = 1;
		}
		if (redTeamScore < blueTeamScore && blueTeamScore - redTeamScore == 1 && previousTeamLead != 2)
		{
			audio.PlayOneShot(blueTeamLead, os.audioListenerVolume);
			previousTeamLead = 2;
		}
	}
	/// <summary>
	/// Leaving, a failed join and a disconnect all clear weConnected and return to MainMenu.
	/// </summary>
	void OnLeftRoom()
	{
		print("We leaving room");
		weConnected = false;
		lmm.LoadScene("MainMenu");
	}
	void OnPhotonJoinRoomFailed()
	{
		print("Failed to join room");
		weConnected = false;
		lmm.LoadScene("MainMenu");
	}
	void OnDisconnectedFromPhoton()
	{
		print("Disconnected from Photon Cloud");
		weConnected = false;
		lmm.LoadScene("MainMenu");
	}
	/// <summary>
	/// Steps spectatingIndex by dir over remotePlayers, where an empty playerTeam marks an unused
	/// slot. If the new slot is unused it scans for the nearest used one, wrapping around; with
	/// four slots used at 0 and 2, moving forward from 2 lands on 3, finds nothing above and wraps
	/// to 0. If no slot is used, the current target stays.
	/// </summary>
	void GetPlayerToSpectate(int dir)
	{
		int leftIndex = -1;
		int rightIndex = -1;
		int maxSpectate = -1;
		bool success = false;
		if (dir > 0)
		{
			if (spectatingIndex < sdp.op.remotePlayers.Length) spectatingIndex ++;
		}
		else
		{
			if (spectatingIndex > -1) spectatingIndex --;
		}
		if (spectatingIndex > -1 && spectatingIndex < sdp.op.remotePlayers.Length && 
		    sdp.op.remotePlayers [spectatingIndex].playerTeam != string.Empty)
		{
			playerCurrentlySpectating = sdp.op.remotePlayers [spectatingIndex].transform;
			success = true;
		}
		else
		{
			if (spectatingIndex < 0)spectatingIndex = 0;
			else if (spectatingIndex > sdp.op.remotePlayers.Length - 1) spectatingIndex = sdp.op.remotePlayers.Length - 1;
			for (int i=0; i<sdp.op.remotePlayers.Length; i++)
			{
				if (sdp.op.remotePlayers [i].playerTeam != string.Empty)
				{
					// rightIndex is the nearest valid index above the current one. leftIndex is
					// the nearest valid index below it when moving down, and the lowest one (the
					// wrap-around) when moving up.
					if (i > spectatingIndex && rightIndex == -1) rightIndex = i;
					if (i < spectatingIndex && (leftIndex == -1 || dir < 0)) leftIndex = i;
					maxSpectate = i;
				}
			}
		}
		if (!success)
		{
			if (dir > 0)
			{
				if (rightIndex > -1)
				{
					playerCurrentlySpectating = sdp.op.remotePlayers [rightIndex].transform;
					spectatingIndex = rightIndex;
				}
				else if (leftIndex > -1)
				{
					playerCurrentlySpectating = sdp.op.remotePlayers [leftIndex].transform;
					spectatingIndex = leftIndex;
				}
			}
			else
			{
				if (leftIndex > -1)
				{
					playerCurrentlySpectating = sdp.op.remotePlayers [leftIndex].transform;
					spectatingIndex = leftIndex;
				}
				else if (maxSpectate > -1)
				{
					playerCurrentlySpectating = sdp.op.remotePlayers [maxSpectate].transform;
					spectatingIndex = maxSpectate;
				}
			}
		}
	}
	IEnumerator DoNukeExplosion()
	{
		// Only a local player with bm.blockDisplay set is killed, via a FallDamage message of 101.
		if (Player)
		{
			if(bm.blockDisplay)
			{
				killedByNuke = true;
				Player.SendMessage("FallDamage",101f,SendMessageOptions.DontRequireReceiver);
			}
		}
		nukeAudioSource.volume = 0.2f;
		nukeAudioSource.clip = nukeExplosion;
		nukeAudioSource.Play();
		// Sizes the flash to a 16:9 area as tall as the screen and centred horizontally; on
		// 1920x1080 it covers the whole screen.
		whiteScreen.pixelInset = new Rect(Screen.width/2-Screen.height*1.7777778f/2f,Screen.height/2-Screen.height/2,Screen.height*1.7777778f, Screen.height);
		whiteScreen.color = Color.white;
		whiteScreen.gameObject.SetActive(true);
		yield return new WaitForSeconds (1f);
		// Each frame moves alpha part of the way toward zero, so the flash fades out gradually and
		// is hidden once alpha is at most 0.01.
		while(whiteScreen.color.a>0.01f)
		{
			whiteScreen.color = Color.Lerp(whiteScreen.color, new Color(1,1,1,0), Time.deltaTime*1f);
			yield return null;
		}
		whiteScreen.gameObject.SetActive(false);
	}
	/// <summary>
	/// After 1.5 seconds, checks each other player whose Logged is nonzero. If the last word of
	/// their name matches our name's last whole word, a warning shows and LeaveRoom runs in 5
	/// seconds; our name is prefixed with a space, so "Beta" does not match a last word "eta".
	/// </summary>
	IEnumerator CheckIfPlayerDuplicated()
	{
		doneCheckingDuplicatedAccounts = false;
		wgui.enabled = false;
		yield return new WaitForSeconds (1.5f);
		PhotonPlayer[] tmpPlayer = PhotonNetwork.playerList;
		for (int i=0; i<tmpPlayer.Length; i++)
		{
			if (tmpPlayer [i] != PhotonNetwork.player)
			{
				if (tmpPlayer [i].customProperties ["Logged"] != null)
				{
					// The last space-separated word of the other player's name is compared with
					// the last word of our own name.
					string[] tmpName = tmpPlayer [i].name.Split (' ');
					if (tmpName.Length == 0)
					{
						tmpName = new string[1];
						tmpName [0] = string.Empty;
					}
					int tmpLogged = (int)tmpPlayer[i].customProperties["Logged"];
					if (tmpLogged != 0)
					{
						if (tmpName [tmpName.Length - 1] != string.Empty)
						{
							if ((" " + PhotonNetwork.playerName).EndsWith (" " + tmpName [tmpName.Length - 1]))
							{
								if (!wgui.enabled)
								{
									wgui.enabled = true;
									wgui.message = "This account already in game. Disconnecting in 5 seconds";
									Invoke ("LeaveRoom", 5);
								}
							}
						}
					}
				}
			}
		}
		// While the warning is up the check is never marked done, so the idle timer in Update
		// stays off.
		if (!wgui.enabled) doneCheckingDuplicatedAccounts = true;
		print ("Done checking for duplicate accounts");
	}
	private void CheckPlayerGlitch()
	{
		// Starts one unit above the player's position.
		playerPos = new Vector3(Player.transform.position.x,Player.transform.position.y+1f, Player.transform.position.z);
		if (checkType == 0)
		{
			rmmPos = new Vector3(Player.transform.position.x,Player.transform.position.y+100f, Player.transform.position.z);
			checkType = 1;
		}
		else
		{
			rmmPos = transform.position;
			checkType = 0;
		}
		direction = rmmPos - playerPos;
		// A ray from the player toward the target stops just short of the first obstacle, pulled
		// back by a five-hundredth of the ray.
		if(Physics.Raycast(playerPos, direction, out hit, Vector3.Distance(playerPos, rmmPos), lineMask))
		{
			rmmPos = hit.point - direction / 500f;
		}
		direction = playerPos - rmmPos;
		// A ray back from that point to the player that hits anything not tagged Head, Torso or
		// Limbs means geometry lies between, and the player gets a FallDamage of 101.
		if(Physics.Raycast(rmmPos, direction, out hit, Vector3.Distance(rmmPos, playerPos), lineMask))
		{
			print ("Player is glitching t(*.*t)");
			Transform target = hit.transform;
			if(!target.CompareTag("Head") && !target.CompareTag("Torso") && !target.CompareTag("Limbs"))
			{
				Player.SendMessage("FallDamage",101f,SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	/// <summary>
	/// A negative score leaves that team's room property untouched.
	/// </summary>
	public void ResetTeamScores(int redScore, int blueScore)
	{
		ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
		if(redScore>-1) tempProps.Add("RedScore", redScore);
		if(blueScore>-1) tempProps.Add("BlueScore", blueScore);
		AddRoomPropertiesToList(tempProps);
	}
	void ResetKillsDeaths()
	{
		ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
		tempProps.Add("KillsDeaths", new Vector2(0,0));
		AddPlayerPropertiesToList(tempProps);
	}
	void SetNukeTime(float tempNukeTime)
	{
		ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
		// A value of -1 or less sends null, which removes NextNukeExplosion from the room
		// properties.
		if (tempNukeTime > -1) tempProps.Add("NextNukeExplosion", tempNukeTime);
		else tempProps.Add("NextNukeExplosion", null);
		AddRoomPropertiesToList(tempProps);
	}
	void SetGameStatus(string status)
	{
		ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
		tempProps.Add("GameStatus", status);
		AddRoomPropertiesToList(tempProps);
	}
	void SetPlayerStatus(Vector2 value)
	{
		ExitGames.Client.Photon.Hashtable tempProps = new ExitGames.Client.Photon.Hashtable();
		tempProps.Add("PlayerStatus", value);
		AddPlayerPropertiesToList(tempProps);
	}
	public void DestroyPlayerIfExist()
	{
		// Both bodies are removed, each through its own DestroyPlayer handler.
		if (Player)Player.SendMessage("DestroyPlayer", SendMessageOptions.RequireReceiver);
		if(Spectator)Spectator.SendMessage("DestroyPlayer", SendMessageOptions.RequireReceiver);
	}
}
