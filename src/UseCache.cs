using UnityEngine;
using System.Collections;
/*
        This example illustrates how to load and unload an AssetBundle using the
        caching system from Unity 3.4 - part of the PRO Feature set.
        - Loading the AssetBundle and preparing it for instantiation:
            WWW www = WWW.LoadFromCacheOrDownload (url, 1);
        - Unloading the AssetBundle and deleting all the stored information:
            bundle.Unload (true);
        Note: click multiple times the "Loading AssetBundleX" button to see how
        the downloaded content is still alive, but becomes orphan (destroyed and recreated 
        as you click on the right buttons). After an orfan re-downloads all the content 
        (the WWW request to cache is done) the cache is clean and no orphans can live anymore.
*/
public class UseCache : MonoBehaviour {
	
    /// <summary>
    /// Indices run from 0 to maxBundles - 1, and GetUrl turns each into a file name such as
    /// "AssetBundle0.unity3d".
    /// </summary>
    private const int maxBundles = 2; // modify this constant if you need
    private bool loading = false;
    /// <summary>
    /// Starts at 0. A new number makes LoadFromCacheOrDownload fetch a fresh cached copy.
    /// </summary>
    private int version;

    private AssetBundle[] bundles = new AssetBundle[maxBundles];
    private GameObject[] bundleGO = new GameObject[maxBundles];

    string GetUrl(int bundle) {
        string url = "AssetBundle" + bundle + ".unity3d";
        if (Application.isEditor) {
                // Outside the editor the URL stays relative to the page.
                url = "file://" + Application.dataPath + "/../build/" + url;
        }
        Debug.Log (url);
        return url;
    }

    void Start() {
    	if(!Caching.Authorize("Warmerise","http://game.example/",1024*1024*1024,"YOUR_CACHING_SIGNATURE")){
			Debug.LogError("Authorization failed.");
		}
    }

    IEnumerator DownloadBundle (int bundle) {
        // When caching is disabled, nothing loads and loading stays false.
        if (Caching.enabled) {
            loading = true;

            // Wait for the Caching system to be ready
            while (!Caching.ready) {
                yield return null;
            }

            WWW cachedDownload = WWW.LoadFromCacheOrDownload (GetUrl (bundle), version);
            // Yielding the WWW waits until the request has finished.
            yield return cachedDownload;

            if (cachedDownload.error != null) {
                Debug.LogError (cachedDownload.error);
                cachedDownload.Dispose ();
                loading = false;
                yield break;
            }

            // Load the object asynchronously
            AssetBundle assetBundle = cachedDownload.assetBundle;
            // The bundle taken from the request stays usable after the request is disposed.
            cachedDownload.Dispose ();  // Get rid of the www object
            cachedDownload = null;

            bundleGO[bundle] = Instantiate (assetBundle.mainAsset) as GameObject;
            // The bundle is kept so Unload(true) can later destroy what was loaded from it.
            bundles[bundle] = assetBundle;
            loading = false;
        }
    }
	
    void OnGUI() {
        if (loading) {
            // Disables every following control while a download runs, so no second load starts.
            GUI.enabled = false;
        }

        GUILayout.Label (statusMsg);
        for (int i = 0; i < maxBundles; ++i) {
            if (bundles[i] != null) {
                if (GUILayout.Button ("AssetBundle" + i + ": Unload and clear cache")) {
                    Destroy (bundleGO[i]);
                    bundleGO[i] = null;
                    // Unload(true) also destroys objects loaded from the bundle, so the instance
                    // is destroyed first.
                    bundles[i].Unload (true);
                    bundles[i] = null;
                }
            }
            else {
                if (GUILayout.Button ("Load AssetBundle" + i)) {
                    StartCoroutine (DownloadBundle (i));
                }
            }
        }

        if (GUILayout.Button ("Increment Version: " + version)) {
            version++;
        }

        if (GUILayout.Button ("Clear Cache Completely")) {
            Caching.CleanCache ();
        }
    }

    string statusMsg = "";
    void Update() {
        statusMsg = "Caching is ";
        if (Caching.enabled) {
            statusMsg += "ENABLED ";
        }
        else {
            statusMsg += "DISABLED ";
        }
        // Byte counts are shown in KB, so 2048 bytes appears as 2. The expiration delay is in
        // seconds, so 172800 reads as 2 days.
        statusMsg += "with "+ Caching.spaceOccupied/1024f + " of "+ Caching.spaceFree/1024f + " KB used.\n";
        statusMsg += "The default expiration for cached CONTENT is " +
                     (Caching.expirationDelay / 86400f)+ " days.";
    }
}
