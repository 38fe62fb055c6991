using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;

/// <summary>The main menu's jobs: armory, purchases, login, profile, options and key bindings.</summary>
public class MainMenuTests : IDisposable
{
	/// <summary>
	/// The process id in the file name keeps test processes running at the same time from sharing
	/// one account file; every test in this class rewrites it.
	/// </summary>
	static readonly string accounts = Path.Combine(Path.GetTempPath(), "game-tests-accounts-" + Environment.ProcessId + ".txt");
	/// <summary>
	/// xUnit builds a new instance for each test, so these hold the values from just before that
	/// test, and Dispose restores them.
	/// </summary>
	readonly string cookieBefore = Environment.GetEnvironmentVariable("GAME_COOKIE"), accountsBefore = Environment.GetEnvironmentVariable("GAME_ACCOUNTS");

	// The next tests get the page and accounts they had before.
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_COOKIE", cookieBefore);
		Environment.SetEnvironmentVariable("GAME_ACCOUNTS", accountsBefore);
	}

	// An account line of the web stand-in's file: hash, name, password, xp, kills, deaths, killstreak, rank, memberType, cash, owned, rentedUntil, clans, weaponStats.
	static string Account(string hash, string name, int cash, string clans, string owned = "")
	{
		// The fixed fields put the cash at index 9 and the owned list at index 10. For example,
		// Account("buyer", "Buyer", 2000, "") gives a line whose tenth field is "2000".
		return string.Join("\t", hash, name, "pw", "100", "10", "5", "3", "2", "Member", cash.ToString(), owned, "", clans, "");
	}

	static string[] Fields(string hash)
	{
		// The file is read again on every call, so it sees what the web actions have written.
		// First throws if no line has that hash.
		return File.ReadAllLines(accounts).Select(l => l.Split('\t')).First(f => f[0] == hash);
	}

	/// <summary>Writes the accounts, sets the page's cookie, starts behind the lock and waits for the menu and its login.</summary>
	static AccountManager StartMenu(string cookie, params string[] accountLines)
	{
		// The file is replaced as a whole, and StartMenu("") leaves it empty, with no accounts at
		// all.
		File.WriteAllLines(accounts, accountLines);
		Environment.SetEnvironmentVariable("GAME_ACCOUNTS", accounts);
		Environment.SetEnvironmentVariable("GAME_COOKIE", cookie);
		TestGame.Start(Build.BehindLock);
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == Scenes.MainMenu, 15));
		// The listing quotes control texts, which is why callers search for "\"PLAY NOW\"" with
		// its quotes.
		Assert.True(TestGame.RunUntil(() => GUIHost.Listing().Contains("\"PLAY NOW\""), 10));
		AccountManager am = GameObject.FindWithTag("AccountManager").GetComponent<AccountManager>();
		ArmoryMainMenu amm = Armory();
		// Tests go on to read the user data and the armory's weapon lists, so both loads have to
		// be done first.
		Assert.True(TestGame.RunUntil(() => am.loginProcessFinished && amm.doneLoadingWeaponConfig, 10));
		Program.RunFrames(0.2);
		return am;
	}

	static ArmoryMainMenu Armory()
	{
		// The armory component sits on the object tagged "xxx8".
		return GameObject.FindWithTag("xxx8").GetComponent<ArmoryMainMenu>();
	}

	static bool Shows(string text)
	{
		return GUIHost.Listing().Contains(text);
	}

	static void Click(string target)
	{
		// GUIHost.Click returns null on success. Any other value fails the assertion and shows in
		// its message.
		Assert.Null(GUIHost.Click(target));
		Frames(6);
	}

	// The first control line listed after the line holding the text whose kind (and rest) match.
	static string LineAfter(string text, string kind)
	{
		string[] lines = GUIHost.Listing().Split('\n');
		// FindIndex returns -1 when no line holds the text, and the assertion reports that before
		// Skip runs.
		int at = Array.FindIndex(lines, l => l.Contains(text));
		Assert.True(at >= 0, text + " not on the screen");
		// The kind is a regex fragment matched after "#<number> ", so it can carry more than the
		// control's type, as with "button .*\">\"".
		return lines.Skip(at + 1).First(l => Regex.IsMatch(l, "^#\\d+ " + kind));
	}

	static int ControlAfter(string text, string kind)
	{
		// A line such as "#13 textfield ..." yields 13. That number is what GUIHost.Type and "#13"
		// clicks take.
		return int.Parse(Regex.Match(LineAfter(text, kind), "^#(\\d+)").Groups[1].Value);
	}

	// The press and release of a click, or a key's effect, take a few frames (however long they last).
	static void Frames(int n)
	{
		int end = Time.frameCount + n;
		// The target frame is fixed before the wait starts, and the wait gives up after 20
		// seconds.
		Assert.True(TestGame.RunUntil(() => Time.frameCount >= end, 20));
	}

	static void Key(KeyCode k)
	{
		Input.Press(k);
		// One frame with the key down lets the game see the press before it is released.
		Frames(1);
		Input.Release(k);
		Frames(3);
	}

	[Fact]
	public void ArmoryListsTheConfigWeaponsByCategoryWithTheirStats()
	{
		// a system whose decimal separator is a comma reads the config's decimals as written
		CultureInfo culture = CultureInfo.CurrentCulture;
		// German culture uses a comma as the decimal separator. The config loads during StartMenu,
		// so the culture has to be in place around that call and restored afterwards.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try { StartMenu(""); }
		finally { CultureInfo.CurrentCulture = culture; }
		// The value 0.95 only comes out right if the config's "0.95" was read with a dot whatever
		// the culture.
		Assert.Equal(0.95f, Armory().primaryWeapons.First(w => w.name == "Shotgun").characteristics.playerSpeedMultiplier);
		Click("ARMORY MENU");
		Assert.True(Shows("\"Shotgun\"") && Shows("\"2500\"") && Shows("\"You are playing as guest\""));
		Click("Shotgun");
		Assert.True(Shows("\"-  Pump action spread gun for close quarters.\"") && Shows("\"Head Damage: \"") && Shows("\"20\""));
		Click("SECONDARY WEAPONS");
		Assert.True(Shows("\"Magnum\"") && Shows("\"300\""));
		Click("ADDITIONAL ITEMS");
		Assert.True(Shows("\"Tomahawk\"") && Shows("\"TrapMine\""));
		Click("UPGRADES");
		Assert.True(Shows("\"Nanocompressors\"") && Shows("\"Please login to upgrade\""));
	}

	[Fact]
	public void PurchaseBuysTheWeaponAndRentsTheUpgradeThroughTheWebActions()
	{
		// With cash at 2000, the Shotgun purchase leaves 1500, so it cost 500. The account's owned
		// field then reads "2".
		StartMenu("w1337=buyer", Account("buyer", "Buyer", 2000, ""));
		ArmoryMainMenu amm = Armory();
		Click("ARMORY MENU");
		Click("Shotgun");
		Click("PURCHASE");
		Assert.True(TestGame.RunUntil(() => Shows("\"1500 of Cash\"") && amm.primaryWeapons.First(w => w.name == "Shotgun").purcahsed, 10));
		// Skip(9).Take(2) gives the cash and owned fields of the stored line.
		Assert.Equal(new[] { "1500", "2" }, Fields("buyer").Skip(9).Take(2));

		Click("UPGRADES");
		// One day of rent costs 1000 here, so the later 1500 - 1000 leaves 500 of cash.
		Click("+ DAY");
		Assert.True(Shows("\"- 1000 cash\""));
		Click("PURCHASE");
		Assert.True(TestGame.RunUntil(() => Shows("\"1 days 0 hours 0 minutes\"") && Shows("\"500 of Cash\""), 10));
		Assert.Equal("500", Fields("buyer")[9]);
		Assert.True(amm.AdvancedU());
	}

	[Fact]
	public void PurchasesBeyondTheCashOrOfUnsellableItemsAreRefusedAndChangeNothing()
	{
		// With 400 cash and "12" already in the owned field, each request below has to be refused.
		string line = Account("poor", "Poor", 400, "", "12");
		AccountManager am = StartMenu("w1337=poor", line);
		ArmoryMainMenu amm = Armory();
		Click("ARMORY MENU");
		Click("SniperRifle");
		Click("PURCHASE");
		// The click on PURCHASE goes first, so the user interface's own refusal gets its time
		// before the direct calls.
		Program.RunFrames(0.5);
		// the server refuses too: unknown hash, too little cash, owned already, an upgrade sold as a weapon, no days, days beyond the cash
		var calls = new[] { ("Write", "nobody", 2), ("Write", "poor", 4), ("Write", "poor", 12), ("Write", "poor", 275), ("Upgrade", "poor", 0), ("Upgrade", "poor", 1) };
		foreach ((string action, string hash, int item) in calls)
		{
			// Calling the web action directly skips the menu's checks, so only the server's
			// refusals are tested. Waiting for purchasingItem to clear keeps one request in flight
			// at a time.
			amm.ReadWriteArmoryPublic(action, hash, item);
			Assert.True(TestGame.RunUntil(() => !amm.purchasingItem, 10));
		}
		// The stored line has to be unchanged character for character.
		Assert.Equal(line, File.ReadAllLines(accounts).Single());
		Assert.Equal("400", am.usrData.cash);
		Assert.True(Shows("\"400 of Cash\""));
		Assert.False(amm.primaryWeapons.First(w => w.name == "SniperRifle").purcahsed);
		Assert.False(amm.AdvancedU());
	}

	[Fact]
	public void LoginReadsTheCookieAndShowsTheAccountInTheProfile()
	{
		// Clans are separated by "§". The profile shows the first one, and ">" steps to the
		// second.
		StartMenu("w1337=abc123", Account("abc123", "Tester", 2000, "ClanA§ClanB"));
		Click("PROFILE");
		foreach (string s in new[] { "Welcome, you are logged in", "Tester", "ClanA", "2000" }) Assert.True(Shows("\"" + s + "\""), s);
		Click(">");
		Assert.True(Shows("\"ClanB\""));
		// The selected clan's index is saved, and then deleted so later tests start with none.
		Assert.Equal(1, PlayerPrefs.GetInt("SelectedClan"));
		PlayerPrefs.DeleteKey("SelectedClan");
	}

	[Fact]
	public void LoginReplyIsParsedIntoTheUserDataAndAnUnknownHashOrNoCookieStaysLoggedOut()
	{
		// The rent ends two days from now, in UTC and ISO form, so the profile reports the rent as
		// two whole days.
		string rented = DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
		// Here the owned field lists two items separated by a comma, and the clans field is empty.
		string line = string.Join("\t", "h1", "Ann", "pw1", "7", "8", "9", "4", "3", "Gold", "250", "2,12", rented, "", "");
		TextWriter stderr = Console.Error;
		StringWriter log = new StringWriter();
		AccountManager am;
		// Standard error is captured only while the menu starts, and it is restored in finally
		// even if StartMenu fails.
		Console.SetError(log);
		try
		{
			// The cookie holds another pair before w1337, so the login has to pick its own pair
			// out of the list.
			am = StartMenu("a=b; w1337=h1", line);
		}
		finally
		{
			Console.SetError(stderr);
		}
		// with no clan the account manager's physics step runs without errors
		Assert.DoesNotContain("AccountManager", log.ToString());
		Assert.True(am.usrData.loggedIn);
		Assert.Equal(new[] { "Ann", "pw1", "7", "8", "9", "4", "3", "Gold", "250" },
			new[] { am.usrData.userName, am.usrData.password, am.usrData.xp, am.usrData.kills, am.usrData.deaths, am.usrData.killstreak, am.usrData.rank, am.usrData.memberType, am.usrData.cash });
		Assert.Equal(250, am.usrData.cashInt);
		Assert.Empty(am.usrData.clans);
		Assert.Equal("", GameObject.FindWithTag("Network").GetComponent<MainMenu>().clanName);
		Assert.Equal("2 days 0 hours 0 minutes", am.usrData.rentedNanocomp);
		ArmoryMainMenu amm = Armory();
		Assert.True(amm.secondaryWeapons.First(w => w.name == "Magnum").purcahsed && amm.AdvancedU());
		Click("PROFILE");
		Assert.True(Shows("\"You are not member of a clan yet\""));

		// An unknown hash and an empty cookie both have to leave the same account file logged out.
		foreach (string cookie in new[] { "w1337=unknown", "" })
		{
			am = StartMenu(cookie, line);
			Assert.False(am.usrData.loggedIn);
			Click("PROFILE");
			Assert.True(Shows("\"LOGIN\"") && Shows("\"REGISTER\"") && Shows("playing as guest"));
		}
	}

	[Fact]
	public void ProfileSavesTheGuestNameButNotTheBlockedOnes()
	{
		StartMenu("");
		Click("PROFILE");
		int field = ControlAfter("Player Name:", "textfield");
		// The entry made only of spaces has to disable SAVE as well.
		foreach (string blocked in new[] { "kestrel", "Selrilio Fan", "mr pritatix", "QuaveVik", "   " })
		{
			Assert.Null(GUIHost.Type(field, blocked));
			Frames(3);
			Assert.Contains("\"SAVE\" (disabled)", GUIHost.Listing());
		}
		Assert.Null(GUIHost.Type(field, "Rookie Ace"));
		Frames(3);
		Click("SAVE");
		Assert.Equal("Rookie Ace", PlayerPrefs.GetString("PlayerName"));

		// A fresh start reads the saved name into ConnectMenu, and the key is then deleted for the
		// tests that follow.
		StartMenu("");
		Assert.Equal("Rookie Ace", GameObject.FindWithTag("Network").GetComponent<ConnectMenu>().playerName);
		PlayerPrefs.DeleteKey("PlayerName");
	}

	[Fact]
	public void OptionsPersistInPlayerPrefsAndTheCornerTogglesWork()
	{
		string[] keys = { "Quality", "MouseSensitivity", "InvertedAim", "ListenerValue", "ScreenResolution" };
		foreach (string k in keys) PlayerPrefs.DeleteKey(k);
		// a resolution index saved on another monitor, past this list's end
		PlayerPrefs.SetInt("ScreenResolution", 3);
		try
		{
			StartMenu("");
			Click("OPTIONS");
			Assert.True(Shows("\"1920 x 1080\"") && Shows("\"Good\""));
			// The ">" button after "Visual Quality:" steps from Good to Beautiful, which is saved
			// as Quality 4.
			Click("#" + ControlAfter("Visual Quality:", "button .*\">\""));
			Assert.Null(GUIHost.Type(ControlAfter("Mouse Sensitivity:", "slider"), "5.5"));
			Click("#" + ControlAfter("Invert Mouse:", "toggle"));
			Frames(3);
			Assert.True(Shows("\"Beautiful\""));
			// The values are asserted only after MAIN MENU, once the options have been left and
			// their values are in PlayerPrefs.
			Click("MAIN MENU");
			Assert.Equal(4, PlayerPrefs.GetInt("Quality"));
			Assert.Equal(5.5f, PlayerPrefs.GetFloat("MouseSensitivity"));
			Assert.Equal("True", PlayerPrefs.GetString("InvertedAim"));

			Click("Fullscreen");
			Assert.True(Screen.fullScreen && Screen.width == 1920);
			Click("Fullscreen");
			Assert.False(Screen.fullScreen);
			// The button right after Fullscreen mutes the sound: ListenerValue becomes 0 and the
			// mute image shows.
			Click("#" + ControlAfter("Fullscreen", "button"));
			Assert.Equal(0f, PlayerPrefs.GetFloat("ListenerValue"));
			Assert.True(Shows("img:mute"));

			// A restart has to read back every value saved above.
			StartMenu("");
			Click("OPTIONS");
			Assert.True(Shows("\"Beautiful\"") && Shows("5.5 (0.1..10)") && Shows("img:mute"));
			Assert.EndsWith("\"True\" on", LineAfter("Invert Mouse:", "toggle"));
			Assert.Equal("5.5", GameObject.FindWithTag("MouseSensitivity").name);
		}
		finally
		{
			Screen.fullScreen = false;
			Program.RunFrames(0.05);
			// after the frames: the open options would save their values again
			foreach (string k in keys) PlayerPrefs.DeleteKey(k);
		}
	}

	[Fact]
	public void AReboundKeyIsSavedReadBackAndDrivesItsAction()
	{
		try
		{
			StartMenu("");
			Click("OPTIONS");
			// After a reset, FULLSCREEN is bound to P, as the later reset confirms.
			Click("Reset Controls");
			Click("P");
			Assert.True(Shows("\"Press any key\""));
			Key(KeyCode.K);
			Assert.True(Shows("\"K\""));
			// KeyCodes holds integer key codes separated by '*', indexed by InputManager.Keys.
			Assert.Equal(((int)KeyCode.K).ToString(), PlayerPrefs.GetString("KeyCodes").Split('*')[(int)InputManager.Keys.FULLSCREEN]);
			Click("MAIN MENU");
			// The old key P must no longer toggle fullscreen, while K must.
			Key(KeyCode.P);
			Assert.False(Screen.fullScreen);
			Key(KeyCode.K);
			Assert.True(Screen.fullScreen);

			StartMenu("");
			InputManager im = GameObject.FindWithTag("Network").GetComponent<InputManager>();
			Assert.Equal(KeyCode.K, im.inputKey[(int)InputManager.Keys.FULLSCREEN]);
			Click("OPTIONS");
			Click("Reset Controls");
			Assert.Equal(KeyCode.P, im.inputKey[(int)InputManager.Keys.FULLSCREEN]);
			Assert.True(Shows("\"P\""));

			// a key pressed as the options open acts once, not on every frame they stay open
			Click("MAIN MENU");
			Screen.fullScreen = false;
			Input.Press(KeyCode.P);
			// Single frames let the options open while P is still held down.
			Engine.Frame();
			GameObject.FindWithTag("Network").GetComponent<MainMenu>().options = true;
			Input.Release(KeyCode.P);
			Engine.Frame();
			Engine.Frame();
			// A second toggle would turn fullscreen off again, so its staying on shows the key
			// acted once.
			Assert.True(Screen.fullScreen);
			Engine.Frame();
			Assert.True(Screen.fullScreen);
		}
		finally
		{
			// Fullscreen is reset even on failure, so the next test starts windowed.
			Screen.fullScreen = false;
			Program.RunFrames(0.05);
		}
	}
}
