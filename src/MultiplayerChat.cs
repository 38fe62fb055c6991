/*
 * Runs the in-game text chat over Photon: ChatGUI draws the input line and sends on Return,
 * SendChat builds a prefixed, filtered message and broadcasts it by RPC, and SendChatMessage on
 * every client filters it by game mode and team before AddMessage stores it. Update ages the
 * visible messages, drives their fade positions, trims the list and blocks the InputManager while
 * typing. At round end ShowFinalScreen picks one random message of the round and broadcasts it as
 * the message of the round. Awake must run first, since it sets the static SP instance that
 * AddMessage and Update rely on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;

public class MultiplayerChat : Photon.MonoBehaviour
{

	[HideInInspector]
	public GUISkin guiSKin;
	/// <summary>
	/// Static instance set in Awake; AddMessage is static and writes through it.
	/// </summary>
	public static MultiplayerChat SP;
	[HideInInspector]
	public bool isChatting;
	[HideInInspector]
	public bool teamChat;
	/// <summary>
	/// Its name is set to "True" or "False" every frame, so other code can read the typing state
	/// from the tagged object.
	/// </summary>
	GameObject isChattingObject;
	private string temp;
	InputManager im;
	RoomMultiplayerMenu rmm;
	[HideInInspector]
	public ChatData messageOfRound;
	[HideInInspector]
	public float fadeValue;
	FinalScreen fs;

	[HideInInspector]
	public float timestamp;
	/// <summary>
	/// Visible messages, newest at index 0; Update keeps at most 12.
	/// </summary>
	public List<ChatData> messages = new List<ChatData>();
	[HideInInspector]
	public List<ChatData> AllMessages = new List<ChatData>();
	[HideInInspector]
	public string chatInput = string.Empty;
	string sayString = "Say:";

	[System.Serializable]
	public class ChatData
	{
		public string messageType;
		public string name;
		public string text;
		public Color color;
		/// <summary>
		/// Seconds left before expiry; once it drops below -0.1 Update pins it at -20 to mark it as
		/// expired.
		/// </summary>
		public float timer;
		/// <summary>
		/// Eased by Update toward the message's list position plus one.
		/// </summary>
		public float fadeValue;

		public ChatData(string type, string sender, string message, Color messageColor, float time, float fade)
			: base()
		{
			messageType = type;
			name = sender;
			text = message;
			color = messageColor;
			timer = time;
			fadeValue = fade;
		}
	}

	void Awake()
	{

		SP = this;
		this.isChatting = false;
		teamChat = false;
		GameObject owner = gameObject;
		im = owner.GetComponent<InputManager>();
		rmm = owner.GetComponent<RoomMultiplayerMenu>();
		isChattingObject = GameObject.FindWithTag("isTyping");
		fs = owner.GetComponent<FinalScreen>();
		fs.mc = this;
		fs.enabled = false;

	}

	void Update()
	{
		// If both modes are on, normal chat wins.
		if (this.isChatting && teamChat)
		{
			teamChat = false;
		}
		if (rmm.gameStatus == "Play" && fs && fs.enabled)
		{
			fs.enabled = false;
		}
		if(this.isChatting || teamChat)
		{
			isChattingObject.name = "True";
			im.block = true;
		}
		else 
		{
			isChattingObject.name = "False";
			if(im.block)
			{
				im.block = false;
			}
		}

		if (messages.Count > 0)
		{
			for (var i = 0; (i < messages.Count); i++)
			{
				ChatData cData = messages[i];
				// With 30 s to start, a message reaches the -20 sentinel about 30.1 s after
				// arrival; checking for -20 makes the timestamp bump happen only once.
				if (cData.timer > -0.1f)
				{
					cData.timer -= Time.deltaTime;
				}
				else 
				{
					if(cData.timer != (-20f))
					{
						cData.timer = -20f;
						MultiplayerChat.SP.timestamp = (MultiplayerChat.SP.timestamp + Time.time);
					}
				}
				// The target is the list position plus one, so after a new message is inserted at
				// 0 the older ones ease up one slot each.
				if (cData.fadeValue < (0 + (i + 1)) - 0.01f)
				{
					cData.fadeValue = Mathf.Lerp(cData.fadeValue, (0 + (i + 1)), Time.deltaTime * 8f);
				}
				messages[i] = new ChatData(cData.messageType, cData.name, cData.text, cData.color, cData.timer, cData.fadeValue);
			}
		}
		// The oldest entry is at the end; only one is removed per frame.
		if (messages.Count > 12)
		{
			messages.RemoveAt(messages.Count - 1);
			MultiplayerChat.SP.timestamp = (MultiplayerChat.SP.timestamp + Time.time);
		}
		if(nextTimeChat > 0f)
		{
			nextTimeChat -= Time.deltaTime;
		}
		if(spammerTime > 0f)
		{
			spammerTime -= Time.deltaTime;
		}
	}
	/// <summary>
	/// Adds 1.5 per sent message and decays by 1 per second; if it exceeds 2.15, sending is locked
	/// for 5 s.
	/// </summary>
	public float spammerTime;
	public float nextTimeChat;
	public void ChatGUI()
	{
		GUI.skin = guiSKin;
		// Return sends in whichever mode is active, then both modes end and focus is released.
		if ((Event.current.type == EventType.KeyDown) && (Event.current.keyCode == KeyCode.Return))
		{
			if (this.isChatting)
			{
				SendChat(false);
			}
			if (teamChat)
			{
				SendChat(true);
			}
			this.isChatting = false;
			teamChat = false;
			GUI.FocusControl(string.Empty);
			MultiplayerChat.SP.timestamp = (MultiplayerChat.SP.timestamp + Time.time);
			// Clears both flags again about 0.01 s later.
			base.StartCoroutine(this.SendChatConfirm());
		}
		GUI.SetNextControlName("ChatField");
		GUI.color = Color.yellow;
		if (this.isChatting)
		{
			this.sayString = "Say:";
		}
		if (teamChat)
		{
			this.sayString = "[TEAM] Say:";
		}
		SpaceDScript.DoLabelStyle3(new Rect(20f, (((float)Screen.height) - 42), 150f, 30f), this.sayString);
		// During the lockout the text field is replaced by a countdown, so nothing can be typed.
		if (nextTimeChat > 0.15f)
		{
			GUI.color = ColorHelper.SelrilioOrange;
			GUI.Label(new Rect((20f + GUI.skin.GetStyle("labelStyle3").CalcSize(new GUIContent(this.sayString)).x + 5f), (((float)Screen.height) - 38), 400f, 27f), "Please wait " + nextTimeChat.ToString("F2") + " to send new message", GUI.skin.GetStyle("box"));
		}
		
		else
			{
				GUI.color = Color.white;
				// Placed 5 px right of the prompt's measured width; input is capped at 60
				// characters.
				chatInput = GUI.TextField(new Rect((20f + GUI.skin.GetStyle("labelStyle3").CalcSize(new GUIContent(this.sayString)).x + 5f), (((float)Screen.height) - 37), 400f, 27f), chatInput, 60, GUI.skin.GetStyle("box"));
			}
		GUI.FocusControl("ChatField");
	}

	IEnumerator SendChatConfirm()
	{
		yield return new WaitForSeconds(0.01f);
		this.isChatting = false;
		teamChat = false;
	}

	void SendChat(bool team)
	{
		string teamName;
		string name;
		name = PhotonNetwork.player.name;
		teamName = (string)PhotonNetwork.player.customProperties["TeamName"];
		// Input made only of spaces is dropped and stays in the field.
		if (this.chatInput.Replace(" ", string.Empty) != string.Empty)
		{
			string mType;
			// A set Player means the sender is alive; otherwise the Spectator team gets
			// [SPECTATOR] and anyone else [DEAD].
			if (rmm.Player)
			{
				if(team){mType = "[TEAM]";}
				else{mType = string.Empty;}
			}
			else if ((string)PhotonNetwork.player.customProperties["TeamName"] == "Spectator")
			{
				if(team){mType = "[SPECTATOR]-[TEAM]";}
				else{mType = "[SPECTATOR]";}
			}

			else
			{
				if(team){mType = "[DEAD]-[TEAM]";}
				else{mType = "[DEAD]";}
			}

			string text = this.chatInput;
			// A typed "<b>" is sent as "< b>".
			text = text.Replace("<", "< ");
			text = text.Replace("\n", string.Empty);
			text = CensoreChat(text);
			// PhotonTargets.All includes the sender, so the local copy also arrives through
			// SendChatMessage.
			base.photonView.RPC("SendChatMessage", PhotonTargets.All, mType, text, name, teamName, team);
			this.chatInput = string.Empty;
			// Example: a second message 0.5 s after the first gives 1.5 - 0.5 + 1.5 = 2.5 > 2.15,
			// so the lock starts; any send within 0.85 s of the last one does this.
			spammerTime += 1.5f;
			if(spammerTime > 2.15f)
			{
				nextTimeChat = 5f;
			}
		}
	}

	[RPC]
	void SendChatMessage(string messageType, string text, string name, string team, bool isTeam)
	{
		// In Elimination, a player who is still alive does not see messages from dead players or
		// spectators.
		if(rmm.GameMode == "Elimination")
		{
			if(rmm.previousPlayerStatus == "Alive")
			{
				if(messageType.StartsWith("[DEAD") || messageType.StartsWith("[SPEC"))
				{
					return;
				}
			}
		}
		Color clr = Color.white;
		if(team == "RedTeam")
		{
			clr = ColorHelper.SelrilioRed;
		}
		if(team == "BlueTeam")
		{
			clr = ColorHelper.SelrilioBlue;
		}
		if(team == "Spectator")
		{
			clr = Color.white;
		}
		// Team messages are kept only when the sender's team equals the local player's TeamName.
		if(isTeam)
		{
			if(team == (string)PhotonNetwork.player.customProperties["TeamName"])
			{
				AddMessage(messageType,name + ": ", text, clr);
			}
		}
		else
		{
			AddMessage(messageType,name + ": ", text, clr);
		}
	}

	public static void AddMessage(string messageType, string name, string text, Color color)
	{
		// A new message starts with a 30 s timer and a fade of 0 at the front of the visible list.
		MultiplayerChat.SP.messages.Insert(0, new ChatData(messageType, name, text + " ", color, 30f, 0f));
		SP.AllMessages.Add(new ChatData(messageType, name, text + " ", color, 30f, 0f));
		MultiplayerChat.SP.timestamp = (MultiplayerChat.SP.timestamp + Time.time);
	}

	public void ShowFinalScreen()
	{
		ChatData saveData;
		if(AllMessages.Count > 0)
		{
			// Random.Range with int arguments excludes the upper bound: any stored message can be picked.
			saveData = AllMessages[UnityEngine.Random.Range(0,AllMessages.Count)];
			// Clearing here starts the next round's history empty.
			AllMessages.Clear();
		}
		else
		{
			// Placeholder sent when nobody chatted this round.
			saveData = new ChatData(" - ", " - ", " - ", Color.white, 0f, 0f);
		}
		photonView.RPC("ShowFinalScreenOnline",PhotonTargets.All, saveData.messageType, saveData.text, saveData.name);
	}
	[RPC]
	void ShowFinalScreenOnline(string messageType, string text, string name)
	{
		fs.ShowFInalScreen();
		print("Define Message of Round/|/|/|/|/|/|/|/|/|/|");
		string senderName = string.Empty;
		// Removes every colon, both the ": " added in SendChatMessage and any in the player's
		// name.
		senderName = name.Replace(":",string.Empty);
		messageOfRound = new ChatData(messageType, senderName,text, Color.white, 0f, 0f);
		StartCoroutine(fadeIn());


		// Each record is copied only if the room has that property.
		if(PhotonNetwork.room.customProperties["HighestXP"] != null)
		{
			rmm.wkw.overallXP = (string[])PhotonNetwork.room.customProperties["HighestXP"];
		}
		if(PhotonNetwork.room.customProperties["HighestMultiKill"] != null)
		{
			rmm.wkw.overallMultiKIll = (string[])PhotonNetwork.room.customProperties["HighestMultiKill"];
		}

		if(PhotonNetwork.room.customProperties["HighestKillstreak"] != null)
		{
			rmm.wkw.overallKillstreak = (string[])PhotonNetwork.room.customProperties["HighestKillstreak"];
		}
	}


	IEnumerator fadeIn()
	{
		// Each frame closes 20 * deltaTime of the remaining gap to 1 and stops once it reaches
		// 0.999.
		while(fadeValue < 0.999f)
		{
			fadeValue = Mathf.Lerp(fadeValue, 1f, Time.deltaTime * 20f);
			yield return null;
		}
	}

	char censoreSymbol = '*';
/// <summary>
/// Lowercase entries matched against the lowercased message; some contain spaces or digits.
/// </summary>
string[] censoredWord = new string[]{"anal","anus","ass","ballsack","bastard","bitch","biatch","bich","blowjob","blow job","bollock",
		"boner","boob","bum","butt","buttplug","clitoris","cock","coon","crap","cunt","dick","dildo","fag","fuck",
		"f u c k", "homo","jerk","jizz","nigger","nigga","penis","piss","poop","prick","pube","pussy","queer","sex",
	"shit","s hit","sh1t","slut","tits","turd","twat","vagina","wank","whore","idiot","gay","rape","motherfucker","motherfuckers",
		"fucker","fuckers","dumb","stupid","fucking","motherfuker","bitchmade","gays"};


	/// <summary>
	/// Finds each listed word's first occurrence and masks it only when it stands as a whole word,
	/// judged by ASCII letters on either side; the masks are then applied to the original text,
	/// keeping its case elsewhere.
	/// </summary>
	private string CensoreChat(string t)
	{
		List<Vector2> censoredPositions = new List<Vector2>();
		string lowerText = t.ToLower();
		for (var i = 0; (i < censoredWord.Length); i++)
		{
			int index = lowerText.IndexOf(censoredWord[i]);
			int length = censoredWord[i].Length;
			if (index > -1)
			{
				// A message equal to the word itself skips all boundary checks and is fully
				// masked.
				if (length != lowerText.Length)
				{
					if (lowerText.StartsWith(censoredWord[i]) && !Regex.IsMatch(lowerText[length].ToString(), "[a-zA-Z]"))
					{
						censoredPositions.Add(new Vector2(index, (index + length)));
						continue;
					}
					// A word at the end is masked only if the character before it is not a letter;
					// index moves to that last occurrence, and index > 0 keeps the lookup at
					// index - 1 inside the string.
					if (lowerText.EndsWith(censoredWord[i]) && (index = lowerText.Length - length) > 0 && !Regex.IsMatch(lowerText[(index - 1)].ToString(), "[a-zA-Z]"))
					{
						censoredPositions.Add(new Vector2(index, (index + length)));
						continue;
					}
					// A word at either end that touches a letter is skipped entirely, so "class"
					// keeps "ass" and any later occurrence is not checked.
					if (lowerText.StartsWith(censoredWord[i]) || lowerText.EndsWith(censoredWord[i]))
					{
						continue;
					}
					// The earlier checks leave index above 0 and the word not at the end, so both
					// neighbours exist here.
					if (Regex.IsMatch(lowerText[(index - 1)].ToString(), "[a-zA-Z]"))
					{
						continue;
					}
					if (Regex.IsMatch(lowerText[(index + length)].ToString(), "[a-zA-Z]"))
					{
						continue;
					}
				}
				// Start inclusive and end exclusive, e.g. "you ass" yields (4, 7) and becomes "you
				// ***".
				censoredPositions.Add(new Vector2((float)index, (float)(index + length)));
			}
		}
		char[] textCharacters = t.ToCharArray();
		for (var j = 0; (j < censoredPositions.Count); j++)
		{

			for (int i = (int)censoredPositions[j].x; (i < (int)censoredPositions[j].y); i++)
			{
				textCharacters[i] = censoreSymbol;
			}
		}
		return new string(textCharacters);
	}



}
