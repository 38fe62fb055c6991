/*
 * Drives one client's in-match heads-up display from state held by sibling components. Start
 * caches those components and builds the display slots: twelve chat lines, six kill-feed entries
 * and five info lines, cloned under mainHUD. It also hides the overlays. FixedUpdate then polls
 * that state every physics step, toggling or rewriting GUIText and GUITexture elements, and writes
 * most labels twice, once to the main text and once to its drop shadow. Changed timestamps on the
 * chat, kill-feed and info sources restart coroutines that restyle and animate the slots, while
 * OnGUI draws the radar, team counts and extra weapon icons and opens chat on key presses.
 * Hitmark, AssignWeapon and RemovePickItem let other code flash the hit marker and show or clear
 * the pickup prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerGUI : MonoBehaviour {
	public  Transform mainHUD;
	public  GUITextField whoUKilled;
	public  GUITextField inventoryMenuInfo;
	public  GUITextField respawnTimer;
	public  GUITextField chatInfo;
	public  GUITextField roundTime;
	public 	GUITextField blueScore;
	public 	GUITextField redScore;
	public 	GUITextField armoryMenuInfo;
	public 	GameObject weaponInfo;
	public 	GUITextField reserveAmmo;
	public  GUITextField totalAmmo;
	public  GUITexture weaponIcon;
	public 	GUITextField totalHP;
	public 	GUITextField totalEnergy;
	public 	GUITexture hpLine;
	public 	GUITexture energyLine;
	public  GUITexture normalScope;
	public  Texture radar;
	public  Texture suicideIcon;
	public  Texture headsotIcon;
	public  Texture vehicleGun;
	public  Texture fireIcon;
	public 	Texture vehicleImpact;
	public  GameObject coinIcon;
	public  GUITextField coinCounter;
	public 	GUITextField enterVehicle;
	public  GUITextField showXP;


	// Chat system
	public  GUITextField chatMessage;
	/// <summary>
	/// Twelve chat slots filled by Start; index 0 is chatMessage itself and is the only slot whose
	/// alpha follows its message's fadeValue in UpdateChat.
	/// </summary>
	GUITextField[] allMessages;

	// WhoKillWho system
	public	WKWMessage wkwMessage;
	
	// Info messages system
	public GUITextField infoMessage;
	/// <summary>
	/// Five info-line slots; index 0 is infoMessage and indices 1 to 4 are clones stacked 20 px
	/// higher each.
	/// </summary>
	GUITextField[] ims;

	// vehicle HUD
	public 		GameObject vehicleHUDRoot;	
	public 		GUITextField speedometer;
	public 		GUITextField vehicleHP;
	GUITexture vehicleIcon;

	// weapon pick item
	public 	GUITextField weaponToPick;
	public 	GUITexture weaponToPickPreview;

	// Spectator note
	public GUITextField spectatorNote;
	
	// Nuke mode
	public GUITexture nukeIcon;
	public GUITextField nukeTime;

	/// <summary>
	/// Tint applied to everything OnGUI draws, then reset to white at its end so later GUI code is
	/// not dimmed.
	/// </summary>
	Color playerHUDColor = new Color(1f,1f,1f,0.65f);
	RoomMultiplayerMenu rmm;
	MultiplayerChat mc;
	[HideInInspector]
	public WhoKilledWho wkw;
	RadarSystem rs;
	[HideInInspector]
	public BuyMenu bm;
	[HideInInspector]
	public PlayerDamage playerDamage;
	[HideInInspector]
	public VariableHolder variableHolder;
	/// <summary>
	/// Screen rectangle for the radar backdrop; the alive counters at x 217 sit inside its right
	/// part.
	/// </summary>
	Rect radarRect = new Rect(20,25,242,208);

	Rect redPlayerLeftRect = new Rect(217,25,180,30);
	Rect bluePlayerLeftRect = new Rect(217,45,180,30);

	public 	GUITexture hitMark;
	public  AudioSource hitMarkAudio;
	public  AudioSource hitMarkAudio2;
	/// <summary>
	/// Chooses which of the two hit sounds plays next; it flips between 0 and 1 on each Hitmark
	/// call.
	/// </summary>
	int hitMarkIndex;
	/// <summary>
	/// Remaining hit-marker fade; Hitmark sets it to 2, and HitMarkCoroutine clamps it into 0..1
	/// and counts it down.
	/// </summary>
	float hitMarkFade;
	/// <summary>
	/// False while HitMarkCoroutine runs, so repeated hits only refresh hitMarkFade instead of
	/// starting another coroutine.
	/// </summary>
	bool canHitMark = true;

	public CrosshairParts crosshair;

	/// <summary>
	/// Last timestamps seen from the chat, kill-feed and info sources; a mismatch in FixedUpdate is
	/// what triggers a slot refresh.
	/// </summary>
	private float previousTimeStamp, wkwTimestamp, infoTimestamp;

	private string chatInfoText;

	private string inventoryInfo;
	private string respawnString;

	/// <summary>
	/// Bar colours shared by the HP and energy lines, all at the same 0.65 alpha as playerHUDColor.
	/// </summary>
	Color normalHP = new Color(1f,1f,1f, 0.65f);
	Color yellowHP = new Color(ColorHelper.SelrilioYellow.r, ColorHelper.SelrilioYellow.g, ColorHelper.SelrilioYellow.b, 0.65f);
	Color redHP = new Color(ColorHelper.SelrilioRed.r, ColorHelper.SelrilioRed.g, ColorHelper.SelrilioRed.b, 0.65f);

	private int displayMinutes;
	private float roundedRestSeconds;
	private int displaySeconds;
	/// <summary>
	/// Vehicle HP as displayed; FixedUpdate never lets it drop below 1.
	/// </summary>
	float displayHP = 1;

	private string niceTime;
	private string composeInfoText;
	bool showCrosshair;


	/// <summary>
	/// Must run before FixedUpdate and OnGUI, which use the cached components and slot arrays
	/// unchecked.
	/// </summary>
	void Start () {
		rmm = gameObject.GetComponent<RoomMultiplayerMenu>();
		mc = gameObject.GetComponent<MultiplayerChat>();
		wkw = gameObject.GetComponent<WhoKilledWho>();
		rs = gameObject.GetComponent<RadarSystem>();
		bm = gameObject.GetComponent<BuyMenu>();

		mainHUD.position = Vector3.zero;
		mainHUD.rotation = Quaternion.identity;	

		// Who Kill Who Setup
		whoUKilled.main.gameObject.SetActive(false);

		// Each clone takes its shadow from its first child, so the chatMessage template must carry
		// a GUIText on child 0.
		allMessages = new GUITextField[12];
		allMessages[0] = new GUITextField(chatMessage.main, chatMessage.shadow);
		allMessages[0].main.gameObject.SetActive(false);
		// Gives the slot its own material copy, so the colour and alpha UpdateChat sets affect
		// only this line.
		allMessages[0].main.material = Instantiate(allMessages[0].main.material) as Material;
		allMessages[0].shadow.material = Instantiate(allMessages[0].shadow.material) as Material;

		for(int i = 1; i < 12; i++) {		
			GUIText tmpMsg = Instantiate(chatMessage.main) as GUIText;			
			tmpMsg.transform.parent = mainHUD;
			allMessages[i] = new GUITextField(tmpMsg, tmpMsg.transform.GetChild(0).GetComponent<GUIText>());
			// Stacks clones 25 px apart; slot 3, for example, starts 75 px above the template.
			allMessages[i].main.pixelOffset = new Vector2(allMessages[i].main.pixelOffset.x, allMessages[i].main.pixelOffset.y + (i * 25));
			allMessages[i].shadow.pixelOffset = new Vector2(allMessages[i].shadow.pixelOffset.x, allMessages[i].shadow.pixelOffset.y + (i * 25));
			allMessages[i].main.material = Instantiate(allMessages[i].main.material) as Material;
			allMessages[i].shadow.material = Instantiate(allMessages[i].shadow.material) as Material;			
			allMessages[i].main.gameObject.SetActive(false);
		}

		// Setup WKW
		wkws = new WKWMessage[6];
		wkws[0] = wkwMessage;
		for(int i = 1; i < 6; i++) {		
			GameObject tmpWkws = Instantiate(wkwMessage.gameObject) as GameObject;			
			tmpWkws.transform.parent = mainHUD;
			WKWMessage lWkws = tmpWkws.GetComponent<WKWMessage>();
			// Moves each clone down by 20 + 26·i, so slot 1 sits 46 units and slot 5 sits 150
			// units below the template.
			lWkws.MoveVertically(-(20+(i * 26)));
			wkws[i] = lWkws;
		}
		

		normalScope.transform.position = new Vector3(0,0,-30);
		normalScope.gameObject.SetActive(false);


		// Setup Infomessages
	
		ims = new GUITextField[5];
		ims[0] = infoMessage;
		// Set on the template before cloning, so every info clone inherits the 20 pt size.
		infoMessage.main.fontSize = 20;
		infoMessage.shadow.fontSize = 20;

		for(int i = 1; i < 5; i++) {		
			GUIText tmpIMS = Instantiate(infoMessage.main) as GUIText;			
			tmpIMS.transform.parent = mainHUD;
			ims[i] = new GUITextField(tmpIMS, tmpIMS.transform.GetChild(0).GetComponent<GUIText>());
			ims[i].main.pixelOffset = new Vector2(ims[i].main.pixelOffset.x, ims[i].main.pixelOffset.y + (i * 20));
			ims[i].shadow.pixelOffset = new Vector2(ims[i].shadow.pixelOffset.x, ims[i].shadow.pixelOffset.y + (i * 20));
			ims[i].main.gameObject.SetActive(false);
		}

		// Needs a child named VehicleIcon under vehicleHUDRoot; FixedUpdate checks the result
		// before using it.
		vehicleIcon = vehicleHUDRoot.transform.Find("VehicleIcon").guiTexture;

		hitMark.color = new Color(0,0,0,0);

		// Starting with the inverse of the current option makes the first frame that shows a
		// crosshair see a change and apply the dot or cross style.
		previousDotStatus = !rmm.os.crosshairDot;

		hitMarkAudio.priority = 35;
		hitMarkAudio2.priority = 35;
		hitMarkAudio.volume = 1;
		hitMarkAudio2.volume = 1;

		// The blood overlay and the four hit-direction arrows start fully transparent, and
		// FixedUpdate raises their alpha only while playerDamage reports damage.
		bloodyScreen.color = new Color(1, 1, 1, 0);

		hitDetectors.up.color = new Color(1, 1, 1, 0);
		hitDetectors.down.color = new Color(1, 1, 1, 0);
		hitDetectors.left.color = new Color(1, 1, 1, 0);
		hitDetectors.right.color = new Color(1, 1, 1, 0);

	}
	
	/// <summary>
	/// Runs every physics step and always writes the timer, the scores and the coin counter,
	/// whether or not the player is alive. The other sections only toggle an element when its
	/// active state really differs, which avoids needless SetActive calls.
	/// </summary>
	void FixedUpdate() {

		if(rmm.Player && variableHolder) {
			// take care of HUD
			if(variableHolder.showCrosshair) {
				// Eases the crosshair gap toward its target; with a 0.02 s step each call closes
				// 20 percent of the gap (Time.deltaTime inside FixedUpdate is the fixed step).
				distance = Mathf.Lerp(distance, variableHolder.crosshairDistance, Time.deltaTime * 10);
			}

			// The scope overlay needs both flags on the player; a missing player or VariableHolder
			// always hides it.
			if(variableHolder.sniperScope && variableHolder.controlObjects.Scope) {

				if(variableHolder.currentSniperScope) {
					if(normalScope.texture != variableHolder.currentSniperScope) {
						normalScope.texture = variableHolder.currentSniperScope;
					}
				}
				if(!normalScope.gameObject.activeSelf) {
					normalScope.gameObject.SetActive(true);
				}
			}
			else {
				if(normalScope.gameObject.activeSelf) {
					normalScope.gameObject.SetActive(false);
				}
			}
		}
		else {
			if(normalScope.gameObject.activeSelf) {
				normalScope.gameObject.SetActive(false);
			}
		}

		// Priority runs free spectator first, then spectating a player, and only then hiding the
		// note.
		if(rmm.Spectator) {
			spectatorNote.main.text = "Flying Spectator Mode";
			spectatorNote.shadow.text = "Flying Spectator Mode";
			if(!spectatorNote.main.gameObject.activeSelf) {
				spectatorNote.main.gameObject.SetActive(true);
			}
		}
		else {
			if(rmm.spectatePlayer) {
				if(rmm.playerCurrentlySpectating) {				
					if(rmm.GameMode == "Elimination") {
						spectatorNote.main.text = "You will respawn next round | ";
						spectatorNote.shadow.text = "You will respawn next round | ";
					}
					else {
						spectatorNote.main.text = string.Empty;
						spectatorNote.shadow.text = string.Empty;
					}
					spectatorNote.main.text += "Currently spectating '"+rmm.playerCurrentlySpectating.name+"'";
					spectatorNote.shadow.text += "Currently spectating '"+rmm.playerCurrentlySpectating.name+"'";
				}
				else {
					spectatorNote.main.text = "No player to spectate. Press '"+rmm.im.inputKey[0].ToString()+"' or '"+rmm.im.inputKey[1].ToString()+"' to switch";
					spectatorNote.shadow.text = "No player to spectate. Press '"+rmm.im.inputKey[0].ToString()+"' or '"+rmm.im.inputKey[1].ToString()+"' to switch";
				}
				if(!spectatorNote.main.gameObject.activeSelf) {
					spectatorNote.main.gameObject.SetActive(true);
				}
			}
			else {
				// Kept visible during nuke mode because the nuke block below reuses this note for
				// the living player.
				if(spectatorNote.main.gameObject.activeSelf && !rmm.nukeMode) {
					spectatorNote.main.gameObject.SetActive(false);
				}
			}
		}

		if(rmm.nukeMode) {
			if(!nukeIcon.gameObject.activeSelf) {
				nukeIcon.gameObject.SetActive(true);
			}
			// Shows the remaining nuke time (nukeDelay minus timeBeforeNuke) through FormatTime as
			// minutes:seconds:hundredths.
			nukeTime.main.text = FormatTime(rmm.nukeDelay - rmm.timeBeforeNuke);
			nukeTime.shadow.text = nukeTime.main.text;

			// Player
			if(rmm.Player) {
				if(!spectatorNote.main.gameObject.activeSelf) {
					spectatorNote.main.gameObject.SetActive(true);
				}
				spectatorNote.main.text = "Hide At Armory Spot";
				spectatorNote.shadow.text = "Hide At Armory Spot";
			}
			
		}
		else {
			if(nukeIcon.gameObject.activeSelf) {
				nukeIcon.gameObject.SetActive(false);
			}
		}

		// While neither chat mode is open, shows the hint; an [H] prefix marks that chat is hidden
		// by the option.
		if(!mc.isChatting && !mc.teamChat) {
			chatInfoText = rmm.os.hideChat ? "<color="+ColorHelper.SelrilioRedHexColor+">[H]</color> " : string.Empty;
			chatInfoText += "Press <color="+ColorHelper.SelrilioYellowHexColor+">'"+rmm.im.inputKey[11].ToString()+"'</color> or <color="+ColorHelper.SelrilioYellowHexColor+">'"+rmm.im.inputKey[12].ToString()+"'</color> to chat";
			chatInfo.main.text = chatInfoText;
			chatInfo.shadow.text = chatInfoText;
			if(!chatInfo.main.gameObject.activeSelf) {
				chatInfo.main.gameObject.SetActive(true);
			}
		}
		else {
			chatInfo.main.gameObject.SetActive(false);
		}

		if(!rmm.Player) {				
			inventoryInfo = "Press <color="+ColorHelper.SelrilioYellowHexColor+">'"+rmm.im.inputKey[18].ToString()+"'</color> to change weapon";
			inventoryMenuInfo.main.text = inventoryInfo;
			inventoryMenuInfo.shadow.text = inventoryInfo;
			inventoryMenuInfo.main.gameObject.SetActive(true);

			// A dead player sees the respawn countdown only while spawnDelay is set; Elimination
			// shows "Waiting" instead of a respawn promise.
			if(rmm.spawnDelay) {
				if(rmm.GameMode == "Elimination") {
					respawnString = "Waiting ";
				}
				else {
					respawnString = "You will respawn in ";
				}
				respawnString += "<color="+ColorHelper.SelrilioYellowHexColor+">"+rmm.timer.ToString()+"</color> seconds";
				respawnTimer.main.text = respawnString;
				respawnTimer.shadow.text = respawnString;
				respawnTimer.main.gameObject.SetActive(true);
			}
			else {
				if(respawnTimer.main.gameObject.activeSelf) {
					respawnTimer.main.gameObject.SetActive(false);
				}
			}
		}
		else {
			if(inventoryMenuInfo.main.gameObject.activeSelf) {
				inventoryMenuInfo.main.gameObject.SetActive(false);
			}
			if(respawnTimer.main.gameObject.activeSelf) {
				respawnTimer.main.gameObject.SetActive(false);
			}
		}

		if(!roundTime.main.gameObject.activeSelf) {
			roundTime.main.gameObject.SetActive(true);
		}

		if(!blueScore.main.gameObject.activeSelf) {
			blueScore.main.gameObject.SetActive(true);
		}

		if(!redScore.main.gameObject.activeSelf) {
			redScore.main.gameObject.SetActive(true);
		}

		// Round time		
		roundedRestSeconds = Mathf.CeilToInt(rmm.restSeconds);
		displaySeconds = Mathf.FloorToInt(roundedRestSeconds % 60);
		// Minutes wrap at 60 and hours are not shown, so 3662 s displays as "01:02".
		displayMinutes = Mathf.FloorToInt(roundedRestSeconds / 60 % 60);
		niceTime = string.Format("{0:00}:{1:00}", displayMinutes, displaySeconds);

		roundTime.main.text = niceTime;
		roundTime.shadow.text = niceTime;

		// Team score
		
		redScore.main.text = rmm.redTeamScore.ToString();
		redScore.shadow.text = rmm.redTeamScore.ToString();

		blueScore.main.text = rmm.blueTeamScore.ToString();
		blueScore.shadow.text = rmm.blueTeamScore.ToString();


		// The coin text is the difference between ColorHelper.cnst and bm.cc, not a stored count.
		coinCounter.main.text = (ColorHelper.cnst - bm.cc).ToString();
		coinCounter.shadow.text = (ColorHelper.cnst - bm.cc).ToString();

		if(!coinIcon.activeSelf) {
			coinIcon.SetActive(true);
		}

		if(rmm.Player && variableHolder && playerDamage) {

			// Player HUD
			if(!variableHolder.areWeDriver) {
				// reserve ammo
				if(variableHolder.controlObjects.reserveAmmo != -375) {
					reserveAmmo.main.text = variableHolder.controlObjects.reserveAmmo.ToString();
					reserveAmmo.shadow.text = reserveAmmo.main.text;
	
					totalAmmo.main.text = variableHolder.controlObjects.ammoCounter.ToString();
					totalAmmo.shadow.text = totalAmmo.main.text;
				}
				else {
					totalAmmo.shadow.text = totalAmmo.main.text = reserveAmmo.shadow.text = reserveAmmo.main.text = "--";
				}
					
				// variableHolder.wp indexes miniWeaponList directly, so it must be a valid index
				// there.
				weaponIcon.texture = rmm.amm.miniWeaponList[variableHolder.wp].icon;

				if(weaponIcon.texture) {
					// Raises the icon by half its height using integer division; a 33 px tall icon
					// gets y = 51.5 + 16 = 67.5.
					weaponIcon.pixelInset = new Rect(-221, 51.5f+weaponIcon.texture.height/2, weaponIcon.texture.width, weaponIcon.texture.height);
				}
				if(!weaponInfo.activeSelf) {
					weaponInfo.SetActive(true);
				}

				// deactivate vehicle HUD
				if(vehicleHUDRoot.activeSelf) {
					vehicleHUDRoot.SetActive(false);
				}

				// HP
				totalHP.main.text = ((int)playerDamage.eeddf).ToString();
				totalHP.shadow.text = ((int)playerDamage.eeddf).ToString();

				// Thresholds are strict: 51 stays normal, 50 turns yellow, 25 turns red; the
				// energy bar below uses the same cut-offs.
				if(playerDamage.eeddf > 50) {
					hpLine.color = normalHP;
				}
				else if(playerDamage.eeddf > 25) {
					hpLine.color = yellowHP;
				}
				else {
					hpLine.color = redHP;
				}

				// The bar is 1.5 px per point, so 100 gives 150 px and 0 gives an empty bar.
				hpLine.pixelInset = new Rect(-215, 39, playerDamage.eeddf*1.5f, 7);
				// HP END

				// Energy
				totalEnergy.main.text = ((int)variableHolder.energy).ToString();
				totalEnergy.shadow.text = ((int)variableHolder.energy).ToString();

				if(variableHolder.energy > 50) {
					energyLine.color = normalHP;
				}
				else if(variableHolder.energy > 25) {
					energyLine.color = yellowHP;
				}
				else {
					energyLine.color = redHP;
				}

				energyLine.pixelInset = new Rect(-215, 104, variableHolder.energy*1.5f, 7);
				// Energy End
			}
			// Vehicle HUD
			else {
				
				if(!vehicleHUDRoot.activeSelf) {
					vehicleHUDRoot.SetActive(true);
				}
				if(weaponInfo.activeSelf) {
					weaponInfo.SetActive(false);
				}
				// Speedometer

				speedometer.main.text = variableHolder.vehicleSpeed.ToString();
				speedometer.shadow.text = variableHolder.vehicleSpeed.ToString();

				// Clamps the shown value so anything at or below 1 (0.5, or -3) displays as 1.
				if(variableHolder.vehicleHP > 1) {
					displayHP = variableHolder.vehicleHP;
				}
				else {
					displayHP = 1;
				}

				vehicleHP.main.text = displayHP.ToString();
				vehicleHP.shadow.text = displayHP.ToString();

				if(vehicleIcon && variableHolder.vehicleIcon) {
					vehicleIcon.texture = variableHolder.vehicleIcon;
				}
			}

			// Bloody screen and hit direction
			if(playerDamage.fadeValueB > 0 || (playerDamage.fadeValueB == 0 && bloodyScreen.color.a != 0)) {
				bloodyScreen.color = new Color(1, 0, 0, playerDamage.fadeValueB/10);

				hitDetectors.up.color = new Color(1, 1, 1, 0.65f*playerDamage.upFade);
				hitDetectors.down.color = new Color(1, 1, 1, 0.65f*playerDamage.downFade);
				hitDetectors.left.color = new Color(1, 1, 1, 0.65f*playerDamage.leftFade);
				hitDetectors.right.color = new Color(1, 1, 1, 0.65f*playerDamage.rightFade);
			}
		}
		else {
			if(weaponInfo.activeSelf) {
				weaponInfo.SetActive(false);
			}
			if(vehicleHUDRoot.activeSelf) {
				vehicleHUDRoot.SetActive(false);
			}
			// Bloody screen without this condition would always keep updating and this makes specing slow
			if(bloodyScreen.color.a > 0) {
				bloodyScreen.color = new Color(1, 1, 1, 0);

				hitDetectors.up.color = new Color(1, 1, 1, 0);
				hitDetectors.down.color = new Color(1, 1, 1, 0);
				hitDetectors.left.color = new Color(1, 1, 1, 0);
				hitDetectors.right.color = new Color(1, 1, 1, 0);
			}
		}

		// WhoKillsXP
		if(wkw.scoreToShow != string.Empty && wkw.fadeValue > 0) {
			if(!showXP.main.gameObject.activeSelf) {
				showXP.main.gameObject.SetActive(true);
			}
			showXP.main.color = new Color(1,1,1,wkw.fadeValue);
			showXP.shadow.color = new Color(1,1,1,wkw.fadeValue);
			// Size shrinks with the fade: 1.0 gives 35 pt, 0.5 gives 20 pt, near 0 gives 5 pt.
			showXP.main.fontSize = (int)(30*wkw.fadeValue)+5;
			showXP.shadow.fontSize = (int)(30*wkw.fadeValue)+5;
			showXP.main.text = wkw.scoreToShow;
			showXP.shadow.text = wkw.scoreToShow;
			showXP.main.pixelOffset = new Vector2(0, Screen.height/4);
			showXP.shadow.pixelOffset = new Vector2(1, showXP.main.pixelOffset.y - 1);
		}
		else {
			if(showXP.main.gameObject.activeSelf) {
				showXP.main.gameObject.SetActive(false);
			}
		}

		// Chat System
		if(rmm.os.previousChat != rmm.os.hideChat) {
			rmm.os.previousChat = rmm.os.hideChat;
			mc.timestamp += Time.deltaTime;
		}

		// UpdateChat runs only when the chat timestamp moves; restarting it drops any slide still
		// in progress.
		if(previousTimeStamp != mc.timestamp) {
			previousTimeStamp = mc.timestamp;
			StopCoroutine("UpdateChat");
			StartCoroutine("UpdateChat");
		}

		// WhoKillWho System
		if(wkwTimestamp != wkw.timestamp) {
			wkwTimestamp = wkw.timestamp;
			StopCoroutine("UpdateWKW");
			StartCoroutine(UpdateWKW());
		}

		// Armory spot info notice		
		if(rmm.weConnected && !rmm.isPaused) {
			if(rmm.teamName != "Spectator" && !rmm.bm.blockDisplay) {
				composeInfoText = "Press ´<color="+ColorHelper.SelrilioYellowHexColor+">"+rmm.im.inputKey[9].ToString()+"</color>´ to enter/leave Armory Spot";
				armoryMenuInfo.main.text = composeInfoText;
				armoryMenuInfo.shadow.text = composeInfoText;
				if(!armoryMenuInfo.main.gameObject.activeSelf) {
				armoryMenuInfo.main.gameObject.SetActive(true);
				}
			}
			else {
				if(armoryMenuInfo.main.gameObject.activeSelf) {
					armoryMenuInfo.main.gameObject.SetActive(false);
				}
			}
		}
		else {
			if(armoryMenuInfo.main.gameObject.activeSelf) {
				armoryMenuInfo.main.gameObject.SetActive(false);
			}
		}


		// Info Messages System
		if(infoTimestamp != wkw.infoTimestamp) {
			if(wkwInfoUpdateDone == true) {
				StopCoroutine("UpdateInfoMessages");
				StartCoroutine(UpdateInfoMessages(infoTimestamp < wkw.infoTimestamp ? true : false));
			}
			infoTimestamp = wkw.infoTimestamp;
		}

		
		if(!rmm.Player) {
			if(weaponToPick.main.gameObject.activeSelf) {
				weaponToPick.main.gameObject.SetActive(false);
			}
			if(weaponToPickPreview.gameObject.activeSelf) {
				weaponToPickPreview.gameObject.SetActive(false);
			}

			if(enterVehicle.main.gameObject.activeSelf) {
				enterVehicle.main.gameObject.SetActive(false);
			}
		}
		else {
			if(variableHolder.nullPickItem) {
				if(weaponToPick.main.gameObject.activeSelf) {
					weaponToPick.main.gameObject.SetActive(false);
				}
				if(weaponToPickPreview.gameObject.activeSelf) {
					weaponToPickPreview.gameObject.SetActive(false);
				}
			}
			else {
				if(!weaponToPick.main.gameObject.activeSelf) {
					weaponToPick.main.gameObject.SetActive(true);
				}
				if(!weaponToPickPreview.gameObject.activeSelf) {
					weaponToPickPreview.gameObject.SetActive(true);
				}
			}

			if(variableHolder.enterVehicle) {
				if(!enterVehicle.main.gameObject.activeSelf) {
					// Text is composed only when the prompt is first shown, so a key rebound while
					// it stays visible is not reflected until it reappears.
					composeInfoText = "Press ´<color="+ColorHelper.SelrilioYellowHexColor+">"+rmm.im.inputKey[(int)InputKeys.Interact].ToString()+"</color>´ to enter/leave Vehicle";
					enterVehicle.main.gameObject.SetActive(true);
					enterVehicle.main.text = composeInfoText;
					enterVehicle.shadow.text = composeInfoText;
				}
			}
			else {
				if(enterVehicle.main.gameObject.activeSelf) {
					enterVehicle.main.gameObject.SetActive(false);
				}
			}
		}

		// No crosshair while the player's parent is tagged "Car"; an unparented player passes the
		// tag check.
		showCrosshair = rmm.Player && variableHolder && variableHolder.showCrosshair && (variableHolder.transform.parent == null || !variableHolder.transform.parent.CompareTag("Car")) ? true : false;	
		
		if(showCrosshair) {			
			// Only acts when the dot option changes; the dot uses hitMark as a white marker and
			// hides the four-bar crosshair, otherwise the bars show and hitMark waits transparent
			// in red.
			if(previousDotStatus != rmm.os.crosshairDot) {
				previousDotStatus = rmm.os.crosshairDot;
				if(previousDotStatus) {
					hitMark.color = Color.white;
					if(crosshair.root.activeSelf) {
						crosshair.root.SetActive(false);
					}
				}
				else {
					hitMark.color = new Color(1, 0, 0, 0);	
					if(!crosshair.root.activeSelf) {
						crosshair.root.SetActive(true);
					}
				}
			}						
		}
		else {
			if(hitMark.color.a != 0) {
				hitMark.color = new Color(1, 0, 0, 0);	
			}
			if(crosshair.root.activeSelf) {
				crosshair.root.SetActive(false);
			}
			// Re-arming to the inverse means the style is applied again when the crosshair next
			// appears.
			previousDotStatus = !rmm.os.crosshairDot;
		}


		
		// Bars sit distance px from centre; at 40 the up bar spans y 40 to 49 and the down bar
		// spans -49 to -40.
		if(crosshair.root.activeSelf) {
			crosshair.up.pixelInset = new Rect(-1,distance,2,9);
			crosshair.down.pixelInset = new Rect(-1,-9-distance,2,9);
			crosshair.left.pixelInset = new Rect(-9-distance,-1,9,2);
			crosshair.right.pixelInset = new Rect(distance,-1,9,2);
		}
	}

	bool previousDotStatus;

	/// <summary>
	/// Immediate-mode drawing; the chat keys are read here from Event.current rather than Input,
	/// and only while no chat mode is open.
	/// </summary>
	void OnGUI() {
		GUI.skin = rmm.guiSkin;

		if(mc.isChatting || mc.teamChat) {
			mc.ChatGUI();
		}

		if(!mc.isChatting && !mc.teamChat) {
			// The key at index 11 opens all chat and index 12 opens team chat; the two flags are
			// set so only one mode is on.
			if(Event.current.type == EventType.KeyDown && Event.current.keyCode == rmm.im.inputKey[11]) {
				mc.isChatting = true;
				mc.teamChat = false;
				StartCoroutine("ClearChat");
			}
			if(Event.current.type == EventType.KeyDown && Event.current.keyCode == rmm.im.inputKey[12]) {
				mc.teamChat = true;
				mc.isChatting = false;
				StartCoroutine("ClearChat");
			}
		}

		GUI.color = playerHUDColor;
		
		// The radar follows the living player if present, else the free spectator, and the red and
		// blue alive counts are drawn beside it.
		if(rmm.Player || rmm.Spectator) {
			// draw radar
			GUI.DrawTexture( radarRect, radar );
			if(rmm.Player) {
				rs.player = rmm.Player.transform;
			}
			else if(rmm.Spectator) {
				rs.player = rmm.Spectator.transform;
			}
			rs.DrawMainGUI();
			
			SpaceDScript.DoLabel(redPlayerLeftRect,"R: "+rmm.redTeamAlive.ToString());
			SpaceDScript.DoLabel(bluePlayerLeftRect,"B: "+rmm.blueTeamAlive.ToString());
						
		}

		if(rmm.Player && variableHolder && variableHolder.additionalWeaponIcon) {
			// draw grenades
			for(int i = 0; i < variableHolder.specialIteams; i++) {
				GUI.DrawTexture(new Rect(Screen.width-20-(variableHolder.additionalWeaponIcon.width*(i+1)),Screen.height-160, variableHolder.additionalWeaponIcon.width,variableHolder.additionalWeaponIcon.height), variableHolder.additionalWeaponIcon);
			}
		}
		GUI.color = Color.white;
	}

	/// <summary>
	/// After 0.02 s, empties the input line and advances mc.timestamp, which makes FixedUpdate
	/// restart UpdateChat with the chat open.
	/// </summary>
	IEnumerator ClearChat() {
		yield return new WaitForSeconds(0.02f);
		mc.chatInput = string.Empty;				
		mc.timestamp += Time.time;
	}
	
	/// <summary>
	/// Phase one styles and shows or hides each slot once; phase two slides slots each frame until
	/// every message has reached its resting height.
	/// </summary>
	private IEnumerator UpdateChat() {
		List<MultiplayerChat.ChatData> loopMessages = new List<MultiplayerChat.ChatData>();
		if(mc.messages.Count > 0) {
			for(int i = 0; i < allMessages.Length; i++) {
				if(i < mc.messages.Count) {
					// Name colour: team blue or red map to their hex values, pure white to
					// "#FFFFFF", and any other colour falls back to "white"; the later checks win.
					string hexColor = "white";

					if(mc.messages[i].color == ColorHelper.SelrilioBlue) {
						hexColor = ColorHelper.SelrilioBlueHexColor;
					}
					if(mc.messages[i].color == ColorHelper.SelrilioRed) {
						hexColor = ColorHelper.SelrilioRedHexColor;
					}
					if(mc.messages[i].color == Color.white) {
						hexColor = "#FFFFFF";
					}
					
					string messageType = string.Empty;
					if(mc.messages[i].messageType != string.Empty) {
						messageType = mc.messages[i].messageType+" ";
					}

					string composedMessage = "<color="+ColorHelper.SelrilioYellowHexColor+">"+messageType+"</color><color="+hexColor+">"+mc.messages[i].name +"</color> "+ mc.messages[i].text;
					allMessages[i].main.text = composedMessage;
					allMessages[i].shadow.text = composedMessage;
				
					// last message is differently tweened -> he is called "main"
					if(i > 0) {
						allMessages[i].main.material.color = new Color(0.95f, 0.95f, 0.95f, 1);
						allMessages[i].shadow.material.color = Color.black;
					}
				
					// A slot is visible when chat isn't hidden (or a chat mode is open) and the
					// message still has time left, or a chat mode is open.
					if(!rmm.os.hideChat || mc.isChatting || mc.teamChat) {
						if(mc.messages[i].timer > 0 || mc.isChatting || mc.teamChat) {
							allMessages[i].main.gameObject.SetActive(true);
						}
						else {
							allMessages[i].main.gameObject.SetActive(false);
						}
					}
					else {
						allMessages[i].main.gameObject.SetActive(false);
					}
				}
			}

			// Ends once every message has been recorded as settled; fadeValue is not changed here,
			// so progress depends on whatever advances it.
			while(loopMessages.Count < mc.messages.Count) {
				for(int i = 0; i < allMessages.Length; i++) {

					if(i < mc.messages.Count) {				
						
						// Slot i settles at fadeValue i+1-0.01; its y is 30 + fadeValue·25, so
						// slot 2 rests near 104.75 px.
						if(mc.messages[i].fadeValue < (i+1 - 0.01f)) {							
							allMessages[i].main.pixelOffset = new Vector2(20, 30+mc.messages[i].fadeValue*25);
							allMessages[i].shadow.pixelOffset = new Vector2(allMessages[i].main.pixelOffset.x+1, allMessages[i].main.pixelOffset.y-1);
							if(i==0) {
								allMessages[0].main.material.color = new Color(0.95f, 0.95f, 0.95f, mc.messages[0].fadeValue);
								allMessages[0].shadow.material.color = new Color(0f, 0f, 0f, mc.messages[0].fadeValue);
							}
						}
						else {
							if(!loopMessages.Contains(mc.messages[i])) {
								loopMessages.Add(mc.messages[i]);
							}
						}
					}
				}
				yield return null;
			}		
		}
	}

	WKWMessage[] wkws;
	Texture headshot;
	Texture weapon;
	public GUITexture bloodyScreen;

	public HitDetectors hitDetectors;

	/// <summary>
	/// Rewrites all six entries in one pass: entries with data are shown and filled, surplus slots
	/// are hidden.
	/// </summary>
	private IEnumerator UpdateWKW() {
		for(int i = 0; i < wkws.Length; i++) {
			if(i < wkw.whoKillWho.Count) {
				headshot = null;
				weapon = null;

				// killType packs the icons: y of 1 adds the headshot icon, x of 0 or more indexes
				// the weapon icon, and x of -4 puts the suicide icon in the headshot place.
				if(wkw.whoKillWho[i].killType.y == 1) {
					headshot = headsotIcon;
				}

				if(wkw.whoKillWho[i].killType.x >= 0) {
					weapon = rmm.amm.miniWeaponList[(int)wkw.whoKillWho[i].killType.x].icon;
				}

				if(wkw.whoKillWho[i].killType.x == -4) {
					headshot = suicideIcon;
				}
								
				// Requests a fade-in for a slot that was hidden, and always for the last slot.
				bool tmpFade = !wkws[i].gameObject.activeSelf || i == (wkws.Length-1);
				wkws[i].gameObject.SetActive(true);
				

				wkws[i].SetupMessage(wkw.whoKillWho[i].killer,
									 weapon,
									 headshot,
									 wkw.whoKillWho[i].middleText,
									 wkw.whoKillWho[i].killed,
									 wkw.whoKillWho[i].color,
									 wkw.whoKillWho[i].colorKilled,
									 tmpFade
									);		
			}
			else {
				wkws[i].gameObject.SetActive(false);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Current crosshair gap in pixels, eased in FixedUpdate toward crosshairDistance.
	/// </summary>
	float distance = 40;

	/// <summary>
	/// Position of the info-line slide from 0 to 1; -1 until the first slide runs.
	/// </summary>
	float slideProgress = -1;

	/// <summary>
	/// Guards FixedUpdate from starting a second UpdateInfoMessages while one is running.
	/// </summary>
	bool wkwInfoUpdateDone = true;
	/// <summary>
	/// Fills slots from the newest entry of wkw.xpd downward, slot 0 getting the last item, and
	/// hides slots beyond the list.
	/// </summary>
	private IEnumerator UpdateInfoMessages(bool update) {

		wkwInfoUpdateDone = false;

		if(update) {
			slideProgress = 0;
			// slideProgress eases toward 1.1 and is clamped to 1, so the loop ends once it reaches 1
			// instead of creeping toward 1 forever.
			while(slideProgress < 1) {
				slideProgress = Mathf.Lerp(slideProgress, 1.1f, Time.deltaTime * 8);
				slideProgress = Mathf.Clamp(slideProgress, 0f, 1f);

				int tmpXPD = wkw.xpd.Count - 1;

				for(int i = 0; i < ims.Length; i++) {				
					if(tmpXPD >= 0) {
						ims[i].main.text = wkw.xpd[tmpXPD].text;
						ims[i].shadow.text = wkw.xpd[tmpXPD].text;						
	
						if(wkw.xpd[tmpXPD].regular == 1) {
							ims[i].main.color = ColorHelper.SelrilioYellow;
						}
						else {
							ims[i].main.color = Color.white;
						}
					
						// Slot i moves from y 213 + 20i up to 233 + 20i as slideProgress goes from
						// 0 to 1.
						ims[i].main.pixelOffset = new Vector2(-23, 213+(i*20)+20*slideProgress);	
						ims[i].shadow.pixelOffset = new Vector2(ims[i].main.pixelOffset.x+1, ims[i].main.pixelOffset.y-1);						
						ims[i].main.gameObject.SetActive(true);
	
						tmpXPD--;
					}
					else {
						ims[i].main.gameObject.SetActive(false);
					}
				}

				yield return null;
			}
		}
		else {
			// Without a slide, only hides slots beyond the list count, leaving the text of the
			// rest as it was.
			int tmpXPD = wkw.xpd.Count - 1;

			for(int i = 0; i < ims.Length; i++) {	
					if(tmpXPD >= 0) {
						tmpXPD--;
					}
					else {
						ims[i].main.gameObject.SetActive(false);
					}
			}
		
			yield return null;
		}
		wkwInfoUpdateDone = true;
	}
	/// <summary>
	/// Shows the pickup prompt with the interact key and the weapon's preview centred by half its
	/// width at y 220.
	/// </summary>
	public void AssignWeapon(string weaponName) {
		string compose = "Press <color='yellow'>'"+rmm.im.inputKey[(int)InputKeys.Interact].ToString()+"'</color> to pick <color='yellow'>'"+weaponName+"'</color>";
		weaponToPick.main.gameObject.SetActive(true);
		weaponToPick.main.text = compose;
		weaponToPick.shadow.text = compose;
		weaponToPickPreview.gameObject.SetActive(true);
		weaponToPickPreview.texture = GetWeaponImage(weaponName);
		weaponToPickPreview.pixelInset = new Rect(-1*(weaponToPickPreview.texture.width/2), 220, weaponToPickPreview.texture.width, weaponToPickPreview.texture.height);
	}

	public void RemovePickItem() {
		weaponToPick.main.gameObject.SetActive(false);
		weaponToPickPreview.gameObject.SetActive(false);
	}

	/// <summary>
	/// Searches primary, then secondary, then additional weapons, returning the first icon whose
	/// name matches exactly, or null when none does.
	/// </summary>
	Texture GetWeaponImage(string weaponName) {
		foreach(ArmoryMainMenu.Weapon wp in rmm.amm.primaryWeapons) {
			if(wp.name == weaponName) {
				return wp.icon;
			}
		}		

		foreach(ArmoryMainMenu.Weapon wp in rmm.amm.secondaryWeapons) {
			if(wp.name == weaponName) {
				return wp.icon;
			}
		}		

		foreach(ArmoryMainMenu.Weapon wp in rmm.amm.additionalWeapons) {
			if(wp.name == weaponName) {
				return wp.icon;
			}
		}		

		return null;
	}

    /// <summary>
    /// Truncates to whole seconds for minutes and seconds and takes hundredths from the fraction;
    /// 75.5 gives "01:15:50".
    /// </summary>
    string FormatTime(float time)
    {
        int intTime = (int)time;
        int minutes = intTime / 60;
        int seconds = intTime % 60;
     
		float fraction = time * 100;
		fraction = (fraction % 100);
         
        string timeText = string.Format("{0:00}:{1:00}:{2:00}", minutes, seconds, fraction);
     
        return timeText;
    }

	/// <summary>
	/// Pairs a label with its drop shadow; most writes in this class set the text on both.
	/// </summary>
	[System.Serializable]
	public class GUITextField {
		public GUIText main;
		public GUIText shadow;

		public GUITextField(GUIText m, GUIText s) {
			main = m;
			shadow = s;
		}
	}

	/// <summary>
	/// The four crosshair bars under one root that FixedUpdate shows, hides and spaces.
	/// </summary>
	[System.Serializable]
	public class CrosshairParts {
		public GameObject root;
		public GUITexture up;
		public GUITexture down;
		public GUITexture left;
		public GUITexture right;
	}

	/// <summary>
	/// Hit-direction arrows whose alpha FixedUpdate sets to 0.65 times the matching fade from
	/// playerDamage.
	/// </summary>
	[System.Serializable]
	public class HitDetectors {
		public GUITexture up;
		public GUITexture down;
		public GUITexture left;
		public GUITexture right;
	}

	/// <summary>
	/// Restarts one of two audio sources in turn, so a fresh hit never cuts off the sound still
	/// playing on the other.
	/// </summary>
	public void Hitmark() {
		if(hitMarkIndex == 0) {
			hitMarkAudio.Stop();
			hitMarkAudio.Play();
			hitMarkIndex = 1;
		}
		else {
			hitMarkAudio2.Stop();
			hitMarkAudio2.Play();
			hitMarkIndex = 0;
		}
		hitMarkFade = 2;
		if(canHitMark) {
			StartCoroutine("HitMarkCoroutine");
		}
	}

	IEnumerator HitMarkCoroutine() {
		canHitMark = false;
		while(hitMarkFade > 0) {
			hitMarkFade -= Time.deltaTime;
			// The clamp turns the initial 2 into 1, so the marker starts at full strength and
			// fades over about one second; a repeat hit resets it.
			hitMarkFade = Mathf.Clamp(hitMarkFade, 0, 1);			
			if(rmm.os.crosshairDot) {
				hitMark.color = new Color(1, 1-hitMarkFade, 1-hitMarkFade, 1);
			}
			else {
				hitMark.color = new Color(1, 0, 0, hitMarkFade);
			}
			yield return null;
		}
		canHitMark = true;
	}
}
