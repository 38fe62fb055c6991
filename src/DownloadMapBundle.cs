/*
 * Downloads an asset bundle through Unity's WWW cache, updating progress while it loads. Each
 * loaded bundle is kept so all of them can be unloaded on quit.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DownloadMapBundle : MonoBehaviour {
	public WWW download;
	public float progress;
	public List<AssetBundle> assetBundles;
	
	public virtual IEnumerator  LoadSceneBundle ( string  downloadLink  , int  newVersion  ){
		while (!Caching.ready) yield return null;
		// Outside the editor, the previous download's bundle is unloaded, along with the objects
		// loaded from it, before a new one starts.
		if (!Application.isEditor && download != null && (download.assetBundle!=null)) download.assetBundle.Unload(true);
		download = WWW.LoadFromCacheOrDownload (downloadLink, newVersion);
		while (!download.isDone) {progress = download.progress; yield return null;}
		// On error the bundle is not added, and progress keeps its last reported value.
		if (download.error != null) {print (download.error); yield break;}
		assetBundles.Add (download.assetBundle);
		progress = 1.0f;
	}

	public virtual void  OnApplicationQuit (){
		for (int i=0;i<assetBundles.Count;i++)
			if (assetBundles[i]!=null)
				assetBundles[i].Unload(true);
	}

	public virtual void  Main (){
	}
	
}
