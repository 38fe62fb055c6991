using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lives across scene loads, loads the menu, multiplayer and vehicle prefabs, and places
/// multiplayer objects whenever a map level loads.
/// </summary>
public class GameMenu : MonoBehaviour {
	
	//================================= Public variable assigned at inspector =================================
	public GUISkin guiSkin;
	
	//================================= Bundle name and version =================================
	private string mainMenu = "Network";
	/// <summary>
	/// LoadFromCacheOrDownload reuses a cached bundle only under the same version number.
	/// </summary>
	private int mainMenuVersion = 57; //change version number to reload assets.
	
	private string gameMenu = "GameMenu";
	private int gameMenuVersion = 47; //change version number to reload assets.
	
	private string vehicles = "Vehicles";
	private int vehiclesVersion = 45; //change version number to reload assets.

	//================================= Objects to spawn =================================
	private GameObject _Network;
	private GameObject _xXx8;
	private GameObject _Multiplayer;
	private GameObject _Armory;
	
	private GameObject _Hummer;
	private GameObject _JetShip;	

	//We need to know if checkpoints are done so that we can instantiate multiplayer objects
	[HideInInspector]
	public bool done = false;
	
	[HideInInspector]
	public bool error = false;
	
	//wait until everything is synchronized
	[HideInInspector]
	public bool startPlacement = false;
	
	//available "checkpoints" in level to spawn objects on
	private GameObject _AllPoints;
	
	//WWW for downloading
	public WWW www;
	
	/* Progress is bound between 0 - 1 so you can present it on a guiTexture element as its width
	as I do it in menu Scene: healthBar.localScale = new Vector3(1.2f * progress, 1, 2);
	1.2f - is max width of health bar graphic and 1 is its height that we do not change*/
	public float progress = 0;
	
	private Transform welcomeCamera;
	
	private RoomMultiplayerMenu rmm;
	
	//================================= xXx8 variable part =================================
	[HideInInspector]
	public List<string> messages = new List<string>();
	
	private GameObject spawnedXX8;
	//================================= xXx8 variable part finsh ===========================
	
	
	void Start() {
		// Must survive scene loads so the loaded prefabs stay referenced and OnLevelWasLoaded
		// fires for every later level.
		DontDestroyOnLoad(gameObject);
		
		progress = 0;
		if(Application.isEditor){
			StartCoroutine(LoadInEditor());
		}else{
			// A failed authorization is only logged, and downloading still starts.
			if(!Caching.Authorize("Warmerise","http://game.example/",1024*1024*1024,"YOUR_CACHING_SIGNATURE")){
				Debug.LogError("Authorization failed.");
			}
			StartCoroutine(DownloadAndCache());
		}
	}
	
	/// <summary>
	/// In the editor, prefabs come straight from project asset paths. Fixed waits step progress
	/// through 0.35, 0.7 and 1, like the three bundle stages.
	/// </summary>
	IEnumerator LoadInEditor() {
		
		//Load Main Menu Stuff...
		Object _NetworkTemp = Resources.LoadAssetAtPath( "Assets/Prefabs/Network/_Network.prefab", typeof( Object ) );
		_Network = _NetworkTemp as GameObject;
		AssignGUISkin(_Network);

		Object xXx8Temp = Resources.LoadAssetAtPath( "Assets/Prefabs/Network/_xXx8.prefab", typeof( Object ) );
		_xXx8 = xXx8Temp as GameObject;
		
		progress = 0.35f;
		yield return new WaitForSeconds(0.5f);
		
		
		//Load Game Menu Stuff...
		Object _MultiplayerTemp = Resources.LoadAssetAtPath( "Assets/Prefabs/GameMenu/_Multiplayer.prefab", typeof( Object ) );
		_Multiplayer = _MultiplayerTemp as GameObject;
		AssignGUISkinOnMultiplayer(_Multiplayer);
		
		Object ArmoryTemp = Resources.LoadAssetAtPath( "Assets/Prefabs/GameMenu/Armory.prefab", typeof( Object ) );
		_Armory = ArmoryTemp as GameObject;
		
		progress = 0.7f;
		yield return new WaitForSeconds(0.5f);
		
		
		//Load Vehicles...
		Object HummerTemp = Resources.LoadAssetAtPath( "Assets/Prefabs/Vehicles/Hummer.prefab", typeof( Object ) );
		_Hummer = HummerTemp as GameObject;
		
		Object JetShipTemp = Resources.LoadAssetAtPath( "Assets/Prefabs/Vehicles/JetShip.prefab", typeof( Object ) );
		_JetShip = JetShipTemp as GameObject;

		yield return new WaitForSeconds(0.25f);
		progress = 1;
		done = true;
	}
	
