/*
 * Reads saved settings from PlayerPrefs in Start and applies them: a filtered resolution list, the
 * quality level, the FPS counter, background music, inverted aim, crosshair dot and listener
 * volume. OnGUI draws a corner bar with fullscreen, mute and volume controls, and a centred
 * options window while options is true; those controls only change fields. Update applies the
 * music toggle and writes changed values back to PlayerPrefs while the window is open, then calls
 * im.saveInputs once when it closes. Start must run before Update or OnGUI, because resolutions,
 * QualityNames, im and fps are first assigned there.
 */
using UnityEngine;
using System.Collections.Generic;

public class OptionsSetting : MonoBehaviour {
	[HideInInspector]
	public GUISkin guiSkin;
	public Texture fullscreenIcon;
	public Texture mute;
	public Texture unmute;
	public bool muted;
	
	
	[HideInInspector]
	public bool options;
	[HideInInspector]
	public bool showButtons;
	[HideInInspector]
	public bool crosshairDot;
	/// <summary>
	/// Last crosshair value written to PlayerPrefs. It starts false, so the first Update with the
	/// window open stores Crosshair_Dot whenever crosshairDot is true.
	/// </summary>
	bool previousCrosshairDor;
	
	/// <summary>
	/// Update overwrites this object's name every frame with the sensitivity rounded to two
	/// decimals; InvertedAim below gets "True" or "False".
	/// </summary>
	public GameObject MouseSensitivity;
	public GameObject InvertedAim;
	
	public AudioSource backgroundMusic;
	
	[HideInInspector]
	public float mouseSensitivity = 3;
	bool invertedAim=false;
	
	bool playMusic = true;
	public float audioListenerVolume = 1.0f;
	
	[HideInInspector]
	public bool hideChat;
	[HideInInspector]
	public bool previousChat;
	
	public AudioClip clickSound;
	
	private Vector2 scroll;
	private Vector2 scroll2;
	private Vector2 scroll4;
	
	/// <summary>
	/// Holds only modes wider than 1000 and taller than 600. resolutionIndex,
	/// previousResolutionIndex and the saved ScreenResolution all index this array, not
	/// Screen.resolutions.
	/// </summary>
	Resolution[] resolutions;
	string[] QualityNames;
	
	int resolutionIndex = 0;
	int qualityIndex=0;
	/// <summary>
	/// Resolution last applied with APPLY. The button is drawn only while resolutionIndex differs
	/// from it.
	/// </summary>
	int previousResolutionIndex = 0;
	
	/// <summary>
	/// Starts false, so the first Update with the window open writes ShowFps as "True" if the
	/// counter is on.
	/// </summary>
	bool previousFpsState;
	
	InputManager im;
	FramesPerSecond fps;
	
	[HideInInspector]
	public RoomMultiplayerMenu rmm;
	[HideInInspector]
	public MainMenu mm;
	
