/*
 * Toggles aiming on input index 1 and eases the camera's field of view toward a zoom chosen for
 * each weapon, while OnGUI draws a scope overlay for scoped weapons. Running, reloading and weapon
 * state are read from GameObject names, and the aim state is written back as a name.
 */
using UnityEngine;

public class SniperScope : MonoBehaviour {
	public GameObject scope;
	public GameObject selectedWeapon;
	public GameObject secondaryWeapon;
	public GameObject isRunning;
	public GameObject isReloading;
	
	public Texture scopeTexture;
	public Texture sciFiScope;
	
	public Camera playerCamera;
	float defaultFov;
	
	[HideInInspector]
	public bool aimed;
	
	private InputManager im;
	private string previousWeapon;
	private int aimFOV;
	private bool showScope;
	private GameObject player;
	
	public void Awake () {
		defaultFov 		= playerCamera.fieldOfView;
		im 				= GameObject.FindWithTag("Network").GetComponent<InputManager>();
		player			= transform.root.gameObject;
		
	}
	
	public void Update () {
		// Aiming is forced off when the root is tagged Jet but the player's parent isn't.
		if(transform.root.tag == "Jet" && player.transform.parent.tag != "Jet"){
			aimed = false;
		}
		else{
			if(isRunning.name == "False" && isReloading.name == "False"){
				if(im.isInputDown[1]){
					aimed = !aimed;
				}
				if(secondaryWeapon.name.Contains("False")){
					// The zoom FOV is 10 for the sniper and rail rifles, 30 for the rocket
					// launcher and 38 for everything else.
					if(selectedWeapon.name == "SniperRifle" || selectedWeapon.name == "RocketLauncher" || selectedWeapon.name == "RailRifle"){
						showScope = true;
						if(selectedWeapon.name == "SniperRifle" || selectedWeapon.name == "RailRifle")aimFOV = 10;
						if(selectedWeapon.name == "RocketLauncher")aimFOV = 30;
					}
					else{
						showScope = false;
						aimFOV = 38;
					}
				}
				else{
					showScope = false;
					aimFOV = 38;
				}
			}
			else{
				aimed = false;
			}
		}
		
		
		
		scope.name					= aimed.ToString();
		
		if (aimed)
			playerCamera.fieldOfView	= Mathf.Lerp(playerCamera.fieldOfView, aimFOV, Time.deltaTime*23);
		else
			playerCamera.fieldOfView	= Mathf.Lerp (playerCamera.fieldOfView, defaultFov, Time.deltaTime*23);
		
		// A weapon change cancels the aim after this frame's lerp, so the zoom starts easing back
		// on the next frame.
		if(previousWeapon != selectedWeapon.name){
			aimed = false;
			previousWeapon		 = selectedWeapon.name;
		}
	}
	
	public void OnGUI () {
		if(!showScope)return;
		if (aimed) {
			GUI.depth = 150;
			
			// The overlay is as tall as the screen and 1.8 times its height in width, centred: at
			// 1920x1080 it is 1944 wide and starts at x = -12.
			if(selectedWeapon.name == "SniperRifle" || selectedWeapon.name == "RocketLauncher")
				GUI.DrawTexture(new Rect (Screen.width/2 - (Screen.height*1.8f)/2,Screen.height/2-Screen.height/2,Screen.height*1.8f,Screen.height), scopeTexture);
			
			if(selectedWeapon.name == "RailRifle")
				GUI.DrawTexture(new Rect (Screen.width/2 - (Screen.height*1.8f)/2,Screen.height/2-Screen.height/2,Screen.height*1.8f,Screen.height), sciFiScope);
		}
	}
}
