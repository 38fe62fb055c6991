/*
 * Draws a translucent, untitled, empty window near the bottom-right corner with the assigned skin,
 * keeping it behind other GUI windows.
 */
using UnityEngine;

public class DrawWindow : MonoBehaviour {

	public GUISkin guiSkin;
	// Use this for initialization
	void Start () {
	
	}
	
	void OnGUI(){
		
		    GUI.skin = guiSkin;
		
			GUI.color=new Color(0f,0.52f,0.56f,0.7f);
			GUI.Window(1,new Rect(Screen.width-265,Screen.height-140,250,110),HUD,string.Empty);
				
	}				
					 
	 void HUD(int index){
		GUI.BringWindowToBack(index);
		
	}
}
