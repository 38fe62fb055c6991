/*
 * Runs the kill feed, a short queue of XP and info messages, a multikill announcer, and the
 * per-match score strings kept for submission. Feed events go to every client through the
 * `networkAddMessage` RPC, and `Update` counts down the timers and removes rows that have expired.
 * A local kill flows through `AddKillNotification` to `AddXPRemote`, which updates the multikill
 * window, plays a clip and checks whether XP may be earned. It then starts `FadePoints`, which
 * works out the XP and calls `AddKill`, and after that `SetupGlobalStats` posts room-wide records.
 * `Start` needs `OptionsSetting`, `RoomMultiplayerMenu` and `InputManager` components on the same
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class WhoKilledWho : Photon.MonoBehaviour
{
	/// <summary>
	/// One kill-feed row. `killType.x` is a weapon index when it is 0 or more, and `killType.y` ==
	/// 1 marks a headshot. Plain messages use -999, suicide uses -4, and `FadePoints` treats -3 as
	/// an assist.
	/// </summary>
	public class WhoKillWho
	{
		public string killer;

		public string middleText;

		public string killed;

		public Color color;

		public Color colorKilled;

		public Vector2 killType;

		public float timer;

		public float fadeValue;

		public WhoKillWho(string killer, string middleText, string killed, Color color, Color colorKilled, Vector2 killType, float timer, float fadeValue)
		{
			this.killer = killer;
			this.middleText = middleText;
			this.killed = killed;
			this.color = color;
			this.colorKilled = colorKilled;
			this.killType = killType;
			this.timer = timer;
			this.fadeValue = fadeValue;
		}
	}

	/// <summary>
	/// `Update` counts `timer` down and sets `whoUKill` to null once it reaches 0.
	/// </summary>
	public class whoYouKilled
	{
		public string killed { get; set; }

		public float timer { get; set; }

		public whoYouKilled(string killed, float timer)
		{
			this.killed = killed;
			this.timer = timer;
		}
	}

	[System.Serializable]
	public class XPDisplay
	{
		public string text;
		public float timer;
		public float regular;

		public XPDisplay(string text, float timer, float regular)
		{
			this.text = text;
			this.timer = timer;
			this.regular = regular;
		}
	}

	[System.Serializable]
	public class WeaponStats
	{
		public int wid;

		public string killData;

		public string xpData;

		public WeaponStats(int id, string kd, string xd)
		{
			wid = id;
			killData = kd;
			xpData = xd;
		}
	}

	public AudioClip headShot;

	public AudioClip doubleKill;

	public AudioClip trippleKill;

	public AudioClip sittingDucks;

	public AudioClip aimBot;

	public AudioClip normal;

	public AudioClip unbelievable;

	public AudioSource audioSource;

	[HideInInspector]
	public float fadeValue;

	public WhoKilledWho.whoYouKilled whoUKill;

	[HideInInspector]
	public OptionsSetting os;

    [HideInInspector]
	public int totalXP;

    [HideInInspector]
	public int highestMultikill;

    [HideInInspector]
	public int highestKillstreak;

	/// <summary>
	/// These arrays mirror the room record shape {value, player, team}. The chained assignment in
	/// `Start` and `ClearAllData` makes all three fields refer to one array.
	/// </summary>
	[HideInInspector]
	public string[] overallXP;

	[HideInInspector]
	public string[] overallMultiKIll;

	[HideInInspector]
	public string[] overallKillstreak;

	public List<WhoKilledWho.WhoKillWho> whoKillWho = new List<WhoKilledWho.WhoKillWho>();

	[HideInInspector]
	public List<WhoKilledWho.XPDisplay> xpd = new List<WhoKilledWho.XPDisplay>();

	[HideInInspector]
	public float timestamp;

    [HideInInspector]
	public float infoTimestamp;

    [HideInInspector]
	public string inactive = string.Empty;

	private GameObject playerSpawner;

	private WhoKilledWho wkw;

	private RoomMultiplayerMenu rmm;

	private InputManager im;

	/// <summary>
	/// These are encoded strings: they are incremented with `AddKillstreak` and read with
	/// `ConvertFromStringToInt`.
	/// </summary>
	public string killsToSubmit;

	public string xpToSubmit;

	public string deathsToSubmit;

	public string killstreakToSubmit;

	/// <summary>
	/// Kills in the current life. `AddDeath` resets it to 0, while `killstreakToSubmit` keeps the
	/// best value reached.
	/// </summary>
	private string killstreak;

	/// <summary>
	/// Multikill window. Its Count is the number of kills in the window, and element 0 is a shared
	/// 4-second countdown restarted by each kill. Example: kills at t=0 and t=3 give Count 2, but a
	/// kill at t=5 after a kill at t=0 finds the list already cleared and gives Count 1.
	/// </summary>
	public List<float> killstreakChecker = new List<float>();

    public List<WeaponStats> wepStats;

	[HideInInspector]
	public float scoreTimestamp;

	[HideInInspector]
	public float previousScoreTimestamp;

	[HideInInspector]
	public GUIStyle xpStyle = new GUIStyle();

	[HideInInspector]
	public GUIStyle xpStyleShadow = new GUIStyle();

	[HideInInspector]
	public string scoreToShow = string.Empty;

	private int totalXPToDisplay;

	private void Start()
	{
		xpStyle.normal.textColor = Color.white;
		xpStyle.alignment = TextAnchor.MiddleCenter;
		xpStyleShadow.alignment = TextAnchor.MiddleCenter;
		os = base.gameObject.GetComponent<OptionsSetting>();
		rmm = base.gameObject.GetComponent<RoomMultiplayerMenu>();
		im = base.gameObject.GetComponent<InputManager>();
		overallXP = overallMultiKIll = overallKillstreak = new string[3] { "0", "None", "None" };
		ConnectedToRoom(PhotonNetwork.player.name);
		xpd.Add(new XPDisplay("Press 'Tab' to open game menu", 30f, 0f));
		xpd.Add(new XPDisplay("Press '" + im.inputKey[8].ToString() + "' to run faster", 30f, 0f));
		infoTimestamp += Time.time;
		string empty = string.Empty;
		killstreak = empty;
		deathsToSubmit = empty;
		xpToSubmit = empty;
		killsToSubmit = empty;
		killstreakToSubmit = empty;
	}

	private void Update()
	{
		if (whoKillWho.Count > 0)
		{
			for (int i = 0; i < whoKillWho.Count; i++)
			{
				WhoKillWho entry = this.whoKillWho[i];
				// Rows live while `timer` > -0.1. `fadeValue` eases toward the row's position i+1
				// and stops within 0.01, so rows slide up as older ones leave.
				if (entry.timer > -0.1f)
				{
					entry.timer -= Time.deltaTime;
					if (entry.fadeValue < (float)(i + 1) - 0.01f)
					{
						entry.fadeValue = Mathf.Lerp(entry.fadeValue, i + 1, Time.deltaTime * 4f);
					}
					this.whoKillWho[i] = new WhoKillWho(entry.killer, entry.middleText, entry.killed, entry.color, entry.colorKilled, entry.killType, entry.timer, entry.fadeValue);
				}
				else
				{
					this.whoKillWho.Remove(this.whoKillWho[i]);
					// Stepping i back makes the row that moved into slot i get processed this
					// frame.
					i--;
					timestamp += Time.time;
				}
			}
		}
		if (killstreakChecker.Count > 0)
		{
			if (killstreakChecker[0] > 0f)
			{
				killstreakChecker[0] -= Time.deltaTime;
			}
			else
			{
				killstreakChecker.Clear();
			}
		}
		if (xpd.Count > 0)
		{
			// Only one row is dropped per frame, so a burst of additions takes several frames to
			// trim back to 5.
			if (xpd.Count > 5)
			{
				xpd.RemoveAt(0);
				infoTimestamp += Time.time;
			}
			for (int j = 0; j < xpd.Count; j++)
			{
				if (xpd[j].timer > 0f)
				{
					XPDisplay value = xpd[j];
					value.timer -= Time.deltaTime;
					xpd[j] = new XPDisplay(value.text, value.timer, value.regular);
					continue;
				}
				xpd.Remove(xpd[j]);
				infoTimestamp -= Time.time;
			}
		}
		if (whoUKill != null)
		{
			WhoKilledWho.whoYouKilled whoYouKilled = whoUKill;
			whoYouKilled.timer -= Time.deltaTime;
			if (whoYouKilled.timer > 0f)
			{
				whoUKill = whoYouKilled;
			}
			else
			{
				whoUKill = null;
			}
		}
	}

	/// <summary>
	/// Broadcasts with the local player as killer, and their TeamName property picks the colours.
	/// The XP logic then runs locally only.
	/// </summary>
	public void AddKillNotification(string killed, Vector2 killType)
	{
		photonView.RPC("networkAddMessage", PhotonTargets.All, PhotonNetwork.playerName, killed, (string)PhotonNetwork.player.customProperties["TeamName"], string.Empty, false, killType);
		AddXPRemote(killType);
	}

	public void SwappedTeams(string team)
	{
		// The team name goes into the killed slot with middle text "joined". -999 with uncolor set
		// gives a white row.
		photonView.RPC("networkAddMessage", PhotonTargets.All, PhotonNetwork.playerName, team, (string)PhotonNetwork.player.customProperties["TeamName"], "joined", true, new Vector2(-999f, 0f));
	}

	private void ConnectedToRoom(string playerName)
	{
		photonView.RPC("networkAddMessage", PhotonTargets.All, playerName, string.Empty, string.Empty, "connected", true, new Vector2(-999f, 0f));
	}

	public void LeftRoomLocalMessage(string playerName)
	{
		// Called directly rather than through the RPC, so only this client shows the row.
		networkAddMessage(playerName, string.Empty, string.Empty, "left server", true, new Vector2(-999f, 0f));
	}

	public void Suicide(string player)
	{
		photonView.RPC("networkAddMessage", PhotonTargets.All, player, string.Empty, (string)PhotonNetwork.player.customProperties["TeamName"], string.Empty, false, new Vector2(-4f, 0f));
	}

	public void PickNewRambo(string playerName)
	{
		photonView.RPC("networkAddMessage", PhotonTargets.All, playerName, string.Empty, string.Empty, "is new Rambo", true, new Vector2(-999f, 0f));
	}

	[RPC]
	private void networkAddMessage(string killer, string killed, string team, string middleText, bool uncolor, Vector2 killType)
	{
		Color color = new Color();
		Color colorKilled = new Color();
		if (!uncolor)
		{
			if (team == "RedTeam")
			{
				color = ColorHelper.SelrilioRed;
				colorKilled = ColorHelper.SelrilioBlue;
			}
			if (team == "BlueTeam")
			{
				color = ColorHelper.SelrilioBlue;
				colorKilled = ColorHelper.SelrilioRed;
			}
		}
		else
		{
			color = Color.white;
			colorKilled = Color.white;
		}
		whoKillWho.Add(new WhoKillWho(killer, middleText, killed, color, colorKilled, killType, 30f, 0f));
		if (whoKillWho.Count > 6)
		{
			whoKillWho.RemoveAt(0);
		}
		timestamp += Time.time;
	}

	public void AddXPRemote(Vector2 killType)
	{
		bool add = false;
		scoreToShow = string.Empty;
		// Only weapon kills (x >= 0) feed the multikill window.
		if (killType.x >= 0f)
		{
			if (killstreakChecker.Count > 0)
			{
				killstreakChecker[0] = 4f;
				killstreakChecker.Add(4f);
			}
			else
			{
				killstreakChecker.Add(4f);
			}
			// Counts above 5 play "unbelievable". A single kill plays the headshot clip only if
			// the weapon's XPRequired >= 0, and a non-headshot plays the normal clip. Counts 2 to
			// 5 each have their own label.
			if (killstreakChecker.Count > 5)
			{
				audioSource.PlayOneShot(unbelievable, rmm.os.audioListenerVolume);
				scoreToShow = "UNBELIEVABLE";
			}
			else if (killstreakChecker.Count < 2)
			{
				if (killType.x >= 0f)
				{
					if (killType.y == 1f)
					{
						if (rmm.amm.miniWeaponList[(int)killType.x].XPRequired >= 0)
						{
							audioSource.PlayOneShot(headShot, rmm.os.audioListenerVolume);
							scoreToShow = "HEADSHOT";
						}
					}
					else
					{
						audioSource.PlayOneShot(normal, rmm.os.audioListenerVolume);
					}
				}
			}
			else
			{
				if (killstreakChecker.Count == 2)
				{
					audioSource.PlayOneShot(doubleKill, rmm.os.audioListenerVolume);
					scoreToShow = "DOUBLE KILL";
				}
				if (killstreakChecker.Count == 3)
				{
					audioSource.PlayOneShot(trippleKill, rmm.os.audioListenerVolume);
					scoreToShow = "TRIPLE KILL";
				}
				if (killstreakChecker.Count == 4)
				{
					audioSource.PlayOneShot(sittingDucks, rmm.os.audioListenerVolume);
					scoreToShow = "SITTING DUCKS";
				}
				if (killstreakChecker.Count == 5)
				{
					audioSource.PlayOneShot(aimBot, rmm.os.audioListenerVolume);
					scoreToShow = "AIMBOT";
				}
			}
		}
		// XP counts only with account rank data, more than 3 players in the room, and `inactive`
		// equal to "False". The inactive branch sets it back to "False", so a later kill can pass.
		if (rmm.am && rmm.am.usrData.rankData != string.Empty)
		{
			if (PhotonNetwork.room.playerCount > 3)
			{
				if (inactive == "False")
				{
					add = true;
				}
				else
				{
					xpd.Add(new XPDisplay("Can't gain XP from inactive player", 15f, 0f));
					inactive = "False";
				}
			}
			else
			{
				xpd.Add(new XPDisplay("Not enough players, no XP was gained", 15f, 0f));
			}
		}
		else
		{
			xpd.Add(new XPDisplay("Only registered users can gain XP", 15f, 0f));
		}
		infoTimestamp += Time.time;
		// This also cancels any running `FadePoints`. `totalXPToDisplay` is only zeroed when a
		// popup finishes, so interrupted popups add up: a 5 XP kill followed by a headshot shows
		// "+ 15" unless a label was set.
		StopAllCoroutines();
		StartCoroutine(FadePoints(killType, add));
		// `StartCoroutine` runs `FadePoints` up to its first yield straight away, so `AddKill` has
		// already raised `totalXP` for this kill by the time records are compared here.
		SetupGlobalStats();
	}

	private IEnumerator FadePoints(Vector2 killType, bool count)
	{
		int tmpXP = 0;
		string tmpDescription = string.Empty;
		// A weapon with XPRequired >= 0 gives 10 for a headshot and 5 otherwise. A negative
		// XPRequired gives its absolute value with the weapon's description. -3 gives 1, and other
		// negative values give 0. `totalXPToDisplay` grows even when `count` is false.
		if (killType.x >= 0f)
		{
			if (rmm.amm.miniWeaponList[(int)killType.x].XPRequired >= 0)
			{
				if (killType.y == 1f)
				{
					tmpXP = 10;
					tmpDescription = "Headshot";
				}
				else
				{
					tmpXP = 5;
					tmpDescription = "Normal Kill";
				}
			}
			else
			{
				tmpXP = Mathf.Abs(rmm.amm.miniWeaponList[(int)killType.x].XPRequired);
				tmpDescription = rmm.amm.miniWeaponList[(int)killType.x].description;
			}
			totalXPToDisplay += tmpXP;
			if (count)
			{
				xpd.Add(new XPDisplay(tmpDescription + " +" + tmpXP + "xp", 15f, 0f));
			}
		}
		else if (killType.x == -3f)
		{
			tmpXP = 1;
			totalXPToDisplay += tmpXP;
			if (count)
			{
				xpd.Add(new XPDisplay("Kill Assist +1xp", 15f, 0f));
			}
		}
		// `AddKill` receives x as the item, so only weapon kills raise the kill counters.
		AddKill((int)killType.x, tmpXP, count);
		if (scoreToShow == string.Empty)
		{
			scoreToShow = "+ " + totalXPToDisplay;
		}
		infoTimestamp += Time.time;
		// The popup scale starts at 5 and eases to about 1, holds for 2 seconds, then drops to
		// 0.5. At rate 47 `Mathf.Lerp` clamps t to 1 whenever deltaTime exceeds about 0.021, so it
		// snaps.
		fadeValue = 5f;
		while (fadeValue > 1.01f)
		{
			fadeValue = Mathf.Lerp(fadeValue, 1f, Time.deltaTime * 9f);
			yield return null;
		}
		yield return new WaitForSeconds(2f);
		while (fadeValue > 0.51f)
		{
			fadeValue = Mathf.Lerp(fadeValue, 0.5f, Time.deltaTime * 47f);
			yield return null;
		}
		totalXPToDisplay = 0;
		scoreToShow = string.Empty;
	}

	private void SetupGlobalStats()
	{
		Hashtable hashtable = new Hashtable();
		string playerName = PhotonNetwork.playerName;
		string key = "HighestXP";
		int value = totalXP;
		// Pass 0 checks HighestXP against `totalXP`, and pass 1 checks HighestMultiKill after
		// raising `highestMultikill` to the current window Count. Pass 2 checks HighestKillstreak
		// against `killstreakToSubmit`.
		for (int i = 0; i < 3; i++)
		{
			if (i == 1)
			{
				key = "HighestMultiKill";
				if (highestMultikill < killstreakChecker.Count)
				{
					highestMultikill = killstreakChecker.Count;
				}
				value = highestMultikill;
			}
			if (i == 2)
			{
				key = "HighestKillstreak";
				value = WM.UserScore.ConvertFromStringToInt(killstreakToSubmit);
			}
			// A key is written only if the room lacks it or the stored value is strictly lower.
			// Example: a stored "40" is replaced by 45 but not by 40.
			if (PhotonNetwork.room.customProperties[key] == null || int.Parse(((string[])PhotonNetwork.room.customProperties[key])[0]) < value)
			{
				hashtable.Add(key, new string[3]
				{
					value.ToString(),
					playerName,
					rmm.amm.OurTeam
				});
			}
		}
		if (hashtable.Count > 0)
		{
			rmm.AddRoomPropertiesToList(hashtable);
		}
	}

	public void ClearAllData()
	{
		totalXP = 0;
		highestMultikill = 0;
		highestKillstreak = 0;
		overallXP = overallMultiKIll = overallKillstreak = new string[3] { "0", "None", "None" };
		// Only the master client sets the three room record keys to null. Every client resets its
		// own local fields.
		if (PhotonNetwork.isMasterClient)
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add("HighestXP", null);
			hashtable.Add("HighestMultiKill", null);
			hashtable.Add("HighestKillstreak", null);
			rmm.AddRoomPropertiesToList(hashtable);
		}
	}

	public void AddKill(int item, int xp, bool count)
	{
		// Weapon kills raise the encoded kill and streak strings, both best-streak values and
		// `KillsDeaths.x`, and in TDM the team score. These properties must already exist with
		// Vector2 and int types.
		if (item >= 0)
		{
			killsToSubmit = WM.UserScore.AddKillstreak(killsToSubmit);
			killstreak = WM.UserScore.AddKillstreak(killstreak);
			int streak = WM.UserScore.ConvertFromStringToInt(killstreak);
			if (streak > WM.UserScore.ConvertFromStringToInt(killstreakToSubmit))
			{
				killstreakToSubmit = killstreak;
			}
			if (streak > highestKillstreak)
			{
				highestKillstreak = streak;
			}
			Hashtable hashtable = new Hashtable();
			hashtable.Add("KillsDeaths", (Vector2)PhotonNetwork.player.customProperties["KillsDeaths"] + new Vector2(1f, 0f));
			rmm.AddPlayerPropertiesToList(hashtable);
			if (rmm.GameMode == "TDM")
			{
				Hashtable hashtable2 = new Hashtable();
				if (rmm.teamName == "RedTeam")
				{
					hashtable2.Add("RedScore", (int)PhotonNetwork.room.customProperties["RedScore"] + 1);
				}
				if (rmm.teamName == "BlueTeam")
				{
					hashtable2.Add("BlueScore", (int)PhotonNetwork.room.customProperties["BlueScore"] + 1);
				}
				rmm.AddRoomPropertiesToList(hashtable2);
			}
		}
		// `count` decides only whether XP reaches the submitted and session totals.
		if (count)
		{
			int val = WM.UserScore.ConvertFromStringToInt(xpToSubmit);
			val += xp;
			xpToSubmit = WM.UserScore.ConvertFromIntToString(val);
			totalXP += xp;
		}
		if (item >= 0)
		{
			bool found = false;
			if (wepStats.Count > 0)
			{
				// Only the first entry with a matching weaponID is updated, because `found` blocks
				// any later duplicates. With no match, a new entry starts at 1 kill and xp, or 0
				// when not counted.
				for (int i = 0; i < wepStats.Count; i++)
				{
					if (!found && wepStats[i].wid == rmm.amm.miniWeaponList[item].weaponID)
					{
						wepStats[i].killData = WM.UserScore.AddKillstreak(wepStats[i].killData);
						if (count)
						{
							int val2 = WM.UserScore.ConvertFromStringToInt(wepStats[i].xpData);
							val2 += xp;
							wepStats[i].xpData = WM.UserScore.ConvertFromIntToString(val2);
						}
						found = true;
					}
				}
			}
			if (!found)
			{
				string xpData = WM.UserScore.ConvertFromIntToString(0);
				if (count)
				{
					xpData = WM.UserScore.ConvertFromIntToString(xp);
				}
				wepStats.Add(new WeaponStats(rmm.amm.miniWeaponList[item].weaponID, WM.UserScore.ConvertFromIntToString(1), xpData));
			}
		}
		scoreTimestamp += Time.deltaTime;
	}

	public void AddDeath()
	{
		deathsToSubmit = WM.UserScore.AddKillstreak(deathsToSubmit);
		ResetKillstreak();
		scoreTimestamp += Time.deltaTime;
	}

	public void ResetKillstreak()
	{
		// The reset message appears only when a streak above 1 is lost.
		if (WM.UserScore.ConvertFromStringToInt(killstreak) > 1)
		{
			xpd.Add(new XPDisplay("Killstreak was reset to 0", 15f, 0f));
			infoTimestamp += Time.deltaTime;
		}
		killstreak = WM.UserScore.ConvertFromIntToString(0);
	}
}
