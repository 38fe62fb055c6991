/*
 * Drives the pre-game menu screen. Start reads the saved player name and clan-tag choice, wires up
 * the sibling menu components, and may start the version download. Update copies this menu's
 * flags, login state and clan name into those components every frame. OnGUI draws the background
 * and then either the main button list, a version-mismatch notice, or whichever sub-window flag is
 * set; the armory window draws its item grid and stats through ArmoryMenu. Each button only flips
 * a bool flag, and GoToMainMenu clears those flags to return to the button list.
 */
using UnityEngine;
using System.Collections;

public class MainMenu:MonoBehaviour
{
	
	

	
	/// <summary>
	/// One name/value pair read from the downloaded version file; LoadJson fills one per JSON
	/// element from its "varname" and "value" strings.
	/// </summary>
	[System.Serializable]	
	public class PropFile{
		public string name;
		public string variable;
	}
	
	/// <summary>
	/// LoadJson appends to this list and does not clear it, so a later fetch adds entries after the
	/// earlier ones.
	/// </summary>
	[HideInInspector] public System.Collections.Generic.List < PropFile > propFiles = new System.Collections.Generic.List < PropFile > ();

	
	[HideInInspector] public GUISkin guiSkin;
	public Texture backGround;
	public Texture selrilioLogo;
	public Texture facebookIcon;
	public Texture redCross;
	public Texture invisible;
	public Texture yesIcon;
	public Texture noIcon;
	public Texture nanocompressorPreview;
	
	public AudioClip clickSound;
	
	/// <summary>
	/// Version of this build, drawn in the bottom-left corner and compared with currentVersion to
	/// decide whether the update notice is shown.
	/// </summary>
	string version = "2.2.5";
	/// <summary>
	/// Stays empty until LoadJson sets it; OnGUI treats an empty value the same as a matching
	/// version, so a failed or skipped fetch still shows the normal menu.
	/// </summary>
	string currentVersion = "";
	/// <summary>
	/// Each of these flags opens one window in OnGUI; the main button list is drawn only while all
	/// five are false.
	/// </summary>
	[HideInInspector] public bool options = false;
	[HideInInspector] public bool lobby   = false;
	[HideInInspector] public bool displayName = false;
	[HideInInspector] public bool armory = false;
	[HideInInspector] public bool about = false;
	
	OptionsSetting os;
	[HideInInspector] public ConnectMenu cm;
	
	[HideInInspector] public bool loggedIn = false;
	[HideInInspector] public AccountManager am;
	
	public Texture loggedIcon;
	public Texture topIcon;
	public Texture firstIcon;
	public Texture white;
	public Texture statBar;
	
	[HideInInspector] public string clanName;
	
	/// <summary>
	/// Persisted under the "ClanTag" key as the strings "True" or "False", the form bool.ToString
	/// produces and Start compares against.
	/// </summary>
	bool showClan = false;
	
	[HideInInspector] public ArmoryMainMenu amm;
	
	xXx88 loadTimer;
	
	Vector2 scroll;
	InputManager im;
	
	/// <summary>
	/// Must run before the first Update or OnGUI, since both use os, cm, amm and im without
	/// checking them for null.
	/// </summary>
	void Start()
	{
		Application.targetFrameRate = 200;
		Screen.lockCursor = false;
		
    	
		
		os = gameObject.GetComponent<OptionsSetting>();
		im = gameObject.GetComponent<InputManager>();
		// Gives the options component a reference back to this menu.
		os.mm = this;
		
		
		cm = gameObject.GetComponent<ConnectMenu>();
		// The armory component and the object holding the version-load counter sit on the object
		// found by this tag, not on this GameObject.
		GameObject armoryHolder = GameObject.FindWithTag("xxx8");
		amm = armoryHolder.GetComponent<ArmoryMainMenu>();
		loadTimer = armoryHolder.GetComponent<xXx88>();
		
		// The first run gets a random name such as "Player 532"; Random.Range with integers
		// excludes the upper bound, so the number falls between 111 and 998, and it is saved at
		// once.
		if(PlayerPrefs.HasKey("PlayerName") == false)
		{
			displayName = true;
			cm.playerName = "Player " + Random.Range(111,999);
			PlayerPrefs.SetString("PlayerName",cm.playerName);
		}else{
			cm.playerName = PlayerPrefs.GetString("PlayerName");
		}
		
		// With no saved choice the clan tag defaults to shown, and that default is written back so
		// later runs take the else branch.
		if(PlayerPrefs.HasKey("ClanTag") == false)
		{
			displayName = true;
			showClan    = true;
			PlayerPrefs.SetString("ClanTag",showClan.ToString());
		}else{
			if(PlayerPrefs.GetString("ClanTag") == "True")
			{
				showClan = true;
				
			}else{
				showClan = false;
			}
		}
		
		Application.runInBackground = true;
		
		string playerName = cm.playerName;
		// A name containing the game's own name, in any letter case, is replaced before it is
		// used.
		if(playerName.ToLower().Contains("selrilio"))
		{
			cm.playerName = "BLOCKED";
		}
		
		// Spaces are removed only for this test, so "   " becomes "EMPTY" while a name like "A B"
		// keeps its spaces.
		playerName = cm.playerName.Replace(" ","");
		if(playerName == string.Empty)
		{
			cm.playerName = "EMPTY";
		}
		
		// The fetch starts only when the counter on the armory object is above 60; resetting it to
		// 0 means reloading this menu does not fetch again until the counter passes 60 once more.
		if(loadTimer.timeBeforeLoadVersion > 60)
		{
			StartCoroutine(LoadJson());
			loadTimer.timeBeforeLoadVersion = 0;
		}
		
		// These flags are cleared last, so the menu opens on the main button list even where the
		// checks above set displayName.
		options = false;
		lobby   = false;
		displayName = false;
		about = false;
	}

