/*
 * Draws a prompt near the bottom centre of the screen that names the key bound to Interact. Start
 * disables the component, so it draws only after something else enables it.
 */
using UnityEngine;

public class VehicleGUI : MonoBehaviour {
	
	public GUISkin guiSkin;
	private InputManager im;
	
	void Start () {
		im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
		enabled = false;
	}

		void OnGUI()
	{
		GUI.skin = guiSkin;	
		// The same text is drawn twice in one rectangle, shadow style first, so the main style
		// appears on top.
		GUI.Label(new Rect(Screen.width/2 - 100 , Screen.height-60, 200, 30), "Press ´" + im.inputKey[(int)InputKeys.Interact].ToString() + "´ to sit into / leave the vehicle",  GUI.skin.GetStyle("NameLabelShadow"));		
		GUI.Label(new Rect(Screen.width/2 - 100 , Screen.height-60, 200, 30), "Press ´" + im.inputKey[(int)InputKeys.Interact].ToString() + "´ to sit into / leave the vehicle",  GUI.skin.GetStyle("NameLabel"));	
	}
}