	IEnumerator DownloadAndCache() {
		
		// Wait for the Caching system to be ready
		while (!Caching.ready)
			yield return null;
		
		
		// Load Main Menu assets...
		www = WWW.LoadFromCacheOrDownload (GetDownloadLocation(gameMenu), gameMenuVersion);
		while (!www.isDone) {
			progress = www.progress / 3;
			yield return null;
		}
		
		// On error only the flag is set. The next bundle still loads, and done still becomes true
		// at the end.
		if(www.error == null) {	// Load and retrieve the AssetBundle
			
			AssetBundle assetBundle = www.assetBundle;
			Object[] objects = assetBundle.LoadAll(typeof(GameObject));
			
			for (int i=0 ; i < objects.Length ; i++) {
				// Names are matched exactly, and other objects in the bundle are ignored.
				GameObject prop = objects[i] as GameObject;				
				if(prop.name == "_Multiplayer"){
					_Multiplayer = prop;
					AssignGUISkinOnMultiplayer(_Multiplayer);
				}
				if(prop.name == "Armory"){
					_Armory = prop;
				}
			}
			// Unload(false) keeps the already loaded prefabs alive, so the stored references stay
			// valid.
			assetBundle.Unload(false); // Unload the AssetBundles compressed contents to conserve memory
		} else { 
			Debug.LogError("AssetCache Error: " + www.error);
			error = true;
			yield return null;
		}
		// Dispose before www is reassigned to the next request.
		www.Dispose();
		
		
		
		// Load Not to be destroyed assets...
		www = WWW.LoadFromCacheOrDownload (GetDownloadLocation(mainMenu), mainMenuVersion);
		while (!www.isDone) {
			progress = (1 + www.progress) / 3;
			yield return null;
		}
		
		if(www.error == null) {	// Load and retrieve the AssetBundle
			
			AssetBundle assetBundle = www.assetBundle;
			Object[] objects = assetBundle.LoadAll(typeof(GameObject));
			
			for (int i=0 ; i < objects.Length ; i++) {
				GameObject prop = objects[i] as GameObject;
				
				if(prop.name == "_Network"){
					_Network = prop;
					AssignGUISkin(_Network);
				}
				
				if(prop.name == "_xXx8"){
					_xXx8 = prop;
				}
			}
			assetBundle.Unload(false); // Unload the AssetBundles compressed contents to conserve memory
		} else { 
			Debug.LogError("AssetCache Error: " + www.error);
			error = true;
			yield return null;
		}
		www.Dispose();
		
		
		
		// Load Vehilce prefabs...
		www = WWW.LoadFromCacheOrDownload (GetDownloadLocation(vehicles), vehiclesVersion);
		while (!www.isDone) {
			progress = (2 + www.progress) / 3;
			yield return null;
		}
		
		if(www.error == null) {				
			AssetBundle assetBundle = www.assetBundle;
			Object[] objects = assetBundle.LoadAll(typeof(GameObject));
			
			for (int i=0 ; i < objects.Length ; i++) {
				GameObject prop = objects[i] as GameObject;
				if(prop.name == "JetShip"){
					_JetShip = prop;
				}
				if(prop.name == "Hummer"){
					_Hummer = prop;
				}
			}
			assetBundle.Unload(false); // Unload the AssetBundles compressed contents to conserve memory
		} else { 
			Debug.LogError("AssetCache Error: " + www.error);
			error = true;
			yield return null;
		}
		www.Dispose();

		yield return new WaitForSeconds(0.25f);
		progress = 1;
		done = true;
	}
	
