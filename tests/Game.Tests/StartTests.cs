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
		Assert.True(TestGame.RunUntil(() => GameObject.FindWithTag("xxx8") != null && GameObject.FindWithTag("xxx8").GetComponent<xXx88>().done, 10));
		Assert.NotNull(GameObject.FindWithTag("Network").GetComponent<MainMenu>());
		Assert.Contains(GameObject.FindWithTag("xxx8").GetComponent<xXx88>().propFiles, p => p.name == "TDMRoundDuration");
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
		Assert.Null(GUIHost.Click("ABOUT"));
		Assert.True(TestGame.RunUntil(() => GUIHost.Listing().Contains("OFFICIAL WEBSITE"), 3));
	}
}
