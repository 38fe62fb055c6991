/*
 * Downloads a list of available maps, parses it into AvailableMap entries, then fetches a PNG
 * preview for each map in turn. In the editor the list, bundles and previews come from local
 * folders; a page URL containing "Staging" switches to another list. loadingCustomServerList is
 * true while the list is being fetched, and an empty result starts the fetch again.
 * SortCustomRooms orders CreatedServer entries, and OnLevelWasLoaded re-enables lcm in MainMenu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PublishMaps : Photon.MonoBehaviour {
	
	[HideInInspector]
	public string baseDownloadURL = "http://maps.example/Game/Maps/";
	string basePreviewImageURL = "http://maps.example/Game/Previews/";
	
	/// <summary>
	/// Start appends a random number after "?v=", so each launch requests a different URL.
	/// </summary>
	string getAvailableMaps = "http://maps.example/Game/Maps/Maps.txt?v=";
	
	public List<CreatedServer> createdServers;
	public List<AvailableMap> availableMaps;
	
	[HideInInspector]
	public LoadCustomMap lcm;
	
	[HideInInspector]
	public bool loadingCustomServerList;
	
	/// <summary>
	/// Set in Start to a value from 11111 up to, but not including, 99999.
	/// </summary>
	int randomVersion;
	
	/// <summary>
	/// Used as a sort comparison: rooms with an empty password get 15 points and the lower ping
	/// gets 5, so open rooms come first and ping breaks ties; equal pings give neither the 5.
	/// </summary>
	public int SortCustomRooms(CreatedServer A, CreatedServer B){
		int aValue = 0;
		int bValue = 0;
		
		// The password bonus counts only when both rooms have a non-null Password. Example: A open
		// at ping 50 and B locked at ping 80 gives 20 and 0, which returns -20, so A sorts first.
		if(A.serverInfo.customProperties["Password"]!=null && B.serverInfo.customProperties["Password"]!=null){
			
			
			if((string)A.serverInfo.customProperties["Password"]==string.Empty) aValue = 15;
			if((string)B.serverInfo.customProperties["Password"]==string.Empty) bValue = 15;
		}
		
		if(A.ping>B.ping){
			bValue+=5;
		}else if(A.ping<B.ping){
			aValue+=5;
		}
		return bValue-aValue;
	}
	
	// Use this for initialization
	void Start () {
		if(Application.isEditor){
			baseDownloadURL = "file://" + Application.dataPath + "/__Bundles/";
			basePreviewImageURL = "file://" + Application.dataPath + "/_CustomAssets/Textures/LevelPreviews/";
			getAvailableMaps = "file://" + Application.dataPath + "/__Bundles/Maps.txt?v=";
		}else if(Application.absoluteURL.Contains("Staging")){
			getAvailableMaps = "http://maps.example/Game/Staging/Maps.txt?v=";
		}
		lcm = transform.gameObject.GetComponent<LoadCustomMap>();
		
		getAvailableMaps += Random.Range(1,9999999);
		StartCoroutine(GetAvailableMaps());
		
		randomVersion = Random.Range(11111,99999);
	}
	
	void OnLevelWasLoaded(int index){
		// Scene 0 is ignored. MainMenu re-enables lcm, and any other scene clears the loading
		// flag.
		if(index!=0){
			if(Application.loadedLevelName=="MainMenu"){
				lcm.enabled = true;
			}else{
				
				loadingCustomServerList=false;
				
			}
		}
	}
	
	[System.Serializable]
	public class CreatedServer{
		public RoomInfo serverInfo;
		public AvailableMap map;
		public int ping;
		public string region;
		
		public CreatedServer(RoomInfo sInfo, AvailableMap mp, int png, string rgn){
			serverInfo = sInfo;
			map = mp;
			ping = png;
			region = rgn;
		}
	}
	
	[System.Serializable]
	public class AvailableMap{
		public string mapName;
		public Texture2D mapPreview;
		public int version;
		public bool haveHummer;
		public bool haveJetShip;
		
		public AvailableMap(string mapNm, Texture2D mapPrv, int vrs, bool hh, bool hjs){
			mapName = mapNm;
			mapPreview = mapPrv;
			version = vrs;
			haveHummer = hh;
			haveJetShip = hjs;
		}
	}
	
	public  IEnumerator GetAvailableMaps() {
		
		float startTime = Time.timeSinceLevelLoad;
		print("Getting Available Maps: Begin");
		loadingCustomServerList = true;
		
		WWW www = new WWW(getAvailableMaps);
		
		yield return www;
        if (www.error == null){
			string t = www.text;
			
			// The list is cleared only after a successful download, so a failed request leaves the
			// previous entries in place.
			availableMaps.Clear();
			
			// Each line reads name-version-Yes/No-Yes/No; lines with fewer than four
			// dash-separated parts, or whose version is not a number, are skipped.
			string[] lines = t.Split('\n');
			
			for(int i=0;i<lines.Length;i++){
				string[] chunks = lines[i].Split('-');
				int version;
				if(chunks.Length<4 || !int.TryParse(chunks[1],out version)) continue;
				
				//so other devs (non-programmers) can easilly add files
				availableMaps.Add(new AvailableMap(chunks[0],null,version,chunks[2]=="Yes",chunks[3]=="Yes"));
			}
			
			
		}else{
			Debug.Log(www.error);
		}
				
		print("Getting Available Maps: Done in " + (Time.timeSinceLevelLoad-startTime) + " seconds");
		loadingCustomServerList = false;
		
		//download map info now
		if(availableMaps.Count<1){
			StartCoroutine(GetAvailableMaps());
		
		}else{
			StartCoroutine(DownloadMapPreviews());
		
		}
	}
	
	/// <summary>
	/// Walks availableMaps by index, one request at a time. A failed download leaves that map's
	/// preview null and logs the error.
	/// </summary>
	IEnumerator DownloadMapPreviews() {
		
		
		for(int i=0;i<availableMaps.Count;i++){
			
			Texture2D somePreview = null;
			
            WWW www = new WWW(basePreviewImageURL + availableMaps[i].mapName+".png");
            yield return www;
			
			if (www.error == null){
				
				somePreview=www.texture;
				
			}else{
				somePreview=null;
				Debug.Log(www.error);
			}
			
			
			availableMaps[i].mapPreview = somePreview;
		}
		
	}
}