	private string GetDownloadLocation(string bundleName){
		if(Application.isEditor){
			// In the editor, bundles are read from the project's __Bundles folder.
			return "file://" + Application.dataPath + "/__Bundles/" + bundleName + ".unity3d";
		}else{
			// A page URL containing "Staging" selects the staging bundle folder.
			if(Application.absoluteURL.Contains("Staging")){
				return "http://game.example/Game/Staging/Bundles/" + bundleName + ".unity3d";
			}else{
				return "http://game.example/Game/Production/Bundles2/" + bundleName + ".unity3d";
			}
		}
	}
	
	
	/// <summary>
	/// Runs for every scene load because this object is never destroyed.
	/// </summary>
	void OnLevelWasLoaded(int index){
		
		// Cleared first so nothing places against the previous level while the new one is being
		// prepared.
		startPlacement = false;
		_AllPoints = null;
		
		error = false;
		
		/* Here is main logic for what will happen when level is loaded. 
		We send index 0 for MainMenu, and it will load MainMenu prefabs.
		On any other level we wait for it to load together with spawn points (_AllPoints) and than adapt it by placing network player. */
		if(index != 0 && Application.loadedLevelName != "MainMenu")
		{
			//we do not want to start multiple iteration of SpawnMultiplayerObjects after map reload so we call StopAllCoroutines.
			StopAllCoroutines();
			
			//when we load a map we want to spawn Multiplayer ojects too
			StartCoroutine(SpawnMultiplayerObjects());
		}
		else if(Application.loadedLevelName == "MainMenu" && _Network && _xXx8)
		{
			// A new _Network instance is created on every MainMenu load.
			Instantiate(_Network, Vector3.zero, Quaternion.identity);
			
			//we don't want spawn another one xXx8 system here
			if(!spawnedXX8){
				// spawnedXX8 keeps the one instance, so returning to MainMenu never adds a second.
				spawnedXX8 = Instantiate(_xXx8, Vector3.zero, Quaternion.identity) as GameObject;
			}
		}
	}
		
	//some meshes can have standart shaders wrongly converted so we need to repair them like this before we add other shaders
	IEnumerator RepairShaders(){
		
		//find all Mesh renderers
		MeshRenderer[] meshRnd = FindObjectsOfType(typeof(MeshRenderer)) as MeshRenderer[];
		print("Found " + meshRnd.Length + " mesh renderers");
		
		yield return new WaitForSeconds (0.25f);
		
		for(int i= 0; i < meshRnd.Length; i++){
			
			Material[] mats = meshRnd[i].materials;
			
			for(int m= 0; m < mats.Length; m++){
				// Finding a shader by its own name rebinds it to the runtime copy. Any name that
				// can't be found falls back to "Diffuse".
				if(Shader.Find(mats[m].shader.name) != null){
					mats[m].shader = Shader.Find(mats[m].shader.name);
				}else{
					mats[m].shader = Shader.Find("Diffuse");
				}
			}
		}

		// The skybox shader is replaced only when its name can't be found.
		if(RenderSettings.skybox != null){
			if(Shader.Find(RenderSettings.skybox.shader.name) == null){
				RenderSettings.skybox.shader = Shader.Find("Warmerise/Skybox");
			}
		}
	}
	
