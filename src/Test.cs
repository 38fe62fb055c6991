using UnityEngine;
using System.Collections;

public class Test : MonoBehaviour {
	
	public string localBundleLocation = "MainMenu";
	
	/// <summary>
	/// The cached copy with version 6 is reused, so raising the number forces a fresh download.
	/// </summary>
	public IEnumerator Start () {
		// Start a download of the given URL
		WWW download					= WWW.LoadFromCacheOrDownload (GetDownloadLocation(), 6);
		
		// wait until the download is done
		yield return download;
	
		if (download.error != null) {
			Debug.LogError(download.error);
			yield break;
	    }
		// Load and retrieve the AssetBundle
	    AssetBundle bundle 				= download.assetBundle;
	    
	    // Load the level so we can visualize all the 3D models
	    Application.LoadLevel(localBundleLocation);
	    
	}
	
	/// <summary>
	/// In the editor the bundle is read from the project's __Bundles folder instead of the web
	/// host.
	/// </summary>
	public string GetDownloadLocation(){
		if(Application.isEditor){
			return "file://" + Application.dataPath + "/__Bundles/" + localBundleLocation + ".unity3d";
		}
		else{
			return "http://bundles.example/web/Bundles/" + localBundleLocation + ".unity3d";
		}
	}
}
