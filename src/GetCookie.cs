/*
 * An empty component whose only method, Main, does nothing.
 */
using UnityEngine;

[System.Serializable]
public class GetCookie : MonoBehaviour {

	public virtual void  Main (){
	}
	
}