	/// <summary>
	/// Fetches the version file only for a web build served from the game's own host. In the
	/// editor, from a local file, or on another host, it copies version into currentVersion so no
	/// update notice appears. On a download error it only logs, leaving currentVersion as it was.
	/// </summary>
	IEnumerator LoadJson()
	{
		if(Application.isEditor == false && !Application.absoluteURL.StartsWith("file://") && Application.absoluteURL.Contains("selrilio.example"))
		{
			WWW www = new WWW(GetDownloadLocation());
			
			// Yielding the WWW object suspends the coroutine until the download finishes or fails.
			yield return www;      
			
			if(www.error == null)
			{
				JSONObject filesJson = new JSONObject(www.text);
				
				foreach(JSONObject fileJson in filesJson)
				{
					PropFile propFile = new PropFile();
					
					propFile.name  = fileJson["varname"].str;
					propFile.variable = fileJson["value"].str;
					
					propFiles.Add(propFile);
				}
				
				Debug.Log("Download finished");
				
				// If several entries are named "Version", the last one wins because the loop does
				// not stop at the first match.
				for(int i = 0; i < propFiles.Count; i++)
				{
					if(propFiles[i].name == "Version")
					{
						currentVersion = propFiles[i].variable.ToString();
					}
				}
				
			}else{
				Debug.Log(www.error);
			}
		}else{
			currentVersion = version;
		}
	}
	
	/// <summary>
	/// Picks the staging or production file from whether the page URL contains "Staging"; the
	/// random query value gives each request a different URL.
	/// </summary>
	string GetDownloadLocation()
	{
		if(Application.absoluteURL.Contains("Staging"))
		{
			return "http://updates.selrilio.example/Selrilio/Staging/Version.json?version=" + Random.Range(1,9999999).ToString();
		}else{
			return "http://updates.selrilio.example/Selrilio/Production/Version.json?version=" + Random.Range(1,9999999).ToString();
		}
	}
	
	/// <summary>
	/// Pushes this menu's state into the options and connect components each frame, so those
	/// components follow the flags without being called directly.
	/// </summary>
	void Update()
	{
		os.options = options;
		os.showButtons = true;
		
		cm.lobby   = lobby;
		
		// Without an account manager the player counts as a guest; with one, login state mirrors
		// its user data every frame.
		if(!am)
		{
			loggedIn = false;
		}else{
			loggedIn = am.usrData.loggedIn;
			// Once the login attempt has finished without success, the user is logged out; this
			// call repeats every frame while both conditions hold.
			if(!loggedIn && am.loginProcessFinished)
			{
				am.LogOutUser();
			}
			if(loggedIn)
			{
				cm.hash  = am.hash;
			}
		}
		
		// The connect menu receives the clan name only while the tag is set to be shown, so hiding
		// it takes effect on the next frame.
		if(showClan)
		{
			cm.clanName = clanName;
		}else{
			cm.clanName = string.Empty;
		}
		
		// A name starting with a space is emptied every frame, so the name field cannot begin with
		// a space.
		if(cm.playerName.StartsWith(" "))
		{
			cm.playerName = string.Empty;
		}
		
	}
	