	// Use this for initialization
	void Start () {
		
		List<Resolution> res = new List<Resolution>();
		
		// For example, 1280x720 is kept, while 1024x600 is dropped because its height is not above
		// 600.
		foreach(Resolution r in Screen.resolutions){
			if(r.width>1000 && r.height>600){
				res.Add(r);
			}
		}
		resolutions = res.ToArray();
		
		// The stored index is kept inside the filtered list, since a different monitor can leave it
		// out of range.
		if(PlayerPrefs.HasKey("ScreenResolution")){
			resolutionIndex = Mathf.Clamp(PlayerPrefs.GetInt("ScreenResolution"),0,resolutions.Length-1);
		}else{
			resolutionIndex = resolutions.Length-1;
		}
		previousResolutionIndex = resolutionIndex;
		
		
		QualityNames = QualitySettings.names;
		
		if(PlayerPrefs.HasKey("Quality")){
			// The stored level is used as saved, without clamping against QualityNames.
			qualityIndex = PlayerPrefs.GetInt("Quality");
			QualitySettings.SetQualityLevel(qualityIndex,true);
		}else{
			// With no saved value, the default is third from the top; with six levels that is
			// index 3.
			qualityIndex= QualityNames.Length-3;
			QualitySettings.SetQualityLevel(qualityIndex,true);
		}
		
		if(PlayerPrefs.HasKey("MouseSensitivity")){
			mouseSensitivity = PlayerPrefs.GetFloat("MouseSensitivity");
		}else{
			mouseSensitivity = 3;
		}
		
		im = gameObject.GetComponent<InputManager>();
		fps = gameObject.GetComponent<FramesPerSecond>();
		
		if(PlayerPrefs.HasKey("ShowFps")){
			// Booleans are stored with bool.ToString, so only the exact string "True" turns the
			// counter on.
			if(PlayerPrefs.GetString("ShowFps")=="True"){
				fps.enabled = true;
			}else{
				fps.enabled = false;
			}
		}else{
			fps.enabled = true;
		}
		
		playMusic = true;
		if(PlayerPrefs.HasKey("Music")){
			// Only the exact string "False" stops music; any other stored text plays it.
			if(PlayerPrefs.GetString("Music") == "False"){
				playMusic = false;
				if(backgroundMusic)backgroundMusic.Stop();
			}else{
				playMusic = true;
				if(backgroundMusic)backgroundMusic.Play();
			}
		}else{
			playMusic = true;
			if(backgroundMusic)backgroundMusic.Play();
		}
		
		if(PlayerPrefs.HasKey("InvertedAim")){
			if(PlayerPrefs.GetString("InvertedAim")=="True"){
				invertedAim = true;
			}else{
				invertedAim = false;
			}
		}else{
			invertedAim = false;
		}
		
		crosshairDot=true;
		if(PlayerPrefs.HasKey("Crosshair_Dot")){
			crosshairDot=(PlayerPrefs.GetInt("Crosshair_Dot")==1);
		}
		
		if(PlayerPrefs.HasKey("ListenerValue"))
		{
			audioListenerVolume=PlayerPrefs.GetFloat("ListenerValue");//just giving values
		}
		else
		{
		audioListenerVolume=1f;
		}
		
		// rmm is assigned only when the component exists; otherwise it keeps whatever it already
		// held.
		if(gameObject.GetComponent<RoomMultiplayerMenu>()!=null)rmm = gameObject.GetComponent<RoomMultiplayerMenu>();
		
		hideChat = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(im.isInputDown[(int)InputManager.Keys.FULLSCREEN]){
			DoFullScreen();
		}
		
		// Rounding to two decimals: 3.14159 becomes 314 after *100 and Round, then 3.14.
		MouseSensitivity.name = ((Mathf.Round(mouseSensitivity*100))/100).ToString();
		InvertedAim.name = invertedAim.ToString();
		
		// The volume is pushed to the AudioListener only while a main camera exists, but the field
		// keeps changing either way.
		if(Camera.main && AudioListener.volume != audioListenerVolume)AudioListener.volume=audioListenerVolume;
		
		// Each value is compared with its stored copy, so a key is written only when it changes.
		// Missing keys read back as 0 or an empty string, which makes the first pass write them.
		if(options){
			if(mouseSensitivity != PlayerPrefs.GetFloat("MouseSensitivity")){
				PlayerPrefs.SetFloat("MouseSensitivity",mouseSensitivity);
			}
			
			if(resolutionIndex != PlayerPrefs.GetInt("ScreenResolution")){
				PlayerPrefs.SetInt("ScreenResolution",resolutionIndex);
			}
			
			if(qualityIndex != PlayerPrefs.GetInt("Quality")){
				PlayerPrefs.SetInt("Quality",qualityIndex);
			}
			
			if(invertedAim.ToString() != PlayerPrefs.GetString("InvertedAim")){
				PlayerPrefs.SetString("InvertedAim",invertedAim.ToString());
			}
			
			if(previousFpsState!=fps.enabled){
				previousFpsState=fps.enabled;
				PlayerPrefs.SetString("ShowFps",fps.enabled.ToString());
			}
			
			// Music is started or stopped here, not in the toggle, and Music is saved only when
			// the playing state and the toggle disagree.
			if(backgroundMusic && backgroundMusic.isPlaying != playMusic){
				if(playMusic){
					backgroundMusic.Play();
				}else{
					backgroundMusic.Stop();
				}
				
				PlayerPrefs.SetString("Music",playMusic.ToString());
			}
			
			if(previousCrosshairDor != crosshairDot){
				PlayerPrefs.SetInt("Crosshair_Dot",crosshairDot?1:0);
				previousCrosshairDor = crosshairDot;
			}
			
			// menuOn is held true every frame while the window is open. The else branch then runs
			// once after it closes: it clears waitingForKey and saves the inputs.
			im.menuOn=true;
		}else if(im.menuOn){
			im.menuOn=false;
			im.waitingForKey=false;
			im.saveInputs();
		}
		
		// The volume is saved whenever it differs, whether or not the window is open.
		if(!PlayerPrefs.HasKey("ListenerValue") || PlayerPrefs.GetFloat("ListenerValue")!=audioListenerVolume)
		{
			PlayerPrefs.SetFloat("ListenerValue",audioListenerVolume);//saving
		}
		
		// muted follows the volume alone and picks the icon and colour of the mute button in
		// OnGUI.
		if(audioListenerVolume==0f)muted=true;
		else muted=false;
	}
	public void DoFullScreen(){
		// From windowed mode this goes fullscreen at the selected filtered resolution. When
		// already fullscreen, or with no resolutions, it only clears fullScreen.
		if(!Screen.fullScreen && resolutions.Length>0){
			Screen.SetResolution(resolutions[resolutionIndex].width,resolutions[resolutionIndex].height,true);
		}else{
			Screen.fullScreen = false;
		}
	}
	void OnGUI(){
		#region Dont Touch Plz
		// A lower GUI.depth draws on top, so these controls sit over other OnGUI output.
		GUI.depth = -200;
		GUI.skin = guiSkin;
		
		if(showButtons){
			if(GUI.Button(new Rect(Screen.width-25,0,25,25),new GUIContent(fullscreenIcon,"Fullscreen"),GUI.skin.GetStyle("box"))){
				Screen.fullScreen = !Screen.fullScreen;
				if(!Screen.fullScreen && resolutions.Length>0){
					Screen.SetResolution(resolutions[resolutionIndex].width,resolutions[resolutionIndex].height,true);
				}
			}
			
			Texture icon;
			if(muted){
				icon = mute;
				GUI.color = Color.red;
			}else{
				icon = unmute;
				GUI.color = ColorHelper.SelrilioGreen;
			}
			
			// The mute button toggles between 0 and 1, so unmuting from any level restores full
			// volume rather than the previous setting.
			if(GUI.Button(new Rect(Screen.width-(25+26),0,25,25),icon,GUI.skin.GetStyle("box"))){
				if(audioListenerVolume!=0f){
					audioListenerVolume=0;
				}else{
					audioListenerVolume = 1;
				}
			}
			
			if(audioListenerVolume!=0)
				GUI.color=ColorHelper.SelrilioGreen;
			else GUI.color = Color.red;
			
			// The left value is 1 and the right value is 0, so dragging right lowers the volume.
			audioListenerVolume = GUI.HorizontalSlider(new Rect(Screen.width-(205), 6, 150, 20), audioListenerVolume, 1f, 0.0f);
			// Pads the label to two decimals: 0 or 1 shows "0.00" or "1.00", 0.5 rounds to "0.5"
			// (length 3) and shows "0.50", and 0.57 is shown as is.
			if(audioListenerVolume==0f || audioListenerVolume==1f)
				GUI.Label(new Rect(Screen.width-(235), 0, 30, 25), audioListenerVolume.ToString()+".00");
			
			else if ((Mathf.Round(audioListenerVolume*100)/100).ToString().Length==3)
				GUI.Label(new Rect(Screen.width-(235), 0, 30, 25), (Mathf.Round(audioListenerVolume*100)/100).ToString()+"0");
			else GUI.Label(new Rect(Screen.width-(235), 0, 30, 25), (Mathf.Round(audioListenerVolume*100)/100).ToString());
			
			GUI.color = Color.white;
		}
		
		if(options){
			GUILayout.BeginArea(new Rect(Screen.width/2-250,Screen.height/2-300,500,600),string.Empty, GUI.skin.GetStyle("window"));
			{
				Options();
			}
			GUILayout.EndArea();
		}
		#endregion Dont Touch Plz
	}
	
