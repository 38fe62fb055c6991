using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does (its servers once, a fresh scene each time), with its own prefs file.</summary>
public static class TestGame
{
	static bool serversUp;

	public static void Start(Build variant)
	{
		if (!serversUp)
		{
			Environment.SetEnvironmentVariable("GAME_PREFS", Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + Environment.ProcessId + ".txt"));
			Environment.SetEnvironmentVariable("GAME_WEB", null);
			Environment.SetEnvironmentVariable("GAME_PHOTON", null);
			Program.StartServers();
			serversUp = true;
		}
		if (PhotonNetwork.connected) PhotonNetwork.Disconnect();
		// a fresh start has no player properties: PUN keeps ours across rooms (uy75's strikes among them)
		PhotonNetwork.player.customProperties.Clear();
		Engine.Reset();
		Scenes.Start(variant);
	}

	/// <summary>Runs frames until the condition holds (or the time is up); returns whether it held.</summary>
	public static bool RunUntil(Func<bool> condition, double seconds)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end)
		{
			if (condition()) return true;
			Program.RunFrames(0.05);
		}
		return condition();
	}

	/// <summary>Waits till the map is in and the match runs (its pools are built before that); returns its RoomMultiplayerMenu.</summary>
	public static RoomMultiplayerMenu InRoom(double seconds)
	{
		RoomMultiplayerMenu rmm = null;
		Assert.True(RunUntil(() =>
		{
			GameObject mp = GameObject.FindWithTag("Network");
			rmm = mp ? mp.GetComponent<RoomMultiplayerMenu>() : null;
			return rmm && rmm.weConnected && rmm.matchTime > 0;
		}, seconds), "no match after " + seconds + " s; state " + PhotonNetwork.connectionState + ", screen:\n" + GUIHost.Listing());
		return rmm;
	}

	/// <summary>Whether the screen's listing holds the text.</summary>
	public static bool Shows(string text)
	{
		return GUIHost.Listing().Contains(text);
	}

	/// <summary>Whether a listed line of this kind (guitext, label, texture, ...) holds the text.</summary>
	public static bool Shows(string kind, string text)
	{
		return GUIHost.Listing().Split('\n').Any(l => l.StartsWith(kind) && l.Contains(text));
	}

	/// <summary>Waits till the control (or label: the server list's rows) is shown enabled, clicks it and lets six frames run.</summary>
	public static void Click(string target)
	{
		Assert.True(RunUntil(() => Enabled(target), 30), target + " not on the screen or disabled:\n" + GUIHost.Listing());
		Assert.Null(GUIHost.Click(target));
		int end = Time.frameCount + 6;
		Assert.True(RunUntil(() => Time.frameCount >= end, 30));
	}

	// Shown and not disabled: a control or a label whose text is exactly this.
	public static bool Enabled(string text)
	{
		return GUIHost.Listing().Split('\n').Any(l => Regex.IsMatch(l, "^(#\\d+ \\w+|label) \\[[^\\]]*\\] (img:\\S+ )?\"" + Regex.Escape(text) + "\"") && !l.EndsWith("(disabled)"));
	}
}