	/// <summary>
	/// Immediate-mode GUI, called several times per frame, once per event. Which windows appear
	/// depends only on the five flags and the version strings, so drawing has no state beyond those
	/// fields.
	/// </summary>
	void OnGUI()
	{
		
		// Nothing is drawn while the player is connected and inside a room, which hides the menu
		// during a match.
		if(PhotonNetwork.room != null && PhotonNetwork.connected) return;
		
		
		GUI.color = new Color(1,1,1,0.75f);
		// The background is sized from screen height at a 1.8:1 ratio and centred horizontally; on
		// a 1920x1080 screen it is 1944 pixels wide and starts at x = -12, cropping slightly at
		// both sides.
		GUI.DrawTexture(new Rect(Screen.width / 2 - Screen.height * 1.8f / 2, Screen.height / 2 - Screen.height / 2, Screen.height * 1.8f, Screen.height), backGround);
        
		GUI.skin = guiSkin;
		
		GUI.Label(new Rect(5,Screen.height - 25,60,20),version);
		
		// The main button list appears only when no sub-window is open; otherwise the update
		// notice is drawn over the open window when the versions differ.
		if(lobby == false && options == false && displayName == false && armory == false && about == false)
		{
		
			// Empty currentVersion counts as up to date, so the buttons stay usable when the
			// version fetch was skipped or failed.
			if(version == currentVersion || currentVersion == string.Empty)
			{			
				GUI.color = new Color(1,1,1,0.8f);
				
				GUI.DrawTexture(new Rect(Screen.width / 2 - 350, Screen.height / 2 - 450,700,400), selrilioLogo,ScaleMode.ScaleToFit);
				
				GUILayout.BeginArea(new Rect(Screen.width / 2 - 175, Screen.height / 2 - 200, 350, 460), "", GUI.skin.GetStyle("window"));
				
				GUI.color = Color.white;
				SpaceDScript.DoWindowTitle("MAIN MENU",new Rect(Screen.width / 2 - 175, Screen.height / 2 - 200, 350, 460));
				
				
				if(SpaceDScript.DoButton(new Rect(60,100,230,75), "PLAY NOW" ))
				{
					lobby = true;
					
					audio.PlayOneShot(clickSound);
					cm.hideFull = false;
					cm.hideEmpty = false;
					cm.hideCustomServers = false;
					cm.hideDefaultServers = false;
					
					// The remote server list is refreshed only on the first PLAY NOW press; the
					// flag is cleared so later presses reuse the list.
					if(cm.firstTimeRefrshing)
					{
						cm.RerfeshServersRemote();
						cm.firstTimeRefrshing = false;
					}
				}
				
				if(SpaceDScript.DoButton(new Rect(60,160,230,75), "ARMORY MENU" ))
				{
					armory = true;
					audio.PlayOneShot(clickSound);
				}
				
				if(SpaceDScript.DoButton(new Rect(60,220,230,75), "PROFILE" ))
				{
					displayName = true;
					audio.PlayOneShot(clickSound);
				}
				
				if(SpaceDScript.DoButton(new Rect(60,280,230,75), "OPTIONS" ))
				{
					options = true;
					audio.PlayOneShot(clickSound);
				}
				
				if(SpaceDScript.DoButton(new Rect(60,340,230,75), "ABOUT" ))
				{
					about = true;
					audio.PlayOneShot(clickSound);
				}
				
				GUILayout.EndArea();
		
				// Input.mousePosition has its origin at the bottom-left while GUI rectangles use
				// the top-left, so y is flipped before the hit test.
				float mouseX = Input.mousePosition.x;
				float mouseY = Input.mousePosition.y;
	
				mouseY = Screen.height - mouseY;
				
				Rect facebookIconRect = new Rect(Screen.width - 120,Screen.height - 55,100,50);
				
				if(facebookIconRect.Contains(new Vector3(mouseX,mouseY,Input.mousePosition.z)))
				{
					GUI.color = new Color(1,1,1,1f);
					
					// The click is read from Input rather than from a GUI button, so it fires on
					// the frame the left button goes down while the pointer is over the rectangle.
					if(Input.GetMouseButtonDown(0))
					{
						Application.ExternalEval("window.open('http://www.facebook.com/selrilio/', '_top')");
					}
				}else{
					GUI.color = new Color(0.8f,0.8f,0.8f,0.85f);
				}
				
				
				GUI.DrawTexture(new Rect(Screen.width - 120, Screen.height - 42,80,50),facebookIcon, ScaleMode.ScaleToFit);
				
				GUI.color = new Color(1,1,1);
			}else{
				DrawNotificationBox();
			}
		}else{
			if(version != currentVersion && currentVersion != string.Empty)
			{
				DrawNotificationBox();
			}
		}
		
		if(about)
		{
			GUI.color = Color.white;
			GUILayout.BeginArea(new Rect(Screen.width / 2 - 350, Screen.height / 2 - 200, 700, 330), "", GUI.skin.GetStyle("window"));
			
			SpaceDScript.DoWindowTitle("ABOUT",new Rect(Screen.width / 2 - 350, Screen.height / 2 - 200, 700, 330));
			GUILayout.Space(55);
			
			GUI.color = Color.white;
			GUILayout.BeginHorizontal();
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("Selrilio | Red vs Blue");
				GUI.color = Color.white;
				GUILayout.Label("- multiplayer browser first person shooter developed by");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("QuaveVik");
			GUILayout.EndHorizontal();
			GUILayout.Space(5);
			GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Programming and level design: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("Kestrel R.T.");
			GUILayout.EndHorizontal();
			GUILayout.Space(5);
			GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Voice effects and background music: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("soundcloud.com/example_composer");
			GUILayout.EndHorizontal();
			GUILayout.Space(5);
			GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Sound effects: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("freesound.org");
			GUILayout.EndHorizontal();
			GUILayout.Space(5);
			GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Soldier model: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("Corvid");
			GUILayout.EndHorizontal();
			GUILayout.Space(5);
			GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Logo and graphics: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("Lumen");
			GUILayout.EndHorizontal();
			GUI.color = Color.white;
			
			if(SpaceDScript.DoButton(new Rect(465, 235,200,55), "OFFICIAL WEBSITE" ))
			{
				Application.ExternalEval("window.open('http://selrilio.example/','_top')");
			}
			
			if(SpaceDScript.DoButton(new Rect(35, 235,200,55), "MAIN MENU" ))
			{
				GoToMainMenu();
			}
			
			GUILayout.EndArea();
		}
		
		if(armory)
		{
			GUI.color = Color.white;
			GUILayout.BeginArea(new Rect(Screen.width / 2 - 500, Screen.height / 2 - 300, 1000, 600), "", GUI.skin.GetStyle("window"));
			
				SpaceDScript.DoWindowTitle("ARMORY MENU",new Rect(Screen.width / 2 - 500, Screen.height / 2 - 300, 1000, 600));
			
				if(SpaceDScript.DoButton(new Rect(30, 505,200,55), "MAIN MENU" ))
				{
					GoToMainMenu();
				}
				
				// The active category tab is drawn disabled and slightly wider; the other tabs
				// stay clickable and switch amm.type, which ArmoryMenu reads to choose the list.
				if(amm.type != ArmoryMainMenu.WeaponType.Primary)
				{
					GUI.enabled = true;
					if(SpaceDScript.DoButton(new Rect(45, 95,260,55), "PRIMARY WEAPONS" ))
					{
						amm.type = ArmoryMainMenu.WeaponType.Primary;
						audio.PlayOneShot(clickSound);
					}		
				}else{
					
					GUI.enabled = false;
					SpaceDScript.DoButton(new Rect(45, 95,275,55), "PRIMARY WEAPONS" );
					
				}
				
				if(amm.type != ArmoryMainMenu.WeaponType.Secondary)
				{
					GUI.enabled = true;
					if(SpaceDScript.DoButton(new Rect(45,140,260,55), "SECONDARY WEAPONS" ))
					{
						amm.type = ArmoryMainMenu.WeaponType.Secondary;
						audio.PlayOneShot(clickSound);
					}
				}else{
					GUI.enabled = false;
					SpaceDScript.DoButton(new Rect(45,140,275,55), "SECONDARY WEAPONS" );
				}
				
				if(amm.type != ArmoryMainMenu.WeaponType.Additional)
				{
					GUI.enabled = true;
					if(SpaceDScript.DoButton(new Rect(45,185,260,55), "ADDITIONAL ITEMS" ))
					{
						amm.type = ArmoryMainMenu.WeaponType.Additional;
						audio.PlayOneShot(clickSound);
					}	
				}else{
					GUI.enabled = false;
					SpaceDScript.DoButton(new Rect(45,185,275,55), "ADDITIONAL ITEMS" );
				}
				
				if(amm.type != ArmoryMainMenu.WeaponType.Upgrades)
				{
					GUI.enabled = true;
					if(SpaceDScript.DoButton(new Rect(45,230,260,55), "UPGRADES" ))
					{
						amm.type = ArmoryMainMenu.WeaponType.Upgrades;
						audio.PlayOneShot(clickSound);
					}
				}else{
					GUI.enabled = false;
					SpaceDScript.DoButton(new Rect(45,230,275,55), "UPGRADES" );
				}
				
				// Re-enables GUI after the tab buttons so the controls below are not left disabled
				// by the last tab.
				GUI.enabled = true;
				
				if(loggedIn)
				{
					GUI.color = Color.white;
					SpaceDScript.DoLabel(new Rect(50, 275,200,45), "You have:");
					GUI.color = ColorHelper.SelrilioGreen;
					
					if(am)
					{
						SpaceDScript.DoLabel(new Rect(115, 275,200,45), am.usrData.cash  + " of Cash");
					}else{
						SpaceDScript.DoLabel(new Rect(115, 275,200,45), "0 of Cash");
					}
					
					
					// A preview with no icon is handled the same as no selection.
					if(amm.weaponToPreview == null || !amm.weaponToPreview.icon)
					{
						GUI.color = ColorHelper.SelrilioYellow;
						SpaceDScript.DoLabel(new Rect(50, 295,240,45), "Select any item to able purchase it");
					}else{
						GUI.color = Color.white;
						
						GUI.DrawTexture(new Rect(45,315,amm.weaponToPreview.icon.width, amm.weaponToPreview.icon.height),amm.weaponToPreview.icon);
						SpaceDScript.DoLabel(new Rect(50, 340,240,45), "This item requires: ");
						GUI.color = ColorHelper.SelrilioGreen;
						SpaceDScript.DoLabel(new Rect(165, 340,240,45), amm.weaponToPreview.XPRequired + " of Cash");
						
						if(!amm.weaponToPreview.purcahsed)
						{
							GUI.color = Color.white;
							// While a purchase is in progress a "Please Wait..." box replaces the
							// button, so it cannot be pressed twice.
							if(amm.purchasingItem)
							{
								GUI.Box(new Rect(45,375,200,40),"Please Wait...");
							}else{
								if(SpaceDScript.DoButton(new Rect(45,375,200,40),"PURCHASE"))
								{
									// Adding one turns the strict comparison into "cash at least
									// the price": with cash 100 and a price of 100, 101 > 100
									// passes.
									if(int.Parse(am.usrData.cash) + 1 > amm.weaponToPreview.XPRequired)
									{
										amm.ReadWriteArmoryPublic("Write",am.hash,amm.weaponToPreview.weaponID);
									}
									
									audio.PlayOneShot(clickSound);
								}
							}
						}else{
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(50, 360,300,45), "Select this weapon in game by presing - " + im.inputKey[18].ToString());
						}
						GUI.color = Color.white;
					}
					
					GUI.color = Color.white;
					
				}else{
					// Guests see login and register buttons that open the site pages in the same
					// browser tab.
					GUI.color = ColorHelper.SelrilioRed;
					SpaceDScript.DoLabel(new Rect(50, 275,200,45), "You are playing as guest");
					GUI.color = Color.white;
					
					if(SpaceDScript.DoButton(new Rect(45,315,120,45),"LOGIN"))
					{
						Application.ExternalEval("window.open ('http://selrilio.example/login', '_top')");
					}
					SpaceDScript.DoLabel(new Rect(173,313,50,45), "or");
					
					if(SpaceDScript.DoButton(new Rect(190,315,120,45),"REGISTER"))
					{
						Application.ExternalEval("window.open ('http://selrilio.example/signup', '_top')");
					}
					
					GUI.color = ColorHelper.SelrilioGreen;
					
					SpaceDScript.DoLabel(new Rect(50, 353,200,45), "In order to purchase new items");
					
					GUI.color = Color.white;
					
				}
				
				
				// Draws the item grid and details inside the same layout area, so it must come
				// before EndArea.
				ArmoryMenu();
				GUILayout.EndArea();
		}
		
		
		if(displayName)
		{
			GUI.color = Color.white;
			GUILayout.BeginArea(new Rect(Screen.width / 2 - 250, Screen.height / 2 - 300, 500, 600), "", GUI.skin.GetStyle("window"));
			
				SpaceDScript.DoWindowTitle("PROFILE",new Rect(Screen.width / 2 - 250, Screen.height / 2 - 300, 500, 600));
						
				// The profile content sits in a fixed-size vertical group; the labels inside use
				// absolute rectangles, and GUILayout.Space calls further down push the layout text
				// below them.
				GUILayout.BeginVertical(GUILayout.Width(380),GUILayout.Height(260));
				
					if(loggedIn)
					{
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(50, 95,300,45), "Welcome, you are logged in");
					}else{
						GUI.color = Color.white;
					
						if(SpaceDScript.DoButton(new Rect(45,100,120,45),"LOGIN"))
						{
							Application.ExternalEval("window.open ('http://selrilio.example/login', '_top')");
						}
						SpaceDScript.DoLabel(new Rect(173,98,50,45), "or");
						
						if(SpaceDScript.DoButton(new Rect(190,100,120,45),"REGISTER"))
						{
							Application.ExternalEval("window.open ('http://selrilio.example/signup', '_top')");
						}
					}
					
