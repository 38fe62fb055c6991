/*
 * Runs the multiplayer lobby with Unity's immediate-mode GUI: a server list window, a
 * create-server form, and the joining and creating of Photon rooms. RerfeshServers probes three
 * cloud regions one after another, and each GetRoomsFromServer run fills pm.createdServers and
 * roomsStatus before advancing refreshState. During Repaint, DrawRoom writes the row under the
 * mouse into tempNumberCheck, OnGUI copies it into howerRoomInfo at the next Layout, and Update
 * reads it to detect double clicks. Both join paths and the create form hand off to
 * pm.lcm.LoadMapRemote. CreateNewRoom sets player properties and then creates or joins a room by
 * name, and OnJoinedRoom loads the map scene.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using VP;

public class ConnectMenu : Photon.MonoBehaviour
{
	public bool isConnected;
	/// <summary>
	/// Each region that connects adds countOfPlayers - 1, and 1 is added once after all regions
	/// finish. For counts 5, 3 and 1 that gives 4 + 2 + 0 + 1 = 7. A value below 1 disables search
	/// and the filter toggles.
	/// </summary>
	[HideInInspector]
	public float totalPlayers;
	/// <summary>
	/// Sum of countOfRooms over the regions that connected during the current refresh.
	/// </summary>
	int totalServers;
	[HideInInspector]
	public GUISkin guiSKin;
	public Texture blackScreen, loadScreen, selectedRegion, selectMouse;
	public Texture2D defaultPreview;
	public Texture privateIcon;
	public AudioClip clickSound;
	[HideInInspector]
	public float pointerPos = 135f;
	/// <summary>
	/// Index of the list row under the mouse, or -1 for none. It is copied from tempNumberCheck
	/// only on Layout events, so it stays the same for a frame's Layout and Repaint passes.
	/// </summary>
	[HideInInspector]
	public int howerRoomInfo = -1;
	/// <summary>
	/// Set by DrawRoom during Repaint when the mouse is inside a row. It is cleared to -1 when the
	/// mouse leaves the list.
	/// </summary>
	[HideInInspector]
	public int tempNumberCheck = -1;
	/// <summary>
	/// Index into pm.createdServers, or -1. Row indices equal list positions, so this indexes the
	/// list directly.
	/// </summary>
	int selectedRoom = -1;
	/// <summary>
	/// Recomputed every frame as !refreshRooms, so no row can be clicked into while the list is
	/// being rebuilt.
	/// </summary>
	bool canJoinRoom = true;
	[HideInInspector]
	public string playerName, clanName;
	Vector2 scroll, scroll2, scroll3, createServerScroll;
	/// <summary>
	/// requestingTime is the countdown that GetRoomsFromServer resets and spends on each wait
	/// phase.
	/// </summary>
	float fadeValue, requestingTime = 4.1f;
	[HideInInspector]
	public bool lobby;
	[HideInInspector]
	public bool refreshRooms;
	/// <summary>
	/// Last room list fetched. Each refresh resets it to empty, and CreateNewRoomEnumerator reuses
	/// it to check room names.
	/// </summary>
	RoomInfo[] tempRoomList;
	[HideInInspector]
	public string networkVersion;
	string serverNameToCreate = string.Empty, serverPassword = string.Empty, searchServers = string.Empty;
	[HideInInspector]
	public bool firstTimeRefrshing = true;
	/// <summary>
	/// Holds the last seen password text so that Update can tell when serverPassword was edited and
	/// strip its spaces.
	/// </summary>
	public string previousServerPassword = string.Empty;
	string enteredPassword = string.Empty;
	/// <summary>
	/// A length of exactly 32 is the test for registered-only access and for showing the Registered
	/// only toggle.
	/// </summary>
	[HideInInspector]
	public string hash = string.Empty;
	[HideInInspector]
	public bool hideEmpty, hideFull, hideCustomServers, hideDefaultServers;
	LoadingSequence ls;
	MainMenu mm;
	PublishMaps pm;
	xXx88 xx8;
	/// <summary>
	/// Seconds since the last mouse press over a row. It stops growing at about 0.5 s.
	/// </summary>
	float clickTime;
	/// <summary>
	/// One entry per probed region. Its order after a refresh decides the order of regions in the
	/// create form.
	/// </summary>
	public List<RoomsStatus> roomsStatus;
	/// <summary>
	/// Set to -1 when a refresh starts. Each region coroutine sets it to its currentState + 1,
	/// giving 0, 1 and 2 in turn.
	/// </summary>
	int refreshState;
	bool roomExist, privateServer, nukeMode, registeredOnly;
	/// <summary>
	/// Holds the running creation coroutine so that a new CreateNewRoom call can stop the previous
	/// one.
	/// </summary>
	IEnumerator createNewRoom;
	/// <summary>
	/// Each row is one game mode: column 0 holds its name, which is sent as the GameMode property,
	/// and column 1 holds its description.
	/// </summary>
	string[,] availableGameModes;
	int selectedGameMode;
	int[] playerLimits;
	int selectedPlayerLimit;
	int selectedMap;
	/// <summary>
	/// Region names shown in the create form. They are shuffled in Start and replaced after a
	/// refresh by the roomsStatus order.
	/// </summary>
	string[] regions;
	int selectedRegionIndex;
	bool wrongPassword;
	float refreshingTime;

	/// <summary>
	/// Summary of one region after a probe. A ping of -1 means the region did not connect or none
	/// of its rooms matched a known map.
	/// </summary>
	[System.Serializable]
	public class
	RoomsStatus
	{
		public string region;
		public int roomCount;
		public int ping = -1;

		public RoomsStatus(string reg, int rc, int png)
		{
			region = reg;
			roomCount = rc;
			ping = png;
		}
	}

	// Sorting servers based on room count
	public int SortRoomStatus(RoomsStatus A, RoomsStatus B)
	{
		// Returns +5 when A has more rooms, -5 when B has more, and 0 when equal. List.Sort is
		// therefore ascending: with A at 3 rooms and B at 1, the result is 5 and A sorts after B.
		int valueA = 0, valueB = 0;
		if (A.roomCount != B.roomCount) {
			if (A.roomCount > B.roomCount)
				valueA += 5;
			else
				valueB += 5;
		} else {
			valueA += 5;
			valueB += 5;
		}

		return valueA - valueB;
	}

	/// <summary>
	/// Sets Photon flags, builds the game mode, player limit and region tables, finds the
	/// components on the tagged object, and makes sure only one LoadingSequence remains.
	/// </summary>
	void Start()
	{
		// LoadMap switches the message queue off before a scene load, so it is switched back on
		// when the menu starts.
		PhotonNetwork.isMessageQueueRunning = true;
		// With this off, Photon does not remove a player's networked objects automatically when
		// that player leaves.
		PhotonNetwork.autoCleanUpPlayerObjects = false;
		print("Limit of Unreliable commands: " + PhotonNetwork.unreliableCommandsLimit);
		print("Autocleanup is: " + PhotonNetwork.autoCleanUpPlayerObjects);
	
		networkVersion = "v1.4.7";

		// Random.Range with int bounds excludes the maximum, so the suffix runs from 1111 to 9998.
		serverNameToCreate = "Gaming Server " + Random.Range(1111, 9999);

		// Available game modes
		availableGameModes = new string[2, 2];
		availableGameModes[0, 0] = "TDM";
		availableGameModes[0, 1] = "Two teams battling again each other.\nWhen round ends team with highest score wins the match.";

		availableGameModes[1, 0] = "Elimination";
		availableGameModes[1, 1] = "Battle between two teams. Match splitted by rounds.\nTeam that first reach 10 points wins.";

		// Available Player Limits
		playerLimits = new int[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 };
		// Index 6 into playerLimits selects 14 players as the default.
		selectedPlayerLimit = 6;

		regions = new string[] { "Europe", "USA", "Asia" };
		// Shuffle server regions
		for (int i = 0; i < 3; i++) {
			// Fisher–Yates shuffle: position i swaps with a random index in [i, 2], and the last
			// pass always swaps with itself.
			int rand = Random.Range(i, 3);
			string tempReg = regions[i];
			regions[i] = regions[rand];
			regions[rand] = tempReg;
		}

		mm = gameObject.GetComponent<MainMenu>();
		GameObject gameMode = GameObject.FindWithTag("xxx8");
		pm = gameMode.GetComponent<PublishMaps>();
		xx8 = gameMode.GetComponent<xXx88>();

		// Keep a single LoadingSequence, on the tagged object
		if (GameObject.FindWithTag("xxx8").GetComponent<LoadingSequence>() == null) {
			// The local component has to be read for LoadingAnimation1 before it is destroyed. The
			// new copy on the tagged object then becomes ls.
			ls = gameObject.GetComponent<LoadingSequence>();
			LoadingSequence tempLs = GameObject.FindWithTag("xxx8").AddComponent<LoadingSequence>();
			tempLs.LoadingAnimation1 = ls.LoadingAnimation1;
			tempLs.guiSkin = guiSKin;
			Destroy(ls);
			ls = tempLs;
		} else {
			ls = GameObject.FindWithTag("xxx8").GetComponent<LoadingSequence>();
			Destroy(gameObject.GetComponent<LoadingSequence>());
		}

		// Stays hidden until connectMenu enables it while a refresh is running.
		ls.enabled = false;
		refreshRooms = false;
		createServer = false;
		firstTimeRefrshing = true;
		hash = string.Empty;
	}
	
	void Update()
	{
		isConnected = PhotonNetwork.connected;
	
		// The process of joining the server
		if (howerRoomInfo > -1 && canJoinRoom) {
			// Pressing a row other than the last one resets the timer, so a click on a new row
			// never counts as a double click.
			if (Input.GetMouseButtonDown(0)) {
				if (selectedRoom != howerRoomInfo)
					clickTime = 0;

				selectedRoom = howerRoomInfo;
				// A second press on the same row while clickTime is strictly between 0 and 0.145 s
				// counts as a double click.
				wrongPassword = false;
				// Check if player clicks twice on the same joinable server
				if (clickTime > 0 && clickTime < 0.145) {
					// Make sure that server doesn't have max player limit
					bool playerLimitReached = false;
					// The room counts as full when playerCount >= maxPlayers, so 8/8 is full and
					// 7/8 is not.
					if (pm.createdServers[selectedRoom].serverInfo != null)
						playerLimitReached = pm.createdServers[selectedRoom].serverInfo.playerCount >= pm.createdServers[selectedRoom].serverInfo.maxPlayers;

					// Check if server have registered only access
					bool havePrivilige = ((string)pm.createdServers[selectedRoom].serverInfo.customProperties["RegisteredOnly"] == null
						|| (string)pm.createdServers[selectedRoom].serverInfo.customProperties["RegisteredOnly"] == bool.FalseString
							|| ((string)pm.createdServers[selectedRoom].serverInfo.customProperties["RegisteredOnly"] == bool.TrueString
							&& hash.Length == 32));

					// Joining needs a free slot, a positive ping (rooms from regions without a
					// measured ping carry -1), registered access, and a Password property that is
					// present.
					if (!playerLimitReached && pm.createdServers[selectedRoom].ping > 0 && havePrivilige && (string)pm.createdServers[selectedRoom].serverInfo.customProperties["Password"] != null) {
						// The stored Password is the MD5 of the creator's text, or empty when
						// there is none. The typed text is hashed the same way before the two are
						// compared.
						if ((string)pm.createdServers[selectedRoom].serverInfo.customProperties["Password"] == string.Empty
							|| MD5.md5(enteredPassword) == (string)pm.createdServers[selectedRoom].serverInfo.customProperties["Password"]) {
							// This server doesn't have password, so let's try to join
							wrongPassword = false;
							// Sends the map bundle URL (baseDownloadURL + mapName + ".unity3d"),
							// game mode, map version, scene bundle name, room name, max players,
							// region and the plain typed password.
							pm.lcm.LoadMapRemote(pm.baseDownloadURL + pm.createdServers[selectedRoom].map.mapName + ".unity3d", (string)pm.createdServers[selectedRoom].serverInfo.customProperties["GameMode"],
							                     pm.createdServers[selectedRoom].map.version.ToString(), (string)pm.createdServers[selectedRoom].serverInfo.customProperties["MapName"] + ".unity3d",
							                     pm.createdServers[selectedRoom].serverInfo.name, pm.createdServers[selectedRoom].serverInfo.maxPlayers, false,
							                     pm.createdServers[selectedRoom].region, enteredPassword);
						} else {
							// This server have password, wrong password
							wrongPassword = true;
						}
					}
				}

				// The timer restarts on every press, so the next press is measured from this one.
				clickTime = 0;
			}
		}

		// Click time setup
		if (clickTime < 0.5f)
			clickTime += Time.deltaTime;

		// Disable joining sever during listing
		canJoinRoom = !refreshRooms;

		// Server search should not have space in front
		if (searchServers.StartsWith(" "))
			searchServers = string.Empty;

		// New Server name setup
		if (serverNameToCreate.StartsWith(" "))
			serverNameToCreate = string.Empty;

		// Track how long the refresh is running
		if (refreshRooms) {
			// Once this passes 23 s, connectMenu enables REFRESH again. Its handler clears
			// refreshRooms before calling RerfeshServersRemote, so the refresh starts over.
			refreshingTime += Time.deltaTime;
		} else {
			refreshingTime = 0f;
		}

		// Server password can't contain spaces
		if (previousServerPassword != serverPassword) {
			// Spaces are removed and the result is stored in both fields, so the next frame sees
			// no change. For example, "ab c" becomes "abc".
			previousServerPassword = serverPassword;
			serverPassword = previousServerPassword.Replace(" ", string.Empty);
			previousServerPassword = serverPassword;
		}
	}

	void OnGUI()
	{
		GUI.skin = guiSKin;

		// Copying the hover index only during Layout keeps the Layout and Repaint passes of a
		// frame seeing the same row.
		if (Event.current.type == EventType.Layout) {
			if (tempNumberCheck > -1)
				howerRoomInfo = tempNumberCheck;
		}

		// Disable LoadingSequence when lobby is false
		if (!lobby) {
			// With lobby off, no window is drawn and the loading animation is hidden.
			ls.enabled = false;
		} else {

			GUI.depth = -30;
			GUI.color = Color.white;
		
			// Both windows use id 0. createServer decides which one is shown.
			if (!createServer) {
				GUI.Window(0, new Rect(Screen.width / 2 - 500, Screen.height / 2 - 300, 1000, 600), connectMenu, string.Empty);
			} else {
				GUI.Window(0, new Rect(Screen.width / 2 - 450, Screen.height / 2 - 250, 900, 500), CreateServerWindow, string.Empty);
			}
		}
	}

	bool createServer;

	/// <summary>
	/// Draws the create form. The selections are fields, so they survive closing and reopening the
	/// form. CREATE SERVER passes them to LoadMapRemote, while registeredOnly and nukeMode are read
	/// later by CreateNewRoomEnumerator.
	/// </summary>
	void CreateServerWindow(int id)
	{
		GUI.color = Color.white;

		SpaceDScript.DoWindowTitle("CREATE SERVER", new Rect(Screen.width / 2 - 450, Screen.height / 2 - 250, 900, 500));
		// Back button returns player to server list
		if (SpaceDScript.DoButton(new Rect(33, 403, 175, 55), "BACK")) {
			createServer = false;
			GetComponent<AudioSource>().PlayOneShot(clickSound);
		}
		// Create Server
		if (SpaceDScript.DoButton(new Rect(667, 403, 200, 55), "CREATE SERVER")) {
			// Server doesn't have password
			if (!privateServer)
				serverPassword = string.Empty;

			// Sends the mode name from column 0, the player count at the chosen limit index, the
			// region name, and the password. The password has already been cleared above when the
			// server is not private.
			pm.lcm.LoadMapRemote(pm.baseDownloadURL + pm.availableMaps[selectedMap].mapName + ".unity3d", availableGameModes[selectedGameMode, 0], pm.availableMaps[selectedMap].version.ToString(),
			                     pm.availableMaps[selectedMap].mapName + ".unity3d", serverNameToCreate, playerLimits[selectedPlayerLimit], false, regions[selectedRegionIndex], serverPassword);
			GetComponent<AudioSource>().PlayOneShot(clickSound);
		}

		SpaceDScript.DoTextStyle2(new Rect(15, 100, 140, 20), "Server Info");
		// label: Server Name:
		SpaceDScript.DoLabel(new Rect(55, 110, 300, 45), "Server Name:");
		// New server name
		serverNameToCreate = GUI.TextField(new Rect(165, 115, 240, 40), serverNameToCreate, 26);
		// label: GameMode
		SpaceDScript.DoLabel(new Rect(55, 145, 300, 45), "Game Mode:");
		// Previous / next game mode
		if (selectedGameMode == 0)
			GUI.enabled = false;
		else
			GUI.enabled = true;
		// Each arrow button is disabled at its bound, and the index test repeats that bound, so
		// the index stays within 0 to count - 1. The player limit and region arrows below work the
		// same way.
		if (SpaceDScript.DoButton(new Rect(168, 146, 62, 46), "<") && selectedGameMode > 0)
			selectedGameMode--;
		if (selectedGameMode == availableGameModes.GetLength(0) - 1)
			GUI.enabled = false;
		else
			GUI.enabled = true;
		if (SpaceDScript.DoButton(new Rect(220, 146, 62, 46), ">") && selectedGameMode < availableGameModes.GetLength(0) - 1)
			selectedGameMode++;
		GUI.enabled = true;
		GUI.color = ColorHelper.SelrilioGreen;
		SpaceDScript.DoLabel(new Rect(285, 145, 300, 45), availableGameModes[selectedGameMode, 0]);
		GUI.color = Color.white;
		// label: Limit:
		SpaceDScript.DoLabel(new Rect(55, 180, 300, 45), "Player Limit:");
		// Previous / next player limit
		if (selectedPlayerLimit == 0)
			GUI.enabled = false;
		else
			GUI.enabled = true;
		if (SpaceDScript.DoButton(new Rect(168, 181, 62, 46), "<") && selectedPlayerLimit > 0)
			selectedPlayerLimit--;
		if (selectedPlayerLimit == playerLimits.Length - 1)
			GUI.enabled = false;
		else
			GUI.enabled = true;
		if (SpaceDScript.DoButton(new Rect(220, 181, 62, 46), ">") && selectedPlayerLimit < playerLimits.Length - 1)
			selectedPlayerLimit++;
		GUI.enabled = true;
		GUI.color = ColorHelper.SelrilioGreen;
		SpaceDScript.DoLabel(new Rect(285, 180, 300, 45), playerLimits[selectedPlayerLimit].ToString());
		GUI.color = Color.white;
		// label: Server Region:
		SpaceDScript.DoLabel(new Rect(55, 215, 300, 45), "Server Region:");
		// Previous / next region
		if (selectedRegionIndex == 0)
			GUI.enabled = false;
		else
			GUI.enabled = true;
		if (SpaceDScript.DoButton(new Rect(168, 216, 62, 46), "<") && selectedRegionIndex > 0)
			selectedRegionIndex--;
		if (selectedRegionIndex == regions.Length - 1)
			GUI.enabled = false;
		else
			GUI.enabled = true;
		if (SpaceDScript.DoButton(new Rect(220, 216, 62, 46), ">") && selectedRegionIndex < regions.Length - 1)
			selectedRegionIndex++;
		GUI.enabled = true;
		GUI.color = ColorHelper.SelrilioGreen;
		SpaceDScript.DoLabel(new Rect(285, 215, 300, 45), regions[selectedRegionIndex]);
		GUI.color = Color.white;
		// Server is private or public?
		privateServer = SpaceDScript.DoToggle(new Vector2(50f, 258f), privateServer, "Private?");
		// Server can be Registered only
		if (!privateServer)
			GUI.enabled = false;
		else {
			// Have to be logged for this option
			if (hash.Length == 32)
				registeredOnly = SpaceDScript.DoToggle(new Vector2(275f, 258f), registeredOnly, "Registered only");
		}
		// label: Password;
		SpaceDScript.DoLabel(new Rect(55, 285, 300, 45), "Password:");
		// Server Password
		serverPassword = GUI.TextField(new Rect(165, 290, 175, 40), serverPassword, 15);
		// The password field above is drawn disabled unless the server is private. Turning private
		// off keeps any earlier registeredOnly value, but RegisteredOnly ends up "True" only when
		// a password is set. The Nuke Mode toggle next appears only for TDM, and
		// CreateNewRoomEnumerator also zeroes the nuke timer for any other mode.
		GUI.enabled = true;
		// Nuke Mode
		if (availableGameModes[selectedGameMode, 0] == "TDM")
			nukeMode = SpaceDScript.DoToggle(new Vector2(170f, 258f), nukeMode, "Nuke Mode");
		

		SpaceDScript.DoTextStyle2(new Rect(30, 330, 140, 20), "Game Mode Info");
		// Game Mode description
		SpaceDScript.DoLabel(new Rect(55, 265, 400, 200), availableGameModes[selectedGameMode, 1]);
		
		SpaceDScript.DoTextStyle2(new Rect(390, 100, 140, 20), "Select Map");
		
		SpaceDScript.DoTextStyle2(new Rect(595, 100, 140, 20), "Preview");
		// Map preview
		if (pm.availableMaps[selectedMap].mapPreview != null) 
			SpaceDScript.DoImage(new Vector2(640, 120), pm.availableMaps[selectedMap].mapPreview);
		else
			SpaceDScript.DoImage(new Vector2(640, 120), defaultPreview);

		GUI.color = Color.white;
		SpaceDScript.DoLabel(new Rect(643, 220, 300, 45), "Hummer:");
		// Check if map has a Hummer
		if (pm.availableMaps[selectedMap].haveHummer) {
			GUI.color = ColorHelper.SelrilioGreen;
			SpaceDScript.DoLabel(new Rect(705, 220, 300, 45), "Yes");
		} else {
			GUI.color = ColorHelper.SelrilioRed;
			SpaceDScript.DoLabel(new Rect(705, 220, 300, 45), "No");
		}

		GUI.color = Color.white;
		SpaceDScript.DoLabel(new Rect(643, 245, 300, 45), "JetShip:");
		// Check if map has a JetShip
		if (pm.availableMaps[selectedMap].haveJetShip) {
			GUI.color = ColorHelper.SelrilioGreen;
			SpaceDScript.DoLabel(new Rect(705, 245, 300, 45), "Yes");
		} else {
			GUI.color = ColorHelper.SelrilioRed;
			SpaceDScript.DoLabel(new Rect(705, 245, 300, 45), "No");
		}
		GUI.color = Color.white;

		// GUILayout starts at the top of the window, so this gap drops the map list below the
		// headers.
		GUILayout.Space(80);
		
		// Map list
		GUILayout.BeginHorizontal();
		// The 390 px indent lines the scroll list up under the "Select Map" header at x 390.
		GUILayout.Space(390);
	
		createServerScroll = GUILayout.BeginScrollView(createServerScroll, GUILayout.Width(190), GUILayout.Height(250));
	
		GUILayout.Space(7);

		for (int i = 0; i < pm.availableMaps.Count; i++) {
			GUILayout.BeginHorizontal();
			GUILayout.Space(5);
		
			// Disabling the current map's button marks it as selected and stops it being picked
			// again.
			if (selectedMap == i)
				GUI.enabled = false;
			// Map buttons
			if (GUILayout.Button(pm.availableMaps[i].mapName, GUILayout.Width(155), GUILayout.Height(28))) {
				selectedMap = i;
			}

			GUI.enabled = true;
			GUILayout.EndHorizontal();
		
			GUILayout.Space(7);
		}
	
		GUILayout.EndScrollView();
		
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Draws the server list window: header, the REFRESH and CREATE SERVER buttons, search,
	/// scrollable rows from pm.createdServers, the filter toggles, and the info box for
	/// selectedRoom.
	/// </summary>
	void connectMenu(int id)
	{
		GUI.color = Color.white;

		SpaceDScript.DoWindowTitle("SERVER LIST", new Rect(Screen.width / 2 - 500, Screen.height / 2 - 300, 1000, 600));

		// Clears the lobby, options, armory and about flags on the MainMenu component and drops
		// the current selection.
		if (SpaceDScript.DoButton(new Rect(33, 503, 200, 55), "MAIN MENU")) {
			mm.lobby = false;
			mm.options = false;
			mm.armory = false;
			mm.about = false;
			selectedRoom = -1;
			GetComponent<AudioSource>().PlayOneShot(clickSound);
		}
	
		GUILayout.Space(50);

		GUI.color = Color.white;
	
		GUILayout.Space(5);

		GUILayout.BeginHorizontal();

		GUILayout.BeginHorizontal(GUILayout.Width(270));
		GUILayout.Label("Server Name");
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal(GUILayout.Width(200));
		GUILayout.Label("Map Name");
		GUILayout.EndHorizontal();
	
		GUILayout.BeginHorizontal(GUILayout.Width(115));
		GUILayout.Label("Player Count");
		GUILayout.EndHorizontal();
	
		GUILayout.BeginHorizontal(GUILayout.Width(115));
		GUILayout.Label("Game Mode");
		GUILayout.EndHorizontal();
	
		GUILayout.FlexibleSpace();
	
		GUILayout.BeginHorizontal(GUILayout.Width(70));
		GUILayout.Label("Ping");
		GUILayout.EndHorizontal();

		// REFRESH is disabled during a refresh until refreshingTime reaches 23 s.
		if (refreshRooms && refreshingTime < 23f)
			GUI.enabled = false;
 
		GUI.color = Color.white;
      	if (SpaceDScript.DoButton(new Rect(815, 47, 147, 50), "REFRESH")) {
			// The selection and every filter are reset because the refresh clears and rebuilds
			// pm.createdServers, so old indices no longer match.
			selectedRoom = -1;
			refreshRooms = false;
			RerfeshServersRemote();

			hideFull = false;
			hideEmpty = false;
			hideDefaultServers = false;
			hideCustomServers = false;
			searchServers = string.Empty;
			GetComponent<AudioSource>().PlayOneShot(clickSound);
		}

		GUI.color = Color.white;

		// CREATE SERVER stays disabled for the whole refresh.
		if (refreshRooms)
			GUI.enabled = false;

        if (SpaceDScript.DoButton(new Rect(38, 47, 200, 50), "CREATE SERVER")) {
			// The click does nothing until at least one map is available. It clears
			// enteredPassword, and CreateNewRoomEnumerator later compares that field against
			// existing rooms.
			if (pm.availableMaps.Count > 0) {
				createServer = true;
				enteredPassword = string.Empty;
				GetComponent<AudioSource>().PlayOneShot(clickSound);
			}
		}
		GUI.enabled = true;
	
		GUILayout.EndHorizontal();
	
		GUILayout.Space(15);
	
		GUI.color = Color.white;
		
		// If there is no players online, search should be down
		if (totalPlayers < 1)
			GUI.enabled = false;

		// Search textField
		SpaceDScript.DoLabel(new Rect(235, 483, 300, 45), "Search:");
		// Search text is limited to 26 characters. Update clears it whenever it starts with a
		// space.
		searchServers = GUI.TextField(new Rect(275, 487, 170, 40), searchServers, 26);

		GUI.enabled = true;

		scroll = GUILayout.BeginScrollView(scroll, GUILayout.Width(910), GUILayout.Height(260));
	
		// Server list loading
		if (!canJoinRoom) {
			// While refreshing, the loading animation is placed over the list and the rows are
			// drawn disabled.
			ls.enabled = true;
			ls.position = new Vector2(64, 100);
			GUI.enabled = false;
		} else {
			GUI.enabled = true;
			if (fadeValue < 0.02f)
				ls.enabled = false;
		}
	
		GUILayout.BeginVertical();
	
		// index advances for every entry, whether drawn or not, so a row's index is its list
		// position. roomsUsed counts only the rows actually drawn.
		int index = 0, roomsUsed = 0;
		if (pm.createdServers.Count > 0) {
			for (int i = 0; i < pm.createdServers.Count; i++) {

				// Entries without serverInfo, MapName or GameMode are skipped but still advance
				// index.
				if (pm.createdServers[i].serverInfo != null && (string)pm.createdServers[i].serverInfo.customProperties["MapName"] != null
					&& (string)pm.createdServers[i].serverInfo.customProperties["GameMode"] != null) {

					bool drawRoom = true;
					// hideFull hides rooms with no slot for one more player: 8/8 is hidden and 7/8
					// is shown. The search is a case-insensitive prefix match, so "gam" matches
					// "Gaming Server 1234". && binds tighter than ||.
					if (hideFull && pm.createdServers[i].serverInfo.playerCount + 1 > pm.createdServers[i].serverInfo.maxPlayers
						|| hideEmpty && pm.createdServers[i].serverInfo.playerCount == 0
						|| searchServers != string.Empty && !pm.createdServers[i].serverInfo.name.ToLower().StartsWith(searchServers.ToLower()))
						drawRoom = false;

					if (drawRoom) {

						// The private flag is true when Password is non-empty. NukeMode is the int
						// timer, and 0 means a normal match.
						DrawRoom(pm.createdServers[i].serverInfo.name, (string)pm.createdServers[i].serverInfo.customProperties["MapName"], (string)pm.createdServers[i].serverInfo.customProperties["GameMode"],
							pm.createdServers[i].serverInfo.playerCount, pm.createdServers[i].serverInfo.maxPlayers, false, pm.baseDownloadURL + pm.createdServers[i].map.mapName + ".unity3d", 
							pm.createdServers[i].map.version, index, 725, pm.createdServers[i].ping, (string)pm.createdServers[i].serverInfo.customProperties["Password"] != string.Empty,
						    (int)pm.createdServers[i].serverInfo.customProperties["NukeMode"]);
						roomsUsed++;
					}
				}
				index++;
			}

			// This message appears only when a search hides every entry. Filtering by the toggles
			// alone shows an empty list.
			if (roomsUsed == 0 && searchServers != string.Empty) {
				GUILayout.Label("Can't find server with given name.");
			}
		} else {
			// The list is empty: the label says "Searching..." while any fetch is running, and
			// otherwise invites the player to create a server.
			if (refreshRooms || pm.loadingCustomServerList)
				GUILayout.Label("Searching...");
			else 
				GUILayout.Label("No servers were created, be the first one to create!");
		}

		GUILayout.EndVertical();

		// After EndVertical, GetLastRect is the rows group. Leaving it clears the hover during
		// Repaint, where rects are valid.
		if (Event.current.type == EventType.Repaint) {
			if (!GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition)) {
				howerRoomInfo = -1;
				tempNumberCheck = -1;
			}
		}
	
		GUI.enabled = true;
		GUILayout.EndScrollView();

		// The same check runs against the scroll view's rect after EndScrollView.
		if (Event.current.type == EventType.Repaint) {
			if (!GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition)) {
				howerRoomInfo = -1;
				tempNumberCheck = -1;
			}
		}
	
		GUILayout.Space(15);
		GUILayout.BeginHorizontal();

		GUILayout.BeginVertical();
	
		GUILayout.Label("Players Connected: " + totalPlayers.ToString(), GUILayout.Width(200));
		GUILayout.Space(3);

		GUILayout.Label("Servers Created: " + totalServers.ToString(), GUILayout.Width(200));
		
		GUILayout.EndVertical();
	
		GUI.color = Color.white;
	
		// Servers box filter
		SpaceDScript.DoTextStyle2(new Rect(200, 410, 140, 20), "Server Filter");

		// If there is no players online, search should be down
		if (totalPlayers < 1)
			GUI.enabled = false;
		
		hideEmpty = SpaceDScript.DoToggle(new Vector2(230f, 430f), hideEmpty, "Hide Empty");
		hideFull = SpaceDScript.DoToggle(new Vector2(230f, 460f), hideFull, "Hide Full");

		GUI.enabled = true;

		// Box server info
		SpaceDScript.DoTextStyle2(new Rect(450, 410, 140, 20), "Server Info");
		// Map preview
		SpaceDScript.DoTextStyle2(new Rect(700, 410, 140, 20), "Preview");
       	// The info box reads pm.createdServers[selectedRoom] directly, so it is drawn only while a
       	// row is selected.
       	if (selectedRoom > -1) {
			DrawInfoBox(pm.createdServers[selectedRoom].serverInfo.name, false, bool.TrueString, (string)pm.createdServers[selectedRoom].serverInfo.customProperties["Creator"],
			            "0", ((string)pm.createdServers[selectedRoom].serverInfo.customProperties["Password"] != string.Empty), pm.createdServers[selectedRoom].region);

			GUI.color = Color.white;
			// A Texture converts to false when it is null or destroyed, and the default preview is
			// used in that case.
			if (pm.createdServers[selectedRoom].map.mapPreview)
				SpaceDScript.DoImage(new Vector2(745, 430), pm.createdServers[selectedRoom].map.mapPreview);
			else
				SpaceDScript.DoImage(new Vector2(745, 430), defaultPreview);
		}

		GUILayout.Space(230);
		GUILayout.EndHorizontal();
	}

	void DrawInfoBox(string roomName, bool newRoom, string enableXP, string roomCreator, string ratings, bool isPrivate, string region)
	{
		// canJoin applies the same rule as Update. RegisteredOnly is saved through bool.ToString,
		// so it holds "True" or "False" and is compared with TrueString and FalseString. A missing
		// value also allows joining.
		GUI.color = Color.white;

		// Check if server have login requirements
		bool canJoin = ((string)pm.createdServers[selectedRoom].serverInfo.customProperties["RegisteredOnly"] == null
			|| (string)pm.createdServers[selectedRoom].serverInfo.customProperties["RegisteredOnly"] == bool.FalseString
				|| ((string)pm.createdServers[selectedRoom].serverInfo.customProperties["RegisteredOnly"] == bool.TrueString
				&& hash.Length == 32));

		// Button Connect
		if (canJoin && SpaceDScript.DoButton(new Rect(485f, 503f, 250f, 55f), "JOIN SERVER")) {
			// Same password test as the double click in Update. This button does not check player
			// count or ping.
			if ((string)pm.createdServers[selectedRoom].serverInfo.customProperties["Password"] == string.Empty
				|| MD5.md5(enteredPassword) == (string)pm.createdServers[selectedRoom].serverInfo.customProperties["Password"]) {
				// This server doesn't have password, so let's try to join
				wrongPassword = false;
				pm.lcm.LoadMapRemote(pm.baseDownloadURL + pm.createdServers[selectedRoom].map.mapName + ".unity3d", (string)pm.createdServers[selectedRoom].serverInfo.customProperties["GameMode"],
					pm.createdServers[selectedRoom].map.version.ToString(), (string)pm.createdServers[selectedRoom].serverInfo.customProperties["MapName"] + ".unity3d",
				                     pm.createdServers[selectedRoom].serverInfo.name, pm.createdServers[selectedRoom].serverInfo.maxPlayers, false,
				                     pm.createdServers[selectedRoom].region, enteredPassword);
			} else {
				// This server have password, wrong password
				wrongPassword = true;
			}
		}

		// GUI.TextField calls inside this area use coordinates relative to it, so the password
		// field at (105, 45) lands at (586, 475) in the window.
		GUILayout.BeginArea(new Rect(481f, 430f, 250f, 120f), string.Empty);
		GUILayout.BeginHorizontal();

		GUILayout.Space(10f);
		GUILayout.BeginVertical();

		GUILayout.BeginHorizontal();

		GUI.color = Color.white;

		GUILayout.Label(roomName, GUILayout.Height(25f));

		GUILayout.Space(10f);
		GUI.color = ColorHelper.SelrilioGreen;

		GUILayout.Label("by " + roomCreator, GUILayout.Height(25f));

		GUILayout.EndHorizontal();
		GUI.color = Color.white;

		// Room Region
		GUILayout.BeginHorizontal();
		GUILayout.Label("Region: ", GUILayout.Width(50f), GUILayout.Height(25f));
		GUI.color = ColorHelper.SelrilioGreen;

		GUILayout.Label(region, GUILayout.Width(70f), GUILayout.Height(25f));

		// Either join path sets wrongPassword, and clicking a row in Update clears it.
		if (wrongPassword) {
			GUI.color = ColorHelper.SelrilioRed;
			GUILayout.Label("[Wrong Password]", GUILayout.Width(110), GUILayout.Height(25));
		}

		GUI.color = Color.white;
		GUILayout.EndHorizontal();

		if (isPrivate) {
			GUI.color = ColorHelper.SelrilioOrange;
			GUILayout.Label("Enter Password: ", GUILayout.Height(27));
			GUI.color = Color.white;

			// Get input from user
			enteredPassword = GUI.TextField(new Rect(105, 45, 150, 40), enteredPassword, 15);
		} else {
			GUI.color = ColorHelper.SelrilioGreen;
			GUILayout.Label("This server does not require password", GUILayout.Height(27));
		}

		// Check if server have login requirements
		if (!canJoin)
			GUILayout.Box("Only registered members can join", GUILayout.Width(250), GUILayout.Height(50));

		GUILayout.EndVertical();

		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	
	public void RerfeshServersRemote()
	{
		// When no refresh is running, this stops every coroutine on this behaviour, including
		// region fetches and a pending room creation, and starts a fresh refresh at state -1.
		if(!refreshRooms) {
			StopAllCoroutines();
			refreshState = -1;
			StartCoroutine(RerfeshServers());
		}
	}
	
	IEnumerator RerfeshServers()
	{
		// Both lists and the counters are cleared first, so the window shows "Searching..." at
		// once.
		refreshRooms = true;
		pm.createdServers.Clear();
		roomsStatus.Clear();
	
		tempRoomList = new RoomInfo[0];
		totalPlayers = 0;
		totalServers = 0;
		
		// Waits until at least one map exists and both the doneLoadingWeaponConfig and done flags
		// are true.
		while(pm.availableMaps.Count <= 0 || !(mm.amm.doneLoadingWeaponConfig && xx8.done)) 
			yield return null;
		
		// Regions are probed one at a time, because each GetRoomsFromServer run disconnects and
		// reconnects Photon to its own region. Each wait ends when refreshState reaches the next
		// value.
		StartCoroutine(GetRoomsFromServer(CloudRegionCode.eu, "Europe", 5.3f, -1));
		while(refreshState != 0)
			yield return null;
		
		StartCoroutine(GetRoomsFromServer(CloudRegionCode.us, "USA", 5.3f, 0));
		while(refreshState != 1)
			yield return null;
		
		StartCoroutine(GetRoomsFromServer(CloudRegionCode.jp, "Asia", 5.3f, 1));
		while(refreshState != 2)
			yield return null;
		
		// Counts the local player once, since each region subtracted it.
		totalPlayers += 1;
		refreshRooms = false;

		pm.createdServers.Sort(pm.SortCustomRooms);

		// Sort servers based on room count
		roomsStatus.Sort(SortRoomStatus);
		// The ascending sort puts the fewest rooms first. Walking from the end, entries with a
		// ping are inserted at the front and the rest are appended. For Asia 0 rooms (ping -1),
		// USA 2 (ping 80) and Europe 5 (ping 40), the result is USA, Europe, Asia.
		List<RoomsStatus> tempRoomsStatus = new List<RoomsStatus>();
		for (int i = roomsStatus.Count - 1; i > -1; i--) {
			// Put online servers to top
			if (roomsStatus[i].ping > -1)
				tempRoomsStatus.Insert(0, roomsStatus[i]);
			else
				tempRoomsStatus.Add(roomsStatus[i]);
		}
		roomsStatus = tempRoomsStatus;

		// Regions are replaced only when all three statuses exist. selectedRegionIndex is
		// unchanged, so after this it may point at a different name.
		if (roomsStatus.Count > 2) {
			regions = new string[3];
			regions[0] = roomsStatus[0].region;
			regions[1] = roomsStatus[1].region;
			regions[2] = roomsStatus[2].region;
		}

		yield return null;
	}
	
	// Connecting to server and Retreiving Region Information
	IEnumerator GetRoomsFromServer(CloudRegionCode adress, string region, float idleTime, int currentState)
	{
		// Probes one region. requestingTime is the budget for connecting and for waiting on the
		// room list, and it is also checked before the list is used.
		int customServerIndexTemp = -1;
		int roomIndexTemp = -1;
		int savePing = -1;

		requestingTime = idleTime;
		
		// Disconnects from the previous region each frame until the client is no longer connected
		// or is already disconnecting.
		while (PhotonNetwork.connected && PhotonNetwork.connectionState != ConnectionState.Disconnecting) {
			PhotonNetwork.Disconnect();
			yield return null;
		}
		
		// The preferred region must be set before ConnectUsingSettings so the connection goes to
		// this region.
		PhotonNetwork.PhotonServerSettings.PreferredRegion = adress;
		var startTime = Time.timeSinceLevelLoad;
        
		// Each frame spends deltaTime from the budget and calls ConnectUsingSettings with
		// networkVersion whenever the state is Disconnected, so a failed attempt is retried until
		// the budget reaches 0.
		while (!PhotonNetwork.connected && requestingTime > 0f) {
			requestingTime -= Time.deltaTime;
			
			if (PhotonNetwork.connectionState != ConnectionState.InitializingApplication 
				&& PhotonNetwork.connectionState != ConnectionState.Connecting 
					&& PhotonNetwork.connectionState != ConnectionState.Disconnecting 
						&& PhotonNetwork.connectionState == ConnectionState.Disconnected) {
				PhotonNetwork.ConnectUsingSettings(networkVersion);
			}
			
			yield return null;
		}
		
		print("It took " + (Time.timeSinceLevelLoad - startTime) + " seconds to connect to " + region + " region");
		
		// Give the room list time to arrive
		yield return new WaitForSeconds(0.995f);
		
		print("Refreshing Server State: Finished Connecting to " + region);
		
		// Connection Sucess, retreiveng room list
		if (PhotonNetwork.connected) {
			// When players are in rooms and budget remains, this waits up to another 3.5 s for a
			// non-empty room list.
			if (PhotonNetwork.countOfPlayersInRooms > 0 && requestingTime > 0f) {
				requestingTime = 3.5f;
				// Waiting for list to fill
				while (PhotonNetwork.connected && PhotonNetwork.GetRoomList().Length == 0 && requestingTime > 0f) {
					requestingTime -= Time.deltaTime;
					yield return null;
				}
			}
			
			tempRoomList = PhotonNetwork.GetRoomList();

			// Subtracts 1 for this client, which is counted in every region it connects to.
			totalPlayers += PhotonNetwork.countOfPlayers - 1;
			totalServers += PhotonNetwork.countOfRooms;
		}

		customServerIndexTemp = -1;
		roomIndexTemp = -1;
		
		// Create room list
		if (tempRoomList.Length > 0 && requestingTime > 0f) {
			// The list is built only when budget remains. A timed-out region is therefore skipped,
			// and tempRoomList left from an earlier region is not added again. Only rooms whose
			// MapName matches a known map are added, and each match is paired with that map.
			for (int i = 0; i < tempRoomList.Length; ++i) {
				for (int j = 0; j < pm.availableMaps.Count; ++j) {
					if (tempRoomList[i].customProperties["MapName"] != null
						&& (string)tempRoomList[i].customProperties["MapName"] == pm.availableMaps[j].mapName) {
						
						int ping = -1;
						if (PhotonNetwork.connected) {
							// Random.Range(-5, 5) gives -5 to 4 added to the measured ping.
							// savePing keeps the last raw ping and stays -1 when no room matched.
							ping = PhotonNetwork.GetPing() + Random.Range(-5, 5);
							if (savePing != PhotonNetwork.GetPing())
								savePing = PhotonNetwork.GetPing();
						}
						pm.createdServers.Add(new PublishMaps.CreatedServer(tempRoomList[i], pm.availableMaps[j], ping, region));
					}
					
					if (customServerIndexTemp < j)
						customServerIndexTemp = j;
				}
				
				if (roomIndexTemp < i)
					roomIndexTemp = i;
			}
		}
		
		// A ping of -1 here marks the region as offline when RerfeshServers orders the regions.
		roomsStatus.Add(new RoomsStatus(region, PhotonNetwork.countOfRooms, savePing));
		// Advancing the state releases the matching wait loop in RerfeshServers.
		refreshState = currentState + 1;
	}

	/// <summary>
	/// Photon calls this by name after a create or join succeeds. The scene named by the room's
	/// MapName property is then loaded.
	/// </summary>
	void OnJoinedRoom()
	{
		StartCoroutine(LoadMap((string)PhotonNetwork.room.customProperties["MapName"]));
	}

	IEnumerator LoadMap(string SceneName)
	{
		// Pausing the message queue keeps incoming network messages from being handled during the
		// scene load. Start turns it back on.
		PhotonNetwork.isMessageQueueRunning = false;

		yield return new WaitForSeconds(0.5f);

		Application.backgroundLoadingPriority = ThreadPriority.High;

		// Loads the scene by name asynchronously. The coroutine resumes when loading finishes.
		var async = Application.LoadLevelAsync(SceneName);

		// wait for load level completion
		yield return async;

		print("Loading complete");
	}

	// Create room with given name and game mode
	public void CreateNewRoom(string newRoomName, string newGameMode, string newMapName, int newMaxPlayers, string password)
	{
		// Only one creation runs at a time: a repeat call stops the previous coroutine first.
		if (createNewRoom != null) StopCoroutine(createNewRoom);
		StartCoroutine(createNewRoom = CreateNewRoomEnumerator(newRoomName, newGameMode, newMapName, newMaxPlayers, password));
	}

	/// <summary>
	/// Sets the player's name and custom properties, waits for a stable room list, then either
	/// joins a matching room or creates a new one with the lobby-visible properties that the server
	/// list reads.
	/// </summary>
	public IEnumerator CreateNewRoomEnumerator(string newRoomName, string newGameMode, string newMapName, int newMaxPlayers, string password)
	{
		// Clan name and player name
		if (clanName == string.Empty)
			PhotonNetwork.playerName = playerName;
		else
			PhotonNetwork.playerName = clanName + " " + playerName;

		print("ConnectMenu.cs playerName name: " + PhotonNetwork.playerName);

		// If room name is empty, lets give it Random name
		if (newRoomName == string.Empty)
			newRoomName = "Gaming Server " + Random.Range(1111, 9999);

		print("Setting player properties!");

		// Setup team and player status
		ExitGames.Client.Photon.Hashtable setPlayerProperties = new ExitGames.Client.Photon.Hashtable();
		// Every player starts as a Spectator with zeroed KillsDeaths and PlayerStatus vectors.
		setPlayerProperties.Add("TeamName", "Spectator");
		setPlayerProperties.Add("KillsDeaths", new Vector2(0, 0));
		setPlayerProperties.Add("PlayerStatus", new Vector2(0, 0));

		// When mm.am is set, Logged holds the rank value converted from usrData.rankData. The
		// value is negated when upgradeRented equals the string converted from 275.
		if (mm.am) {	
			int multiply = mm.amm.upgradeRented == WM.UserScore.ConvertFromIntToString(275) ? -1 : 1;
			setPlayerProperties.Add("Logged", WM.UserScore.ConvertFromStringToInt(mm.am.usrData.rankData) * multiply);
		}

		PhotonNetwork.player.SetCustomProperties(setPlayerProperties);

		// Connect player to the room
		if (PhotonNetwork.countOfPlayersInRooms > 0) {
			// Waits for a non-empty list. Then tempRoomList is refreshed each frame until two
			// consecutive GetRoomList calls return the same array reference.
			while (PhotonNetwork.connected && PhotonNetwork.GetRoomList().Length == 0) {
				yield return null;
			}
			while (tempRoomList != PhotonNetwork.GetRoomList()) {
				tempRoomList = PhotonNetwork.GetRoomList();
				print("ConnectMenu.cs getting room list");

				yield return null;
			}
		}

		roomExist = false;

		// Make sure that room with this name doesn't exist
		for (int i = 0; i < tempRoomList.Length; ++i) {
			// For a room with the same name: if its password is empty or matches the MD5 of
			// enteredPassword and it uses the same map, it is joined. Otherwise the new room is
			// renamed, for example "Gaming Server 1234 [copy 517]", with a suffix from 111 to 998.
			if (tempRoomList[i].name == newRoomName) {
				// if room is without password or inputed password matched
				if ((string)tempRoomList[i].customProperties["Password"] == string.Empty
					|| (string)tempRoomList[i].customProperties["Password"] == MD5.md5(enteredPassword)) {
					if (newMapName == (string)tempRoomList[i].customProperties["MapName"]) {
						roomExist = true;
					} else {
						// Just to make sure, if room has same name but overwirting some other map
						newRoomName = newRoomName + " [copy " + Random.Range(111, 999) + "]";
					}
				} else {
					// Also make sure that someone doesnt come with same server name and different password (faking server)
					newRoomName = newRoomName + " [copy " + Random.Range(111, 999) + "]";
				}
			}
		}

		if (!roomExist) {
			// Re-set player name for this purpouse
			if (clanName == string.Empty)
				PhotonNetwork.playerName = playerName;
			else
				PhotonNetwork.playerName = clanName + " " + playerName;

			// The nuke timer is 30 only with Nuke Mode on in TDM, and 0 otherwise. DrawRoom shows
			// "NUKE" before the mode name when it is not 0.
			int nukeTimer = 30;
			if (!nukeMode || newGameMode != "TDM")
				nukeTimer = 0;

			// Only the MD5 of the password is stored. An empty password stays empty, and the list
			// treats that as a public room.
			string finalPassword = string.Empty;
			if (password != string.Empty)
				finalPassword = MD5.md5(password);

			// Setup server information
			ExitGames.Client.Photon.Hashtable setMapName = new ExitGames.Client.Photon.Hashtable();
			setMapName["MapName"] = newMapName;
			setMapName["GameMode"] = newGameMode;
			setMapName["GameStatus"] = "Play";
			setMapName["Password"] = finalPassword;
			setMapName["Creator"] = playerName;
			setMapName["NukeMode"] = nukeTimer;
			// "True" only when the Registered only toggle is on and a password was set.
			setMapName["RegisteredOnly"] = (registeredOnly && finalPassword != string.Empty).ToString();

			// Expose information to everyone for Server List
			string[] exposedProps = new string[] { "MapName", "GameMode", "GameStatus", "Password", "Creator", "NukeMode", "RegisteredOnly" };

			print("Password protected: " + (finalPassword != string.Empty));

			// Create New Room
			RoomOptions roomOptions = new RoomOptions();
			// customRoomPropertiesForLobby sends the listed keys with each room in lobby lists.
			// The server list and the join checks read those keys from RoomInfo.customProperties.
			roomOptions.isOpen = true;
			roomOptions.isVisible = true;
			roomOptions.maxPlayers = newMaxPlayers;
			roomOptions.customRoomProperties = setMapName;
			roomOptions.customRoomPropertiesForLobby = exposedProps;
			PhotonNetwork.CreateRoom(newRoomName, roomOptions, null);

		} else {
			// Room alredy exist, so join
			PhotonNetwork.JoinRoom(newRoomName);
		}
	}

	// Current server drawing
	public void DrawRoom(string newRoomName, string mapName, string newGameMode, int currentPlayers, int newMaxPlayers, bool createRoom, string mapURL, int version, int index, int buttonOffset, float ping, bool isPrivate, int nukeTimeTemp)
	{
		// If row is highlited
		if (howerRoomInfo == index)
			GUI.color = new Color(0.92f, 0.92f, 0.92f, 0.75f);
		else
			GUI.color = Color.white;

		// Each room is one "box" row. Its rect is read at the end for hover detection.
		GUILayout.BeginHorizontal("box", GUILayout.Height(20));

		// The name column is 260 px wide, or 232 px when the 20 px private icon takes the space
		// before it.
		int ofset = 260;

		// Check if this is private room)
		if (isPrivate) {
			GUI.color = Color.white;
			GUILayout.Label(privateIcon, GUILayout.Width(20), GUILayout.Height(20));
			ofset = 232;
		}

		// Server/Room Name
		if (selectedRoom != index)
			GUI.color = Color.white;
		else {
			// The selected row turns green, and fades to 0.65 alpha while the mouse is held down
			// on it.
			if (howerRoomInfo == index && Input.GetMouseButton(0))
				GUI.color = new Color(ColorHelper.SelrilioGreen.r, ColorHelper.SelrilioGreen.g, ColorHelper.SelrilioGreen.b, 0.65f);
			else
				GUI.color = ColorHelper.SelrilioGreen;
		}

		GUILayout.Label(newRoomName, GUILayout.Width(ofset), GUILayout.Height(20));

		GUILayout.Label(mapName, GUILayout.Width(200));

		// Player Count
		GUILayout.Label(currentPlayers + " / " + newMaxPlayers, GUILayout.Width(115), GUILayout.Height(20));

		// Game Mode
		if (nukeTimeTemp == 0)
			GUILayout.Label(newGameMode);
		else
			GUILayout.Label("NUKE " + newGameMode);

		GUILayout.FlexibleSpace();

		// Ping
		if (ping > 0 || ping == 0) 
			GUILayout.Label(ping.ToString(), GUILayout.Width(44), GUILayout.Height(20));
		else {
			// A negative ping, such as -1 for a region without a measured ping, is shown as
			// Offline in red.
			GUI.color = ColorHelper.SelrilioRed;
			GUILayout.Label("Offline", GUILayout.Width(44), GUILayout.Height(20));
		}

		GUILayout.EndHorizontal();
		
		// Reset color and gui
		GUI.color = Color.white;

		// During Repaint the last rect is this row's box. A hit stores index, and OnGUI copies it
		// into howerRoomInfo at the next Layout.
		if (Event.current.type == EventType.Repaint) {
			if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition)) {
				tempNumberCheck = index;
			}
		}
	}
}
