/*
 * Four xUnit tests each start the game fresh through TestGame.Start in one of two build variants,
 * then run frames until the scene, the GUI listing or a component flag reaches the expected state.
 * They cover the bundle download leading to the main menu, a failed download and its retry button,
 * the site lock notice, and the main menu's buttons. Every wait has a time limit, so a test fails
 * instead of hanging.
 */
using GameHost;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootDownloadsTheBundlesThenMainMenuHasNetworkObjectsAndSettings()
	{
		TestGame.Start(Build.BehindLock);
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == Scenes.MainMenu, 15));
		// The tagged object may not exist yet, so it is checked for null before its done flag is
		// read.
		Assert.True(TestGame.RunUntil(() => GameObject.FindWithTag("xxx8") != null && GameObject.FindWithTag("xxx8").GetComponent<xXx88>().done, 10));
		Assert.NotNull(GameObject.FindWithTag("Network").GetComponent<MainMenu>());
		Assert.Contains(GameObject.FindWithTag("xxx8").GetComponent<xXx88>().propFiles, p => p.name == "TDMRoundDuration");
	}

	[Fact]
	public void AFailedBundleDownloadIsReportedAndTheLoadCanBeTriedAgain()
	{
		TestGame.Start(Build.BehindLock);
		// The variable is process-wide, so its old value is kept and restored in the finally block
		// for later tests.
		string web = System.Environment.GetEnvironmentVariable("GAME_WEB");
		try
		{
			// no web server answers
			System.Environment.SetEnvironmentVariable("GAME_WEB", "http://127.0.0.1:1");
			GameMenu gm = GameObject.Find("DownloadBundles").GetComponent<GameMenu>();
			Assert.True(TestGame.RunUntil(() => gm.done, 15));
			Assert.True(gm.error);
			Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == Scenes.MainMenu, 5));
			new GameObject("cache").AddComponent<UseCache>();
			TestGame.Click("Load AssetBundle0");
			// The newline right after the closing quote means the line ends there, so a button
			// listed with "(disabled)" after its text does not match.
			Assert.True(TestGame.RunUntil(() => GUIHost.Listing().Contains("\"Load AssetBundle0\"\n"), 10), GUIHost.Listing());
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("GAME_WEB", web);
		}
	}

	[Fact]
	public void SiteLockShowsItsNoticeAndDeactivatesTheBootObjects()
	{
		TestGame.Start(Build.Site);
		Assert.True(TestGame.RunUntil(() => GUIHost.Listing().Contains("no permission"), 10));
		Assert.Null(GameObject.Find("DownloadBundles"));
	}

	[Fact]
	public void BehindTheLockTheMainMenuDrawsAndAboutOpensOnClick()
	{
		TestGame.Start(Build.BehindLock);
		Assert.True(TestGame.RunUntil(() => GUIHost.Listing().Contains("\"PLAY NOW\""), 15));
		foreach (string b in new[] { "ARMORY", "PROFILE", "OPTIONS", "ABOUT" }) Assert.Contains(b, GUIHost.Listing());
		// A null result means the click went through, as TestGame.Click also asserts.
		Assert.Null(GUIHost.Click("ABOUT"));
		Assert.True(TestGame.RunUntil(() => GUIHost.Listing().Contains("OFFICIAL WEBSITE"), 3));
	}
}
