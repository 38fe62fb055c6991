using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;

/// <summary>
/// A second player: the host program in its own process (the Photon client is static) on this test's servers, fed
/// commands on its standard input; its output is kept (and written to the temp folder at the end, for a look after a
/// failure). Waiting on it runs this process's frames.
/// </summary>
public sealed class SecondPlayer : IDisposable
{
	readonly Process process;
	readonly List<string> lines = new List<string>();
	readonly string log;

	public SecondPlayer(string name, string cookie)
	{
		ProcessStartInfo psi = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetDirectoryName(Program.FindWebRoot()), RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
		psi.ArgumentList.Add("--scene");
		psi.ArgumentList.Add(Scenes.MainMenu);
		psi.Environment["GAME_PREFS"] = Path.Combine(Path.GetTempPath(), "game-tests-" + name + "-" + Environment.ProcessId + ".txt");
		psi.Environment["GAME_COOKIE"] = cookie;
		log = Path.Combine(Path.GetTempPath(), "game-tests-" + name + ".log");
		process = Process.Start(psi);
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
		process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	public void Send(params string[] commands)
	{
		foreach (string c in commands) process.StandardInput.WriteLine(c);
		process.StandardInput.Flush();
	}

	/// <summary>The last screen asked for.</summary>
	public string Last { get; private set; } = "";

	public int Count { get { lock (lines) return lines.Count; } }

	/// <summary>Its last lines (for a failure's message).</summary>
	public string Tail()
	{
		lock (lines) return string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 60)));
	}

	/// <summary>Whether a line from the given one on holds the text.</summary>
	public bool Saw(string text, int from)
	{
		lock (lines) return lines.Skip(from).Any(l => l.Contains(text));
	}

	public bool Shows(string text, double seconds)
	{
		return Until(screen => screen.Contains(text), seconds);
	}

	/// <summary>Asks for its screen until it shows what is wanted (running this process's frames meanwhile).</summary>
	public bool Until(Func<string, bool> shows, double seconds)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end)
		{
			int from = Count;
			Send("screen");
			if (!TestGame.RunUntil(() => ScreenDone(from), 10)) continue;
			lock (lines) Last = string.Join("\n", lines.Skip(from).SkipWhile(l => !l.StartsWith("--- screen")).TakeWhile((l, i) => i == 0 || l != "---"));
			if (shows(Last)) return true;
			TestGame.RunUntil(() => false, 0.3);
		}
		return false;
	}

	bool ScreenDone(int from)
	{
		lock (lines) return lines.Skip(from).SkipWhile(l => !l.StartsWith("--- screen")).Skip(1).Any(l => l == "---");
	}

	/// <summary>The answer of a "where" command.</summary>
	public string Where(string name)
	{
		int from = Count;
		Send("where " + name);
		string line = null;
		TestGame.RunUntil(() => (line = LineFrom(from, "where " + name + ":")) != null, 10);
		return line;
	}

	/// <summary>Asks where its object of that name is until the position fits (running this process's frames meanwhile).</summary>
	public bool Where(string name, Func<Vector3, bool> fits, double seconds)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end)
		{
			string line = Where(name);
			if (line == null) continue;
			Last = line;
			System.Text.RegularExpressions.Match m = Regex.Match(line, "position \\(([-\\d.]+), ([-\\d.]+), ([-\\d.]+)\\)");
			if (m.Success && fits(new Vector3(F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value)))) return true;
			TestGame.RunUntil(() => false, 0.5);
		}
		return false;
	}

	/// <summary>The names prefix+from .. prefix+to that are active objects there (a "where" for each, at once).</summary>
	public List<string> Find(string prefix, int from, int to)
	{
		int at = Count;
		Send(Enumerable.Range(from, to - from + 1).Select(i => "where " + prefix + i).ToArray());
		TestGame.RunUntil(() => LineFrom(at, "where " + prefix + to + ":") != null, 20);
		lock (lines)
		{
			return lines.Skip(at).Where(l => l.StartsWith("where " + prefix) && l.Contains("active true")).Select(l => l.Substring(6, l.IndexOf(':') - 6)).ToList();
		}
	}

	static float F(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	string LineFrom(int from, string start)
	{
		lock (lines) return lines.Skip(from).FirstOrDefault(l => l.StartsWith(start));
	}

	/// <summary>The number of the first control listed after the line holding the text, on the last screen.</summary>
	public string ControlAfter(string text)
	{
		string[] l = Last.Split('\n');
		int at = Array.FindIndex(l, x => x.Contains(text));
		return Regex.Match(l.Skip(at + 1).First(x => x.StartsWith("#")), "^#(\\d+)").Groups[1].Value;
	}

	/// <summary>LEAVE SERVER in the pause menu (Tab opens it if closed).</summary>
	public void Leave()
	{
		for (int i = 0; i < 3 && !Shows("\"LEAVE SERVER\"", 5); i++) Send("key Tab");
		Send("click LEAVE SERVER");
	}

	/// <summary>From the main menu: a TDM room (of that name, if given) through CREATE SERVER.</summary>
	public void Create(string room)
	{
		Assert.True(Shows("\"PLAY NOW\"", 60), Last);
		Send("click PLAY NOW");
		Assert.True(Shows("\"CREATE SERVER\"\n", 60), Last);
		Send("click CREATE SERVER");
		Assert.True(Shows("\"Server Name:\"", 20), Last);
		if (room != null) Send("type #" + ControlAfter("\"Server Name:\"") + " " + room);
		Send("click CREATE SERVER");
		Assert.True(Shows("\"LEAVE SERVER\"", 60), Last);
	}

	/// <summary>From the main menu: the server list, the room, JOIN SERVER, then the team and SAVE (none: stays as it joined).</summary>
	public void Join(string room, string team)
	{
		Assert.True(Shows("\"PLAY NOW\"", 60), Last);
		Send("click PLAY NOW");
		Assert.True(Shows("\"" + room + "\"", 60), Last);
		Assert.True(Shows("\"CREATE SERVER\"\n", 20), Last);
		Send("click " + room);
		Assert.True(Shows("\"JOIN SERVER\"", 20), Last);
		Send("click JOIN SERVER");
		Assert.True(Shows("\"LEAVE SERVER\"", 60), Last);
		if (team == null) return;
		Spawn(team);
	}

	/// <summary>In the map: the team, then SAVE in the spawn menu.</summary>
	public void Spawn(string team)
	{
		// a click can go by unseen while frames are slow: again until the spawn menu shows
		for (int i = 0; i < 3 && !Last.Contains("\"SAVE\""); i++)
		{
			Send("click " + team);
			Shows("\"SAVE\"", 15);
		}
		Assert.Contains("\"SAVE\"", Last);
		Send("click SAVE");
	}

	public void Dispose()
	{
		try
		{
			Send("quit");
			if (!process.WaitForExit(15000)) process.Kill(true);
		}
		catch (Exception) { }
		process.Dispose();
		lock (lines) File.WriteAllLines(log, lines);
	}
}