	void Options(){
		#region Dont Touch Plz
		GUI.color = Color.white;
		// The title gets the same rectangle as the area opened in OnGUI.
		SpaceDScript.DoWindowTitle("OPTIONS",new Rect(Screen.width/2-250,Screen.height/2-300,500,600));
		
		if(mm){
			// The MAIN MENU button appears only when mm is set; it clears lobby, options, armory
			// and about on mm.
			if(SpaceDScript.DoButton(new Rect(30,505,200,55),"MAIN MENU")){
				mm.lobby=false;
				mm.options=false;
				mm.armory=false;
				mm.about=false;
				audio.PlayOneShot(clickSound);
			}
		}
		
		// With &&, the APPLY button is drawn only after the selection differs from the applied
		// one. Arrow clicks alone change only resolutionIndex.
		if(previousResolutionIndex != resolutionIndex && SpaceDScript.DoButton(new Rect(270,505,200,55),"APPLY")){
			previousResolutionIndex= resolutionIndex;
			audio.PlayOneShot(clickSound);
			Screen.SetResolution(resolutions[resolutionIndex].width,resolutions[resolutionIndex].height,true);
		}
		
		GUILayout.Space(60);
		scroll = GUILayout.BeginScrollView(scroll,GUILayout.Height(390));
		Rect r = new Rect();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Graphics");
		// GetLastRect gives the y of the row just laid out, so the helper controls with fixed x
		// positions line up with it inside the scroll view.
		r = GUILayoutUtility.GetLastRect();
		SpaceDScript.DoSeparator(new Vector2(35,r.y+15));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(15);
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Screen Resolution:",GUILayout.Width(330),GUILayout.Height(25));{
			r= GUILayoutUtility.GetLastRect();
			
			// Each arrow is drawn only when a step that way exists, which keeps resolutionIndex
			// inside the array.
			if(resolutionIndex>0 && SpaceDScript.DoButton(new Rect(190,r.y-10,45,45),"<")){
				resolutionIndex-=1;
			}
			if(resolutions.Length>0){
				SpaceDScript.DoTextStyle2(new Rect(185,r.y+5,210,35),resolutions[resolutionIndex].width.ToString()+" x "+resolutions[resolutionIndex].height.ToString());
			}
			if(resolutionIndex<resolutions.Length-1 && SpaceDScript.DoButton(new Rect(345,r.y-10,45,45),">")){
				resolutionIndex+=1;
			}
		}GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Visual Quality:",GUILayout.Width(330),GUILayout.Height(25));{
			r= GUILayoutUtility.GetLastRect();
			// Quality steps are applied at once, unlike resolution, and Update saves qualityIndex.
			if(qualityIndex>0 && SpaceDScript.DoButton(new Rect(190,r.y-10,45,45),"<")){
				qualityIndex-=1;
				QualitySettings.SetQualityLevel(qualityIndex,true);
			}
			SpaceDScript.DoTextStyle2(new Rect(185,r.y+5,210,35),QualityNames[qualityIndex]);
			if(qualityIndex<QualityNames.Length-1 && SpaceDScript.DoButton(new Rect(345,r.y-10,45,45),">")){
				qualityIndex+=1;
				QualitySettings.SetQualityLevel(qualityIndex,true);
			}
		}GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Game");
		r = GUILayoutUtility.GetLastRect();
		SpaceDScript.DoSeparator(new Vector2(35,r.y+15));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(15);
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Mouse Sensitivity:",GUILayout.Width(178),GUILayout.Height(25));{
			GUILayout.BeginVertical();{
				GUILayout.Space(6);
				// The range is 0.1 to 10; the label beside it shows two decimals.
				mouseSensitivity = GUILayout.HorizontalSlider(mouseSensitivity,0.1f,10,GUILayout.Width(160),GUILayout.Height(15));
			}GUILayout.EndVertical();
			GUILayout.Label(((Mathf.Round(mouseSensitivity*100))/100).ToString(),GUILayout.Width(30),GUILayout.Height(25));
		}GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Invert Mouse:",GUILayout.Width(330),GUILayout.Height(25));{
			r= GUILayoutUtility.GetLastRect();
			invertedAim = SpaceDScript.DoToggle(new Vector2(190,r.y-3),invertedAim,invertedAim.ToString());
		}GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Show FPS:",GUILayout.Width(330),GUILayout.Height(25));{
			r= GUILayoutUtility.GetLastRect();
			// The toggle sets fps.enabled directly; Update stores it by comparing with
			// previousFpsState.
			fps.enabled = SpaceDScript.DoToggle(new Vector2(190,r.y-3),fps.enabled,fps.enabled.ToString());
		}GUILayout.EndHorizontal();
		
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Background Music: ",GUILayout.Width(330),GUILayout.Height(25));{
			r = GUILayoutUtility.GetLastRect();
			playMusic = SpaceDScript.DoToggle(new Vector2(190,r.y-3),playMusic,playMusic.ToString());
		}GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("HUD");
		r = GUILayoutUtility.GetLastRect();
		SpaceDScript.DoSeparator(new Vector2(35,r.y+15));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(15);
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Crosshair Dot: ",GUILayout.Width(330),GUILayout.Height(25));{
			r = GUILayoutUtility.GetLastRect();
			crosshairDot = SpaceDScript.DoToggle(new Vector2(190,r.y-3),crosshairDot,crosshairDot.ToString());
		}GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("Hide chat: ",GUILayout.Width(330),GUILayout.Height(25));{
			r = GUILayoutUtility.GetLastRect();
			// hideChat is kept only in memory, and Start sets it back to false.
			hideChat = SpaceDScript.DoToggle(new Vector2(190,r.y-3),hideChat,hideChat.ToString());
		}GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Controls");
		r = GUILayoutUtility.GetLastRect();
		SpaceDScript.DoSeparator(new Vector2(35,r.y+15));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(15);
		
		// im.drawButtons is called inside the same scroll view, below the HUD section.
		im.drawButtons();
		
		GUILayout.EndScrollView();
		
		#endregion Dont Touch Plz
	}
	
	/// <summary>
	/// Draws a scrolling button per resolution and shares the scroll position with Options. A click
	/// selects that entry and applies it at once only when already fullscreen.
	/// </summary>
	void Resolutions(){
		GUI.color = Color.white;
		GUILayout.BeginVertical();
		GUILayout.Label("Resolution");
		GUILayout.Space(5);
		scroll = GUILayout.BeginScrollView(scroll, true, true, GUILayout.Width( 140 ), GUILayout.Height( 185 ));{
			GUILayout.BeginVertical();{
				for(int i=0;i<resolutions.Length;i++){
					if(i==resolutionIndex){
						GUI.color = new Color(0,20,20,0.86f);
					}else{
						GUI.color =  new Color(20,20,20,0.95f);
					}
					
					
					if(resolutions[i].width>=800 && resolutions[i].height>=600 && GUILayout.Button(resolutions[i].width + " x " + resolutions[i].height, GUI.skin.GetStyle("Button2"),
                    GUILayout.Height(30))){
						resolutionIndex = i;
						
						if(Screen.fullScreen){
							Screen.SetResolution(resolutions[resolutionIndex].width,resolutions[resolutionIndex].height,true);
						}
						audio.PlayOneShot(clickSound);
					}
				}
			}GUILayout.EndVertical();
		}GUILayout.EndScrollView();
		GUILayout.EndVertical();
		
	}
	
	/// <summary>
	/// Draws a scrolling button per quality level. Each click applies that level at once and stores
	/// its index in qualityIndex.
	/// </summary>
	void QualityWindow(){
		GUI.color = Color.white;
		GUILayout.Space(10);
		
		GUILayout.BeginVertical();
		GUILayout.Label("Quality");
		GUILayout.Space(5);
		
		scroll2 = GUILayout.BeginScrollView(scroll2, true, true, GUILayout.Width( 140 ), GUILayout.Height( 185 ));{
			GUILayout.BeginVertical();{
				for(int i=0;i<QualityNames.Length;i++){
					// The highlight compares level names, so two levels with the same name would
					// both be marked.
					if(QualityNames[i]==QualityNames[QualitySettings.GetQualityLevel()] ){
						GUI.color = new Color(0,20,20,0.86f);
					}else{
						GUI.color = new Color(20,20,20,0.95f);
					}
					
					
					if(GUILayout.Button(QualityNames[i], GUI.skin.GetStyle("Button2"),
                    GUILayout.Height(30))){
						
						QualitySettings.SetQualityLevel(i,true);
						qualityIndex = i;
						
						audio.PlayOneShot(clickSound);
					}
				}
			}GUILayout.EndVertical();
		}GUILayout.EndScrollView();
		GUILayout.EndVertical();
	}
	
	/// <summary>
	/// Runs the same closing steps as Update, so input changes are saved even if the component is
	/// disabled while the window is open.
	/// </summary>
	void OnDisable(){
		if(im.menuOn){
			im.menuOn=false;
			im.waitingForKey=false;
			im.saveInputs();
		}
	}
}