					if(loggedIn)
					{
						GUI.color = Color.white;
						// Clan controls appear only for a logged-in user whose clanName is
						// non-empty.
						if(clanName != string.Empty)
						{
							showClan = SpaceDScript.DoToggle(new Vector2(45,130),showClan,"Show Clan Tag");
							
							GUI.color = Color.white;
							SpaceDScript.DoLabel(new Rect(50, 150,300,45), "Clan Tag:");
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(190, 150,260,45), cm.clanName);
							if(am)
							{
								GUI.color = Color.white;
								
								// The "<" button is enabled only above the first clan and ">" only
								// below the last, so these buttons keep selectedClan between 0 and
								// clans.Count - 1; each change is saved under "SelectedClan".
								if(am.selectedClan > 0 && showClan == true)
								{
									GUI.enabled = true;
								}else{
									GUI.enabled = false;
								}
								
								if(SpaceDScript.DoButton(new Rect(362,157,45,35), "<" ))
								{
									am.selectedClan--;
									PlayerPrefs.SetInt("SelectedClan", am.selectedClan);
								}
								
								
								// With one clan, Count - 1 is 0, so ">" stays disabled.
								if(am.selectedClan < am.usrData.clans.Count - 1 && showClan == true)
								{
									GUI.enabled = true;
								}else{
									GUI.enabled = false;
								}
								if(SpaceDScript.DoButton(new Rect(402,157,45,35), ">" ))
								{
									am.selectedClan++;
									PlayerPrefs.SetInt("SelectedClan", am.selectedClan);
								}
								
								GUI.enabled = true;
							}
							
						}else{
							GUI.color = Color.white;
							SpaceDScript.DoLabel(new Rect(50, 150,300,45), "Clan Tag:");
							GUI.color = ColorHelper.SelrilioRed;
							SpaceDScript.DoLabel(new Rect(190, 150,260,45), "You are not member of a clan yet");
						}
						
