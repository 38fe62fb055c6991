// The start: what the Unity web player and its page do for the game. Starts the servers' stand-ins
// (unless GAME_WEB / GAME_PHOTON name running ones), builds the prefabs and scenes, loads the boot
// scene and runs frames in real time; commands typed on standard input act on the game:
//   screen | click TEXT|#N | type #N TEXT | key NAME | hold NAME SECONDS | down NAME | up NAME
//   mouse DX DY | wait SECONDS | where OBJECT | quit
// Options: --scene MainMenu (begin behind the site lock), --build portal (the portal build).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace GameHost
{
	/// <summary>
	/// Holds the command loop's shared state as statics; the frame counter and the two wait marks
	/// decide when queued commands may run.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Target length of one frame; the main loop and RunFrames sleep off whatever part of it a
		/// frame did not use, so about 60 frames run a second when frames are quick.
		/// </summary>
		const double FrameSeconds = 1.0 / 60.0;

		/// <summary>
		/// Every access locks the queue, because ReadCommands and the Ctrl+C handler add to it from
		/// other threads while RunCommands takes from it on the main thread.
		/// </summary>
		static readonly Queue<string> commands = new Queue<string>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		/// <summary>
		/// Clock second before which no further command runs; wait and hold set it.
		/// </summary>
		static double resumeAt;
		/// <summary>
		/// Frame number before which no further command runs: click waits 5 frames, type 3, key 2,
		/// hold and mouse 1.
		/// </summary>
		static int resumeFrame;
		static int frame;
		static bool quitting;
		/// <summary>
		/// Keys pressed by hold, with the clock second at which RunCommands releases them.
		/// </summary>
		static readonly List<KeyValuePair<double, KeyCode>> releases = new List<KeyValuePair<double, KeyCode>>();
		/// <summary>
		/// Keys pressed by key, with the frame number at which RunCommands releases them.
		/// </summary>
		static readonly List<KeyValuePair<int, KeyCode>> frameReleases = new List<KeyValuePair<int, KeyCode>>();

		public static int Main(string[] args)
		{
			// Only --scene MainMenu and --build portal are accepted; BehindLock wins in either
			// order, since a later --scene overwrites Portal and a later --build keeps BehindLock.
			// Anything else, or a flag without its value, prints usage and exits with 2.
			Build variant = Build.Site;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--scene" && i + 1 < args.Length && args[i + 1] == Scenes.MainMenu)
				{
					variant = Build.BehindLock;
					i++;
				}
				else if (args[i] == "--build" && i + 1 < args.Length && args[i + 1] == "portal")
				{
					variant = variant == Build.BehindLock ? Build.BehindLock : Build.Portal;
					i++;
				}
				else
				{
					Console.Error.WriteLine("usage: host [--scene MainMenu] [--build portal]");
					return 2;
				}
			}

			// The servers come first, so GAME_WEB and GAME_PHOTON are set in the environment
			// before the scenes are built.
			StartServers();
			Scenes.Start(variant);
			Console.WriteLine("boot scene " + Scenes.Boot + (variant == Build.Site ? "" : variant == Build.Portal ? " (portal build)" : " behind the site lock") + "; commands on standard input");
			Console.Out.Flush();

			// A background thread, so a pending ReadLine does not keep the process alive after
			// Main returns.
			Thread reader = new Thread(ReadCommands) { IsBackground = true, Name = "stdin" };
			reader.Start();
			// Ctrl+C cancels termination, drops queued commands, queues quit and clears both wait
			// marks, so quit runs before the next frame instead of after a pending wait.
			Console.CancelKeyPress += (s, e) =>
			{
				e.Cancel = true;
				lock (commands)
				{
					commands.Clear();
					commands.Enqueue("quit");
				}
				resumeAt = 0;
				resumeFrame = 0;
			};

			while (!quitting)
			{
				double start = clock.Elapsed.TotalSeconds;
				RunCommands();
				if (quitting)
				{
					break;
				}
				// A frame that throws is logged and the loop goes on; the frame still counts.
				try
				{
					Engine.Frame();
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("host: frame failed: " + e);
				}
				frame++;
				// Example: if commands and the frame took 0.005 s, left is 1/60 − 0.005 ≈ 0.0117 s
				// of sleep; a frame longer than 1/60 s gets no sleep and nothing is caught up.
				double left = FrameSeconds - (clock.Elapsed.TotalSeconds - start);
				if (left > 0.001)
				{
					Thread.Sleep(TimeSpan.FromSeconds(left));
				}
			}
			Engine.Quit();
			StopServers();
			Console.Out.Flush();
			return 0;
		}

		// ---- servers ----

		static bool ownWeb, ownPhoton;

		/// <summary>Starts the web and Photon stand-ins here unless GAME_WEB / GAME_PHOTON name running ones, then sets both.</summary>
		public static void StartServers()
		{
			string web = Environment.GetEnvironmentVariable("GAME_WEB");
			// An empty variable counts as unset.
			if (string.IsNullOrEmpty(web))
			{
				string root = FindWebRoot();
				if (root == null)
				{
					// Main does not catch this, so the host stops before any scene is built.
					throw new DirectoryNotFoundException("web/ (with Game/Production/WepConf.txt) not found from " + Directory.GetCurrentDirectory());
				}
				web = WebServer.Start(root, 0);
				Environment.SetEnvironmentVariable("GAME_WEB", web);
				ownWeb = true;
			}
			string photon = Environment.GetEnvironmentVariable("GAME_PHOTON");
			if (string.IsNullOrEmpty(photon))
			{
				photon = "127.0.0.1:" + PhotonServer.Start(0);
				Environment.SetEnvironmentVariable("GAME_PHOTON", photon);
				ownPhoton = true;
			}
			Console.WriteLine("web " + web + (ownWeb ? " (started here)" : ""));
			Console.WriteLine("photon " + photon + (ownPhoton ? " (started here)" : ""));
		}

		/// <summary>Stops the servers that StartServers started here.</summary>
		public static void StopServers()
		{
			// Only servers flagged as started here are stopped and their variables cleared; the
			// flags are reset, so a second call does nothing.
			if (ownPhoton)
			{
				PhotonServer.Stop();
				Environment.SetEnvironmentVariable("GAME_PHOTON", null);
				ownPhoton = false;
			}
			if (ownWeb)
			{
				WebServer.Stop();
				Environment.SetEnvironmentVariable("GAME_WEB", null);
				ownWeb = false;
			}
		}

		/// <summary>Runs frames in real time (about 60 a second) for this long.</summary>
		public static void RunFrames(double seconds)
		{
			// Uses its own stopwatch and neither runs commands nor advances the frame counter; the
			// last frame may run past the given time.
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.Elapsed.TotalSeconds < seconds)
			{
				double start = sw.Elapsed.TotalSeconds;
				Engine.Frame();
				double left = FrameSeconds - (sw.Elapsed.TotalSeconds - start);
				if (left > 0.001)
				{
					Thread.Sleep(TimeSpan.FromSeconds(left));
				}
			}
		}

		/// <summary>The first web/ with Game/Production/WepConf.txt, from the current folder or the program's upward.</summary>
		public static string FindWebRoot()
		{
			// The current folder and each of its parents are searched before the program's folder
			// and its parents; the first match wins.
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string web = Path.Combine(d.FullName, "web");
					if (File.Exists(Path.Combine(web, "Game", "Production", "WepConf.txt")))
					{
						return web;
					}
				}
			}
			return null;
		}

		// ---- commands ----

		static void ReadCommands()
		{
			string line;
			// Lines are trimmed; blank ones and ones starting with # are skipped. End of input
			// queues quit, so closing standard input stops the host.
			while ((line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				lock (commands)
				{
					commands.Enqueue(line);
				}
			}
			lock (commands)
			{
				commands.Enqueue("quit");
			}
		}

		// On the main thread, before each frame: timed releases, then commands until one makes the rest wait.
		static void RunCommands()
		{
			double now = clock.Elapsed.TotalSeconds;
			// Iterates a copy so entries can be removed from the list inside the loop.
			foreach (KeyValuePair<double, KeyCode> r in releases.ToArray())
			{
				if (r.Key <= now)
				{
					releases.Remove(r);
					Input.Release(r.Value);
				}
			}
			foreach (KeyValuePair<int, KeyCode> r in frameReleases.ToArray())
			{
				if (r.Key <= frame)
				{
					frameReleases.Remove(r);
					Input.Release(r.Value);
				}
			}
			// Runs queued commands in this pass until the queue is empty or one sets a wait mark
			// ahead; e.g. "wait 2" at clock 10.0 sets resumeAt to 12.0, and later commands wait
			// until a pass after 12.0.
			while (!quitting && now >= resumeAt && frame >= resumeFrame)
			{
				string line;
				lock (commands)
				{
					if (commands.Count == 0)
					{
						return;
					}
					line = commands.Dequeue();
				}
				// A command that throws prints "? LINE: message", and the next command still runs.
				try
				{
					Run(line);
				}
				catch (Exception e)
				{
					Console.WriteLine("? " + line + ": " + e.Message);
				}
				Console.Out.Flush();
			}
		}

		static void Run(string line)
		{
			// At most two pieces: the command word, matched case-insensitively, and the rest with
			// its inner spaces kept; "type #2 hello world" gives type and "#2 hello world".
			string[] w = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string cmd = w[0].ToLowerInvariant(), rest = w.Length > 1 ? w[1].Trim() : "";
			double now = clock.Elapsed.TotalSeconds;
			switch (cmd)
			{
				case "screen":
					Console.WriteLine("--- screen: " + Application.loadedLevelName + ", " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s");
					string listing = GUIHost.Listing();
					if (listing.Length > 0)
					{
						Console.WriteLine(listing);
					}
					Console.WriteLine("---");
					break;
				case "click":
					Report(GUIHost.Click(rest));
					// The press and release take the next frames; what follows sees their result.
					resumeFrame = frame + 5;
					break;
				case "type":
				{
					// "#3 abc" gives field 3 and text "abc"; without text an empty string is
					// typed.
					string[] p = rest.Split(new[] { ' ' }, 2);
					int n;
					if (p.Length < 1 || !p[0].StartsWith("#") || !int.TryParse(p[0].Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
					{
						Console.WriteLine("? usage: type #N TEXT");
						break;
					}
					Report(GUIHost.Type(n, p.Length > 1 ? p[1] : ""));
					resumeFrame = frame + 3;
					break;
				}
				case "key":
				{
					KeyCode k = Input.ParseKey(rest);
					Input.Press(k);
					// Released before the next frame, so the press lasts through one Engine.Frame;
					// the next command waits one frame more and sees the release.
					frameReleases.Add(new KeyValuePair<int, KeyCode>(frame + 1, k));
					resumeFrame = frame + 2;
					break;
				}
				case "hold":
				{
					string[] p = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					double s;
					if (p.Length != 2 || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out s))
					{
						Console.WriteLine("? usage: hold NAME SECONDS");
						break;
					}
					KeyCode k = Input.ParseKey(p[0]);
					Input.Press(k);
					// Commands wait exactly as long as the key is held; resumeFrame makes at least
					// one frame pass even for 0 seconds.
					releases.Add(new KeyValuePair<double, KeyCode>(now + s, k));
					resumeAt = now + s;
					resumeFrame = frame + 1;
					break;
				}
				// Down and up set no wait, so the next command runs in the same pass before any
				// frame.
				case "down":
					Input.Press(Input.ParseKey(rest));
					break;
				case "up":
					Input.Release(Input.ParseKey(rest));
					break;
				case "mouse":
				{
					string[] p = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					float dx, dy;
					if (p.Length != 2 || !float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dx) || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dy))
					{
						Console.WriteLine("? usage: mouse DX DY");
						break;
					}
					Input.MoveMouse(dx, dy);
					resumeFrame = frame + 1;
					break;
				}
				case "wait":
				{
					double s;
					if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out s))
					{
						Console.WriteLine("? usage: wait SECONDS");
						break;
					}
					resumeAt = now + s;
					break;
				}
				case "where":
				{
					// GameObject.Find returns only active objects, hence the message below.
					GameObject go = GameObject.Find(rest);
					if (go == null)
					{
						Console.WriteLine("where " + rest + ": not found (no active object of that name)");
						break;
					}
					Vector3 p = go.transform.position, r = go.transform.eulerAngles;
					Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "where {0}: position ({1:0.##}, {2:0.##}, {3:0.##}) rotation ({4:0.#}, {5:0.#}, {6:0.#}) active {7}",
						rest, p.x, p.y, p.z, r.x, r.y, r.z, go.activeInHierarchy ? "true" : "false"));
					break;
				}
				case "quit":
					// Ends RunCommands' loop, and the main loop then stops before running another
					// frame.
					quitting = true;
					break;
				default:
					Console.WriteLine("? unknown command: " + cmd + " (screen, click, type, key, hold, down, up, mouse, wait, where, quit)");
					break;
			}
		}

		/// <summary>
		/// Null means the GUI action succeeded; only errors are printed.
		/// </summary>
		static void Report(string error)
		{
			if (error != null)
			{
				Console.WriteLine("? " + error);
			}
		}
	}
}