	/// <summary>
	/// Ordering relies on fixed 0.25 s waits: first for the level load to settle, then for
	/// RepairShaders to pass its own delay.
	/// </summary>
	IEnumerator SpawnMultiplayerObjects(){
		
		//lets give OnLevelWasLoaded to finish it's job first
		yield return new WaitForSeconds(0.25f);
		
		StartCoroutine(RepairShaders());
		
		//lets give RepairShaders to finish it's job first
		yield return new WaitForSeconds (0.25f);
		
		Transform tempMetalObjects = null;
		Transform tempSnowyObjects = null;
		
		int tempVehicleIndex = 0;

		// Every map level is expected to contain a root object named "_AllPoints".
		_AllPoints = GameObject.Find("_AllPoints");
		
		
		//Spawn Multiplayer menu to all levels
		Transform menuPos = _AllPoints.transform.Find("MultiplayerMenu");
		// Scene references reach rmm only when the level has a MultiplayerMenu point and the
		// prefab was loaded.
		if(menuPos != null && _Multiplayer){
			GameObject tempMultiplayer = Instantiate(_Multiplayer, menuPos.position, menuPos.rotation) as GameObject;
			rmm = tempMultiplayer.GetComponent<RoomMultiplayerMenu>();
			
			//Assig references in Multiplayer Manager to connect scene and multiplayer manager
			foreach(Transform t in _AllPoints.transform){
				if(t.name.Contains("SpectatorCamera")){
					rmm.spectatorInitialPos = t;
				}
				if(t.name.Contains("SpawnPoints")){
					rmm.spawnPointContainer = t;
				}
				if(t.name.Contains("MapName")){
					// The first child of the MapName object becomes the current level object, so
					// it needs at least one child.
					rmm.currentLevel = t.GetChild(0).gameObject;
				}
				if(t.name == "Ladders"){
					for (int i = 0; i < t.childCount; i++) {
						// Only ladder children with a collider become triggers with a Ladder
						// component.
						if(t.GetChild(i).collider){
							t.GetChild(i).collider.isTrigger = true;
							t.GetChild(i).gameObject.AddComponent<Ladder>();
						}
					}
				}
			}
		}
		
		
		// Only direct children of _AllPoints are checked, and their names decide the handling.
		for (int i = 0; i < _AllPoints.transform.childCount; i++) {
			
			if(_AllPoints.transform.GetChild(i).name == "_MetalObjects"){
				// The container and its direct children are tagged. Deeper descendants keep their
				// own tags.
				_AllPoints.transform.GetChild(i).tag = "Metal";
				foreach(Transform child in _AllPoints.transform.GetChild(i)){
					child.tag = "Metal";
				}
				tempMetalObjects = _AllPoints.transform.GetChild(i);
			}
			
			
			
			if(_AllPoints.transform.GetChild(i).name == "_Snow/Dirt"){
				_AllPoints.transform.GetChild(i).tag = "Snow";
				foreach(Transform child in _AllPoints.transform.GetChild(i)){
					child.tag = "Snow";
				}
				tempSnowyObjects = _AllPoints.transform.GetChild(i);
			}
			
			if(_AllPoints.transform.GetChild(i).name == "_InvisibleWalls"){
				foreach(Transform child in _AllPoints.transform.GetChild(i)){
					if(child.collider != null){
						if(child.GetComponent<MeshRenderer>() != null){
							Destroy(child.GetComponent<MeshRenderer>());
						}
						if(child.GetComponent<MeshFilter>() != null){
							Destroy(child.GetComponent<MeshFilter>());
						}
						// Mesh parts are removed so the walls stay solid on the Walls layer but
						// are never drawn.
						child.gameObject.layer = 8; // 8 - Walls
						child.collider.isTrigger = false;
					}
				}
			}
			
			
			if(_AllPoints.transform.GetChild(i).name.Contains("TriggerDamage")){
				if(_AllPoints.transform.GetChild(i).collider != null){
					if(_AllPoints.transform.GetChild(i).GetComponent<MeshRenderer>() != null){
						Destroy(_AllPoints.transform.GetChild(i).GetComponent<MeshRenderer>());
					}
					if(_AllPoints.transform.GetChild(i).GetComponent<MeshFilter>() != null){
						Destroy(_AllPoints.transform.GetChild(i).GetComponent<MeshFilter>());
					}
					_AllPoints.transform.GetChild(i).gameObject.AddComponent<TriggerDamage>();
					_AllPoints.transform.GetChild(i).gameObject.layer = 8; // 8 - Walls
					_AllPoints.transform.GetChild(i).collider.isTrigger = true;
				}
			}
			
			
			
			if(_AllPoints.transform.GetChild(i).name == "Armory" && _Armory){
				Instantiate(_Armory, _AllPoints.transform.GetChild(i).position, Quaternion.identity);
			}
			
			
			//vehicleSpawnPoints
			if(_AllPoints.transform.GetChild(i).name.Contains("CarPoint")){
				// A CarPoint whose name contains "5" or "6" spawns a JetShip instead. "CarPoint15"
				// counts too.
				if(!_AllPoints.transform.GetChild(i).name.Contains("5") && !_AllPoints.transform.GetChild(i).name.Contains("6")){
					if(_Hummer){
						// The counter is shared by all vehicle kinds, so names stay distinct
						// within a level, such as "Hummer n1" followed by "JetShip2".
						tempVehicleIndex ++;
						GameObject car = Instantiate(_Hummer, _AllPoints.transform.GetChild(i).position, _AllPoints.transform.GetChild(i).rotation) as GameObject;
						car.GetComponent<HummerSync>().spawnPoint = _AllPoints.transform.GetChild(i);
						
						car.name = "Hummer n" + tempVehicleIndex.ToString();
					}
					
				}else{
					if(_JetShip){
						tempVehicleIndex ++;
						GameObject jet = Instantiate(_JetShip, _AllPoints.transform.GetChild(i).position, _AllPoints.transform.GetChild(i).rotation) as GameObject;
						jet.GetComponent<HummerSync>().spawnPoint = _AllPoints.transform.GetChild(i);
						
						jet.name = "JetShip" + tempVehicleIndex.ToString();
					}
				}
			}
			
			if(_AllPoints.transform.GetChild(i).name.Contains("JetPoint")){
				if(_JetShip){
					tempVehicleIndex ++;
					GameObject jet = Instantiate(_JetShip, _AllPoints.transform.GetChild(i).position, _AllPoints.transform.GetChild(i).rotation) as GameObject;
					jet.GetComponent<HummerSync>().spawnPoint = _AllPoints.transform.GetChild(i);
					
					jet.name = "JetShip" + tempVehicleIndex.ToString();
				}
			}
		}
		
		// Both groups are detached only when both exist, and only after their tags were set.
		if(tempMetalObjects != null && tempSnowyObjects != null){
			tempMetalObjects.parent = null;
			tempSnowyObjects.parent = null;
		}
		
		error = false;
		
		messages.Add("Importing...");
		// Set last, after every object has been spawned and wired.
		startPlacement = true;
	}
	
	/// <summary>
	/// The prefab must carry all four components. Setting the skin on the prefab passes it to every
	/// later instance.
	/// </summary>
	private void AssignGUISkin(GameObject Net){
		Net.GetComponent<ConnectMenu>().guiSKin = guiSkin;		
		Net.GetComponent<OptionsSetting>().guiSkin = guiSkin;
		Net.GetComponent<MainMenu>().guiSkin = guiSkin;
		Net.GetComponent<InputManager>().OurSkin = guiSkin;
	}
	
	private void AssignGUISkinOnMultiplayer(GameObject MP){
		MP.GetComponent<RoomMultiplayerMenu>().guiSkin = guiSkin;
		MP.GetComponent<MultiplayerChat>().guiSKin = guiSkin;
		MP.GetComponent<OptionsSetting>().guiSkin = guiSkin;
		MP.GetComponent<InputManager>().OurSkin = guiSkin;
	}
	
	
}
