/*
 * Downloads a custom map bundle, reconnects Photon to the chosen region and creates a room there,
 * while drawing a black overlay with a progress log. LoadMapRemote starts the OpenOurMap
 * coroutine, which writes progress into gm.messages and fades fadeValue in and out; OnGUI renders
 * that log. Photon failure callbacks and RoomNameTaken set gm.error, which makes OnGUI offer a
 * MAIN MENU button. beginLoad marks a load in progress, blocks new loads and gates the overlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadCustomMap : Photon.MonoBehaviour {

    public Texture blackScreen;

    private DownloadMapBundle mapLoader;
	
	[HideInInspector]
	public PublishMaps pm;

	[HideInInspector]
	public ConnectMenu cm;

	[HideInInspector]
	public GameMenu gm;

	[HideInInspector]
	public bool beginLoad;

	[HideInInspector]
	public bool MapWasLoaded;

	/// <summary>
	/// Receives a map path only when its download ends without an error.
	/// </summary>
	[HideInInspector]
	public List<string> downloadLinks = new List<string>();

	[HideInInspector]
	public string roomCreator = string.Empty;

	[HideInInspector]
	public string verifiedStatus = string.Empty;

	[HideInInspector]
	public float averageRating;

	[HideInInspector]
	public float yourRating;

	[HideInInspector]
	public float valueToRate;

	[HideInInspector]
	public bool xpApproved;

	private GUIStyle mapNameStyle = new GUIStyle();

    private string currentMapName = string.Empty;

	private float fadeValue;

	/// <summary>
	/// Needs an object named DownloadBundles with a GameMenu and a Network-tagged object with a
	/// ConnectMenu; if either is missing, GetComponent runs on null and throws.
	/// </summary>
	void Start() {

		beginLoad = false;
		gm = GameObject.Find("DownloadBundles").GetComponent<GameMenu>();
		cm = GameObject.FindWithTag("Network").GetComponent<ConnectMenu>();
		mapLoader = gameObject.GetComponent<DownloadMapBundle>();
		pm = gameObject.GetComponent<PublishMaps>();

		mapNameStyle.fontSize = 50;
		mapNameStyle.alignment = TextAnchor.UpperRight;
		mapNameStyle.normal.textColor = Color.white;
		mapNameStyle.font = gm.guiSkin.font;
	}

	public void LoadMapRemote(string mapPath, string gameMode, string version, string mapName, string roomName, int maxPlayers,
		bool publish, string region, string password) {

		if(!beginLoad){

			// Clearing first makes the download line the first message, which the coroutine
			// rewrites in place.
			gm.messages.Clear();
			StartCoroutine(OpenOurMap(mapPath, gameMode, version, mapName, roomName, maxPlayers, publish, region, password));
		}
	}

    public void RoomNameTaken() {
		beginLoad = true;
        gm.error = true;
        gm.messages.Clear();
        gm.messages.Add("Error: Room name already taken...");

		StartCoroutine(FadeIn());
    }

	IEnumerator FadeIn(){

		while(fadeValue < 0.99f){

			// At 6 per second the fade reaches 0.99 in about a sixth of a second.
			fadeValue += Time.deltaTime * 6;
			yield return null;
		}
	}

    IEnumerator OpenOurMap(string mapPath, string gameMode, string version, string mapName, string roomName, int maxPlayers, 
   		bool publish, string region, string password) { //load map
		
		if(!cm && GameObject.FindWithTag("Network") != null){
			
			cm = GameObject.FindWithTag("Network").GetComponent<ConnectMenu>();
		}
		
        fadeValue = 0;
		MapWasLoaded = false;

		// Names without .unity3d skip downloading and connecting; unless publishing, they just end
		// the load and disable the component.
		if(mapName.Contains(".unity3d")){

			beginLoad = true;
			
	        currentMapName = mapName.Replace(".unity3d", string.Empty);
			
	        while (fadeValue < 0.99f) {
	            fadeValue += Time.deltaTime * 6;
	            yield return null;
	        }

	        gm.messages.Add("Downloading map... 0%");
			// int.Parse throws a FormatException if version is not an integer.
			StartCoroutine(mapLoader.LoadSceneBundle(mapPath, int.Parse(version)));

			while (mapLoader.download.isDone == false) {
	            // Progress 0.456 becomes 456 / 10 = 45.6, which rounds to 46%.
	            gm.messages[0] = "Downloading map..." + Mathf.Round(mapLoader.progress * 1000 / 10 ) + "%";
	            yield return null;
			}
			
			if(mapLoader.download.error == null){

				downloadLinks.Add(mapPath);
			}
			
	        gm.messages[0] = "Downloading map... 100%";
			
	        // The scene name must equal the file name without its extension, so a bundle named
	        // Arena.unity3d needs a scene called Arena.
	        if (Application.CanStreamedLevelBeLoaded(currentMapName) == false) {
				
	            gm.messages[0] = "Downloading map... 0%";
	            gm.error = true;

				if(mapLoader.download.error != null){

					gm.messages.Add("Error: " + mapLoader.download.error);
				}

	            gm.messages.Add("Error: Make sure scene name correspond file name you uploaded");
	            // StopAllCoroutines includes this coroutine; the yield lets the stop take effect,
	            // so the steps below do not run.
	            StopAllCoroutines();
	            yield return null;
	        } 

	        gm.messages.Add("Download Finished... Please Wait");

			if(region == "Europe"){

				// Disconnect is repeated each frame until the client is no longer connected or is
				// disconnecting, and only then is the region changed; any other region string
				// keeps the current connection and region.
				while(PhotonNetwork.connected == true && PhotonNetwork.connectionState != ConnectionState.Disconnecting){
				
					PhotonNetwork.Disconnect();
					yield return null;
				}
				
				PhotonNetwork.PhotonServerSettings.PreferredRegion = CloudRegionCode.eu;
			}
			
			if(region == "USA"){
				
				while(PhotonNetwork.connected == true && PhotonNetwork.connectionState != ConnectionState.Disconnecting){
					
					PhotonNetwork.Disconnect();
					yield return null;
				}
				
				PhotonNetwork.PhotonServerSettings.PreferredRegion = CloudRegionCode.us;
			}
			
			if(region == "Asia"){
				
				while(PhotonNetwork.connected == true && PhotonNetwork.connectionState != ConnectionState.Disconnecting){
					
					PhotonNetwork.Disconnect();
					yield return null;
				}
				
				PhotonNetwork.PhotonServerSettings.PreferredRegion = CloudRegionCode.jp;
			}

	        while (!PhotonNetwork.connected) {

	            // A new connect attempt starts only when none is under way or being torn down, so
	            // the loop retries without overlapping attempts.
	            if (PhotonNetwork.connectionState != ConnectionState.InitializingApplication &&
	                PhotonNetwork.connectionState != ConnectionState.Connecting &&
					PhotonNetwork.connectionState != ConnectionState.Disconnecting) {

	                PhotonNetwork.ConnectUsingSettings(cm.networkVersion);
	            }

	            yield return null;
	        }
			
	        yield return new WaitForSeconds(0.75f);

	        // The loop above already ended on a connection, so this branch catches a drop during
	        // the 0.75 s wait.
	        if (PhotonNetwork.connected) {

				print("Connecting at LoadCutomMap.cs");
				cm.CreateNewRoom(roomName, gameMode, mapName.Replace(".unity3d", string.Empty), maxPlayers, password);

	        } else {

	            gm.messages.Add("Error: Connection problem, please try again");
	            gm.error = true;
	            StopAllCoroutines();
	            yield return null;
	        }
			
	        // Holds the overlay until gm sets startPlacement, waits 1.5 s more, then fades out.
	        while (!gm.startPlacement) {
	            yield return null;
	        }
	        yield return new WaitForSeconds(1.5f);

	        while (fadeValue > 0.01f) {
	            fadeValue -= Time.deltaTime * 6;
	            yield return null;
	        }
			
			// When publishing, beginLoad stays true and the component stays enabled after the
			// load.
			if(!gm.error && !publish){

				beginLoad = false;
				enabled = false;
			}
   		} else if(!publish) {

			beginLoad = false;
			enabled = false;
		}
		
		MapWasLoaded = true;
    }

	void OnGUI() {
        if (beginLoad && gm) {

            GUI.skin = gm.guiSkin;
            GUI.depth = -5000;
            GUI.color = new Color(1, 1, 1, fadeValue);

            GUI.Box(new Rect(-50, -50, Screen.width + 100, Screen.height + 100), string.Empty);
            GUI.DrawTexture(new Rect(-50, -50, Screen.width + 100, Screen.height + 100), blackScreen);
            GUI.color = Color.white;

            if (fadeValue > 0.75f) {
                    GUILayout.BeginArea(new Rect(10, Screen.height - 210, 700, 200));
                    GUILayout.FlexibleSpace();
                    // Walking backwards draws the newest message at the top of the bottom-aligned
                    // list; a line with both Error: and Finished turns red, since that check comes
                    // second.
                    for (int i = gm.messages.Count - 1; i > -1; i--) {

                        if (gm.messages[i].Contains("Error:") || gm.messages[i].Contains("Finished")) {
                            if (gm.messages[i].Contains("Finished")) {
                                GUI.color = Color.green;
                            }
                            if (gm.messages[i].Contains("Error:")) {
                                GUI.color = Color.red;
                            }
                        } else {
                            GUI.color = Color.white;
                        }

                        GUILayout.Label(gm.messages[i]);
                        
                    }
                    GUILayout.EndArea();

                GUI.color = Color.yellow;
				GUI.Label(new Rect(Screen.width - 440, 40, 400, 300), currentMapName, mapNameStyle);
                GUI.color = Color.white;
            }

            // The button appears on any error, or whenever no room is joined; it leaves a joined
            // room before loading the menu.
            if (gm.error || PhotonNetwork.room == null) {
				
				GUI.color = Color.white;
                if (SpaceDScript.DoButton(new Rect(Screen.width - 210, Screen.height - 60, 200, 55), "MAIN MENU")) {

					if(PhotonNetwork.room != null){

						PhotonNetwork.LeaveRoom();
					}

                    Application.LoadLevel("MainMenu");
                }
            }
        }
    }

	void OnLevelWasLoaded(int index){

		// Loading MainMenu clears beginLoad, unless MainMenu is the scene at build index 0.
		if(index != 0 && Application.loadedLevelName == "MainMenu"){

			beginLoad = false;
		}
	}

    /// <summary>
    /// Photon calls these by name; each one stops the loading coroutine and sets gm.error so that
    /// the MAIN MENU button shows.
    /// </summary>
    void OnPhotonCreateGameFailed() { //if you can't create a game, start again

        StopAllCoroutines();
        gm.messages.Add("Error: Unable to create server, please try again...");
        gm.error = true;
    }

    void OnPhotonJoinRoomFailed() { //if you can't join a game, start again

        StopAllCoroutines();
        gm.messages.Add("Error: Unable to join server, please try again...");
        gm.error = true;
    }

    void OnFailedToConnectToPhoton() { //if you can't connect to photon, start again

        StopAllCoroutines();
        gm.messages.Add("Error: Connection problems, please try again...");
        gm.error = true;
    }
}