						GUI.color = Color.white;
						SpaceDScript.DoLabel(new Rect(50, 180,300,45), "Player Name:");
						GUI.color = ColorHelper.SelrilioGreen;
						SpaceDScript.DoLabel(new Rect(190, 180,260,45), cm.playerName);
						
					}else{
						
						SpaceDScript.DoLabel(new Rect(50, 150,300,45), "Player Name:");
						
						// Guests edit the name directly on the connect menu, limited to 20
						// characters, and their clan name is cleared.
						cm.playerName = GUI.TextField(new Rect(190, 155,260,40),cm.playerName,20);
						
						cm.clanName   = string.Empty;
					}
					
					GUI.color = Color.white;
					
					if(!loggedIn)
					{
						GUILayout.Space(185);
						GUI.color = ColorHelper.SelrilioYellow;
						GUILayout.Label("- You are playing as guest\n- Please login or register in order to access player stats\n- Registered users can compete in TOP 100 list\n- Along with ability to purchase new items");
					}else
					
						if(am)
						{
							GUI.color = Color.white;
							
							SpaceDScript.DoLabel(new Rect(50, 210,300,45), "Rank:");
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(190, 210,260,45), am.usrData.rank);
							
							GUI.color = Color.white;
							SpaceDScript.DoLabel(new Rect(50, 240,300,45), "XP:");
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(190, 240,260,45), am.usrData.xp);
							
							GUI.color = Color.white;
							SpaceDScript.DoLabel(new Rect(50, 270,300,45), "Kills:");
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(190, 270,260,45), am.usrData.kills);
							
							GUI.color = Color.white;
							SpaceDScript.DoLabel(new Rect(50, 300,300,45), "Deaths:");
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(190, 300,260,45), am.usrData.deaths);
							
							
							GUI.color = Color.white;
							SpaceDScript.DoLabel(new Rect(50, 330,300,45), "Highest Killstreak:");
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(190, 330,260,45), am.usrData.killstreak);
							
							GUI.color = Color.white;
							SpaceDScript.DoLabel(new Rect(50, 360,300,45), "Cash:");
							GUI.color = ColorHelper.SelrilioGreen;
							SpaceDScript.DoLabel(new Rect(190, 360,260,45), am.usrData.cash);
							
							GUILayout.Space(350);
							
							GUI.color = ColorHelper.SelrilioYellow;
							GUILayout.Label ("Cash is in-game currency which you can use to purchase new items\nCash is gained during gameplay");
						}
				
				GUILayout.EndVertical();
			
				// Spaces are removed before the checks, so a name of only spaces counts as empty.
				string playerName = cm.playerName;
				playerName = playerName.Replace(" ","");
				
				// Logged-in users can always save; for guests SAVE is disabled when the name is
				// empty or matches or contains one of the reserved words below.
				if(loggedIn)
				{
					GUI.enabled = true;
				}else
				if(playerName.ToLower() == "kestrel" || playerName.ToLower().Contains("selrilio") || playerName.ToLower().Contains("pritatix") || playerName.ToLower().Contains("quavevik") || playerName == string.Empty)
				{
					GUI.enabled = false;
				}else{
					GUI.enabled = true;
				}
				
				GUI.color = Color.white;
				if(SpaceDScript.DoButton(new Rect(265, 505,200,55), "SAVE" ))
				{
					if(cm.playerName == "Kestrel4821")
					{
						cm.playerName = "Kestrel";
					}
					
					// Guests persist the name they typed, while logged-in users persist only the
					// clan tag setting, which Start reads back.
					if(!loggedIn)
					{
						PlayerPrefs.SetString("PlayerName",cm.playerName);
					}else{
						PlayerPrefs.SetString("ClanTag",showClan.ToString());
					}
					
					displayName = false;
					audio.PlayOneShot(clickSound);
					
				}
			GUILayout.EndArea();
		}
	}
	
	/// <summary>
	/// Drawn over the current screen when the fetched version differs from this build; REFRESH asks
	/// the page's JavaScript to reopen the game page in the same tab.
	/// </summary>
	void DrawNotificationBox()
	{
		GUI.color = Color.white;
		GUI.Box(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 150,400,300), "", GUI.skin.GetStyle("window"));
		
		GUI.Label(new Rect(Screen.width / 2 - 150, Screen.height / 2 - 130,300,200),"Current game version [" + version + "] differ \nfrom latest one [" + currentVersion + "], \nplease refresh your web page \nin order to download new version.");
		if(GUI.Button(new Rect(Screen.width / 2 - 125, Screen.height / 2 + 55,250,40), "REFRESH" ))
		{
			Application.ExternalEval("window.open ('http://www.selrilio.example/RedvsBlue', '_top')");
		}
	}
	
	/// <summary>
	/// Lays out the armory content to the right of the tab buttons: for weapon tabs a three-column
	/// grid plus a detail panel, for the upgrades tab the rental controls. It reads and writes
	/// amm's scroll positions, hover index and preview selection, so it is meant to run only inside
	/// the armory window.
	/// </summary>
	void ArmoryMenu()
	{
		
		GUILayout.Space(60);
		
		GUILayout.BeginHorizontal();
		
			// The 280-pixel gap leaves room for the tab buttons and purchase column drawn with
			// absolute rectangles on the left.
			GUILayout.Space(280);
		
			GUILayout.BeginVertical();
			
			if(amm.type != ArmoryMainMenu.WeaponType.Upgrades)
			{
				amm.menuScroll = GUILayout.BeginScrollView(amm.menuScroll,true,true,GUILayout.Width(630), GUILayout.Height(300));
				
				// Starts empty so an unmatched type draws an empty grid rather than failing.
				System.Collections.Generic.List < ArmoryMainMenu.Weapon > ws = new System.Collections.Generic.List<ArmoryMainMenu.Weapon>();
				
				if(amm.type == ArmoryMainMenu.WeaponType.Primary) ws = amm.primaryWeapons;
				if(amm.type == ArmoryMainMenu.WeaponType.Secondary) ws = amm.secondaryWeapons;
				if(amm.type == ArmoryMainMenu.WeaponType.Additional) ws = amm.additionalWeapons;
				
				
				GUILayout.BeginVertical();
				// Items go in rows of three; with 7 items the rows start at 0, 3 and 6, and the i
				// + j check stops the last row after its one item.
				for(int i = 0; i < ws.Count; i+=3)
				{
					GUILayout.BeginHorizontal();
					
					for(int j = 0; j < 3; j++)
					{
						if(i + j < ws.Count)
						{
							float moreSize = 1.0f;
							
							float width = ws[i+j].icon.width;
							
							// The hovered cell is tinted; while the left button is held it shrinks
							// to 0.9 scale as press feedback.
							if(i + j == amm.howerIndex)
							{
								GUI.color = new Color (1f,1f,0,0.35f);
								
								if(Input.GetMouseButton(0))
								{
									moreSize = 0.9f;	
								}
							}else{
								GUI.color = Color.white;
							}
							
							GUILayout.BeginVertical("box",GUILayout.Width(200),GUILayout.Height(75));
							
								GUI.color = Color.white;
							
								GUILayout.BeginHorizontal();
									// The leftover width is split to centre the smaller icon: a
									// 100-pixel icon at 0.9 gets 5 pixels of space and a 90-pixel
									// label.
									GUILayout.Space((width - width * moreSize) /2);
									GUILayout.Label(ws[i+j].icon,GUILayout.Width(width * moreSize), GUILayout.Height(ws[i+j].icon.height * moreSize));
								GUILayout.EndHorizontal();
								
								GUILayout.FlexibleSpace();
								
								// The selected item shows a preview note in place of its name and
								// price row.
								if(amm.weaponToPreview == null || amm.weaponToPreview.name != ws[i+j].name)
								{
									GUILayout.BeginHorizontal();
										GUI.color = ColorHelper.SelrilioGreen;
										GUILayout.Label("Name:");
										GUI.color = Color.white;
										GUILayout.Label(ws[i+j].name);
									GUILayout.EndHorizontal();
									
									GUILayout.Space(3);
									
									GUILayout.BeginHorizontal();
										GUI.color = ColorHelper.SelrilioGreen;
										GUILayout.Label("XP:");
										GUI.color = Color.white;
										GUILayout.Label("" + ws[i+j].XPRequired);
									GUILayout.FlexibleSpace();
									if(ws[i+j].characteristics.invisibleToRadar)
									{
									
										GUILayout.Label(invisible, GUILayout.Width(15), GUILayout.Height(15));
									}
									if(ws[i+j].purcahsed)
									{
										GUILayout.Label(yesIcon, GUILayout.Width(15), GUILayout.Height(15));
									}else{
										GUILayout.Label(noIcon, GUILayout.Width(15), GUILayout.Height(15));
									}
									GUILayout.EndHorizontal();
									
								}else{
									
									GUILayout.BeginHorizontal();
									GUI.color = ColorHelper.SelrilioOrange;
									
									GUILayout.Label("Previewing this weapon");
									GUI.color = Color.white;
									
									GUILayout.FlexibleSpace();
									if(ws[i+j].characteristics.invisibleToRadar)
									{
									
										GUILayout.Label(invisible, GUILayout.Width(15), GUILayout.Height(15));
									}
									if(ws[i+j].purcahsed)
									{
										GUILayout.Label(yesIcon, GUILayout.Width(15), GUILayout.Height(15));
									}else{
										GUILayout.Label(noIcon, GUILayout.Width(15), GUILayout.Height(15));
									}
									GUILayout.EndHorizontal();
									
								}
							GUI.color = Color.white;
							GUILayout.EndVertical();
							
							// GetLastRect is only reliable during Repaint, so the hover index is
							// updated only on that event.
							if (Event.current.type == EventType.Repaint)
							{
					            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition)) 
								{
									amm.howerIndex = i+j;
								}
							}
							
							// A click selects whatever cell was last hovered, using the index
							// stored on a previous repaint.
							if(Input.GetMouseButtonDown(0) && amm.howerIndex > -1) 
							{
								amm.weaponToPreview = ws[amm.howerIndex];
							}
						}
					}
					
					GUILayout.EndHorizontal();
				}
				
				GUILayout.EndVertical();
				
				
				// Hover is cleared only when the pointer is outside the whole grid and no button
				// is held, so a press that drifts off a cell keeps its highlight.
				if (Event.current.type == EventType.Repaint)
				{
		            if (!GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
					{
						if(!Input.GetMouseButton(0))
						{
							amm.howerIndex = -1;
						}
					}
				}
		
				GUILayout.EndScrollView();
				
				GUILayout.Space(15);
				
				amm.infoScroll = GUILayout.BeginScrollView(amm.infoScroll,GUILayout.Width(630), GUILayout.Height(115));
				
				
				
				if(amm.weaponToPreview == null || !amm.weaponToPreview.icon)
				{
					GUILayout.Label("Select any item to see more info and make a purchase");
				}else{
					
					GUILayout.Space(15);
					GUILayout.BeginHorizontal();
					
					GUILayout.Label(amm.weaponToPreview.icon,GUILayout.Width(amm.weaponToPreview.icon.width), GUILayout.Height(amm.weaponToPreview.icon.height));
					GUI.color = ColorHelper.SelrilioGreen;
					GUILayout.Label(amm.weaponToPreview.name);
					GUI.color = Color.white;
					GUILayout.Label ("- " + amm.weaponToPreview.description + ".");
					GUILayout.EndHorizontal();
					
					GUILayout.Space(5);
					
					GUILayout.BeginHorizontal();
					
					// The stat bars are shown only when bulletSpread is above -1.
					if(amm.weaponToPreview.characteristics.bulletSpread > -1)
					{
						GUILayout.BeginVertical();
						
						GUILayout.BeginHorizontal();
						GUI.color = ColorHelper.SelrilioOrange;
						GUILayout.Label("Fire Rate:",GUILayout.Width(100));
						// Each bar has 50 segments, cyan for the value and grey for the rest; a
						// fire rate of 0.1 gives 50 - 10 = 40 cyan segments, and the clamp keeps
						// at least 1.
						int stat = Mathf.Clamp(((int)(50f - 100f * amm.weaponToPreview.characteristics.fireRate)),1,50);
						GUILayout.BeginVertical();
						GUILayout.Space(5);
						GUILayout.BeginHorizontal();
						{
						
							GUI.color = Color.cyan;
						
							for(int i = 0; i < stat; i++)
							{
								GUILayout.Label(statBar,GUI.skin.GetStyle("Stats") ,GUILayout.Width(3), GUILayout.Height(10));
							}
						
							GUI.color = Color.grey;
						
							for(int i = 0; i < 50 - stat; i++)
							{
								GUILayout.Label(statBar,GUI.skin.GetStyle("Stats") ,GUILayout.Width(3), GUILayout.Height(10));
							}
						}
						GUILayout.EndHorizontal();
						GUILayout.EndVertical();
						GUILayout.EndHorizontal();
						
						GUILayout.Space(2);
						GUILayout.BeginHorizontal();
						GUI.color = ColorHelper.SelrilioOrange;
						GUILayout.Label("Recoil:",GUILayout.Width(100));
						// Recoil is scaled by 10, so a recoil of 2.5 fills 25 segments; values of
						// 5 or more fill the whole bar.
						stat = Mathf.Clamp(((int)(10 * amm.weaponToPreview.characteristics.recoil)),1,50);
						GUILayout.BeginVertical();
						GUILayout.Space(5);
						GUILayout.BeginHorizontal();
						{
						
							GUI.color = Color.cyan;
						
							for(int i = 0; i < stat; i++)
							{
								GUILayout.Label(statBar,GUI.skin.GetStyle("Stats") ,GUILayout.Width(3), GUILayout.Height(10));
							}
						
							GUI.color = Color.grey;
						
							for(int i = 0; i < 50 - stat; i++)
							{
								GUILayout.Label(statBar,GUI.skin.GetStyle("Stats") ,GUILayout.Width(3), GUILayout.Height(10));
							}
						}
						GUILayout.EndHorizontal();
						GUILayout.EndVertical();
						GUILayout.EndHorizontal();
						
						GUILayout.Space(2);
						GUI.color = ColorHelper.SelrilioOrange;
						GUILayout.BeginHorizontal();
						GUILayout.Label("Bullet Spread:",GUILayout.Width(100));
						int spread = Mathf.Clamp(((int)(10 * amm.weaponToPreview.characteristics.bulletSpread)),1,50);
						GUILayout.BeginVertical();
						GUILayout.Space(5);
						GUILayout.BeginHorizontal();
						{
						
							GUI.color = Color.cyan;
						
							for(int i = 0; i < spread; i++)
							{
								GUILayout.Label(statBar,GUI.skin.GetStyle("Stats") ,GUILayout.Width(3), GUILayout.Height(10));
							}
						
							GUI.color = Color.grey;
						
							for(int i = 0; i < 50 - spread; i++)
							{
								GUILayout.Label(statBar,GUI.skin.GetStyle("Stats") ,GUILayout.Width(3), GUILayout.Height(10));
							}
						}
						GUILayout.EndHorizontal();
						GUILayout.EndVertical();
						GUILayout.EndHorizontal();
						GUILayout.EndVertical();
						
					}
					
					GUILayout.BeginVertical();
					
					GUILayout.BeginHorizontal();
					GUI.color = ColorHelper.SelrilioOrange;
					// With positive spread the damage fields are labelled per body part; otherwise
					// head and torso damage are shown as highest damage and explosion radius.
					if(amm.weaponToPreview.characteristics.bulletSpread > 0)
					{
						GUILayout.Label("Head Damage: ",GUILayout.Width(90));
					}else{
						GUILayout.Label("Highest Damage: ",GUILayout.Width(110));
					}
					GUI.color = Color.cyan;
					GUILayout.Label("" + amm.weaponToPreview.damage.head);
					GUILayout.EndHorizontal();
					GUILayout.Space(2);
					
					GUILayout.BeginHorizontal();
					GUI.color = ColorHelper.SelrilioOrange;
					
					if(amm.weaponToPreview.characteristics.bulletSpread > 0)
					{
						GUILayout.Label("Torso Damage: ",GUILayout.Width(90));
					}else{
						GUILayout.Label("Explosion Radius: ",GUILayout.Width(110));
					}
					
					GUI.color = Color.cyan;
					GUILayout.Label("" + amm.weaponToPreview.damage.torso);
					GUILayout.EndHorizontal();
					
					if(amm.weaponToPreview.characteristics.bulletSpread > 0)
					{
						GUILayout.Space(2);
						
						GUILayout.BeginHorizontal();
						GUI.color = ColorHelper.SelrilioOrange;
						GUILayout.Label("Limbs Damage: ",GUILayout.Width(90));
						GUI.color = Color.cyan;
						GUILayout.Label("" + amm.weaponToPreview.damage.limbs);
						GUILayout.EndHorizontal();
					}
					
					GUILayout.EndVertical();
					GUILayout.EndHorizontal();
				}
				
				GUILayout.EndScrollView();
			}else{
				GUILayout.BeginHorizontal();
				// The preview image is drawn at the texture size divided by 1.21.
				GUILayout.Label(nanocompressorPreview, GUILayout.Width(nanocompressorPreview.width / 1.21f), GUILayout.Height(nanocompressorPreview.height / 1.21f));
				GUILayout.BeginVertical();
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("Nanocompressors");
				GUILayout.Space(5);
				GUI.color = Color.white;
				GUILayout.Label("Upgraded nanocompressors increase suit \nmovement capabilities in battle.");
				
				GUILayout.Space(15);
				
				GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Movement speed: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("+ 10%");
				GUILayout.EndHorizontal();
				GUILayout.Space(5);
				
				GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Energy regeneration: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("+ 15%");
				GUILayout.EndHorizontal();
				GUILayout.Space(5);
				
				GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Fall damage: ");
				GUI.color = ColorHelper.SelrilioRed;
				GUILayout.Label("No");
				GUILayout.EndHorizontal();
				GUILayout.Space(5);
				
				GUILayout.BeginHorizontal();
				GUI.color = Color.white;
				GUILayout.Label("Portable Shield: ");
				GUI.color = ColorHelper.SelrilioGreen;
				GUILayout.Label("Yes");
				GUILayout.EndHorizontal();
				GUILayout.Space(5);
				
				GUI.color = Color.white;
				// The key hint appears only for a logged-in user whose rental string is present
				// and not all zeros.
				if(loggedIn && amm.validTillString != string.Empty && amm.validTillString != "0 days 0 hours 0 minutes")
				{
					GUILayout.Label("Press '" + im.inputKey[18].ToString() + "' in game to replace knife with shield");
				}
				GUI.enabled = true;
				GUILayout.Space(15);
				
				
				if(!loggedIn)
				{
					GUI.color = ColorHelper.SelrilioRed;
					GUILayout.Label("Please login to upgrade", GUI.skin.GetStyle("labelStyle3"),GUILayout.Width(300), GUILayout.Height(50));
				}else
				{
					// The all-zero rental string is shown in red and any other value in green.
					if(amm.validTillString == "0 days 0 hours 0 minutes")
					{
						GUI.color = ColorHelper.SelrilioRed;
					}else{
						GUI.color = ColorHelper.SelrilioGreen;
					}
					GUILayout.Label(amm.validTillString, GUI.skin.GetStyle("labelStyle3"),GUILayout.Width(300), GUILayout.Height(50));
					GUILayout.Space(15);
					// Disabling here blocks the day buttons and the purchase button while a
					// purchase is in progress.
					if(amm.purchasingItem)
					{
						GUI.enabled = false;
					}else{
						GUI.enabled = true;
					}
					
					GUILayout.BeginHorizontal();
					{
						GUI.color = Color.white;
						if(GUILayout.Button("- DAY", GUILayout.Width(65), GUILayout.Height(30)))
						{
							// The day count does not go below 0.
							if(amm.daysToRent > 0)
							amm.daysToRent--;
						}
						GUILayout.Space(15);
						GUI.color = ColorHelper.SelrilioGreen;
						GUILayout.Label(amm.daysToRent.ToString(), GUI.skin.GetStyle("labelStyle3"),GUILayout.Width(75), GUILayout.Height(30));
						
						GUILayout.Space(15);
						
						// "+ DAY" is disabled when one more day would cost more than the player
						// has: with a rent cost of 50 and cash 120, two days already chosen gives
						// 150 > 120, while one day gives 100 and stays enabled.
						if(am.usrData.cashInt == 0 || amm.daysToRent * amm.rentCost + amm.rentCost > am.usrData.cashInt)
						{
							GUI.enabled = false;
						}
						
						GUI.color = Color.white;
						if(GUILayout.Button("+ DAY", GUILayout.Width(65), GUILayout.Height(30)))
						{
							amm.daysToRent++;
						}
						// Restores the enabled state after the cash check so the purchase button
						// depends only on purchasingItem.
						if(amm.purchasingItem)
						{
							GUI.enabled = false;
						}else{
							GUI.enabled = true;
						}
					}
					GUILayout.EndHorizontal();
					GUILayout.Space(15);
					// Shows the total cost, days times rent cost, as the amount that will be
					// deducted.
					GUILayout.Label("- " + (amm.daysToRent * amm.rentCost).ToString() + " cash", GUILayout.Width(135), GUILayout.Height(30));
					
					// The purchase button appears only when at least one day is chosen, and sends
					// that day count with the user's hash.
					if(amm.daysToRent > 0)
					{
						if(SpaceDScript.DoButton(new Rect(765,505,200,55), "PURCHASE" ))
						{
							amm.ReadWriteArmoryPublic("Upgrade",(am.hash), amm.daysToRent);
						}
					}
					GUI.enabled = true;
				}
				
				GUILayout.EndVertical();
				
				GUILayout.EndHorizontal();
			}
			
			GUILayout.EndVertical();
		
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// Returns to the main button list by clearing four flags; displayName is not cleared here,
	/// since the profile window closes itself through SAVE.
	/// </summary>
	void GoToMainMenu()
	{
		lobby   = false;
		options = false;
		armory  = false;
		about = false;
		audio.PlayOneShot(clickSound);
	}
	
	
}
