// Stand-in for the Unity engine's platform services: Time, Application (with the web page the
// player is embedded in), Screen, Input, PlayerPrefs, Debug, WWW/WWWForm, asset bundles, Caching
// and Resources. Settings: GAME_WEB (the web server every URL goes to), GAME_PREFS (the
// PlayerPrefs file), GAME_COOKIE (what the page answers for document.cookie).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, deltaTime, timeSinceLevelLoad;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount;
		internal static float realtime;
		public static float realtimeSinceStartup { get { return realtime; } }
	}

	public static class Debug
	{
		/// <summary>
		/// Messages go to standard error with a prefix, unlike Unity, which sends them to its
		/// console and log file.
		/// </summary>
		public static void Log(object message) { Console.Error.WriteLine("log: " + message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("error: " + message); }
		public static void LogException(Exception e) { Console.Error.WriteLine("exception: " + e); }
	}

	public enum ThreadPriority { Low, BelowNormal, Normal, High }

	public static class Application
	{
		public const string pageURL = "file:///game/WebPlayer/WebPlayer.html";
		/// <summary>
		/// This and the next three members return fixed values in this stub, unlike Unity, which
		/// reports the running player's real state and location.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool genuine { get { return true; } }
		public static string absoluteURL { get { return "file:///game/WebPlayer/WebPlayer.unity3d"; } }
		public static string dataPath { get { return "/game/WebPlayer"; } }
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
		public static int loadedLevel { get { return Engine.loadedLevel; } }
		public static string loadedLevelName { get { return Engine.loadedLevelName; } }
		public static int levelCount { get { return Engine.SceneCount; } }
		public static void LoadLevel(string name) { Engine.RequestLevel(name, null); }
		public static void LoadLevel(int index) { Engine.RequestLevel(Engine.SceneName(index), null); }
		public static AsyncOperation LoadLevelAsync(string name) { AsyncOperation op = new AsyncOperation(); Engine.RequestLevel(name, op); return op; }
		public static bool CanStreamedLevelBeLoaded(string name) { return Engine.HasScene(name); }

		// The page: it knows GetUnity().SendMessage('Object', 'Method', x) with x = document.URL,
		// document.cookie or a quoted string; everything else is printed.
		static readonly Regex sendMessage = new Regex(@"^\s*GetUnity\(\)\.SendMessage\(\s*['""]([^'""]*)['""]\s*,\s*['""]([^'""]*)['""]\s*,\s*(document\.URL|document\.cookie|'[^']*'|""[^""]*"")\s*\)\s*;?");
		public static void ExternalEval(string script)
		{
			// the leading SendMessage statements are answered; the rest is printed
			Match m;
			while ((m = sendMessage.Match(script)).Success)
			{
				string arg = m.Groups[3].Value;
				string value = arg == "document.URL" ? pageURL : arg == "document.cookie" ? (Environment.GetEnvironmentVariable("GAME_COOKIE") ?? "") : arg.Substring(1, arg.Length - 2);
				string target = m.Groups[1].Value, method = m.Groups[2].Value;
				Engine.Post(() =>
				{
					GameObject go = GameObject.Find(target);
					if (go != null) go.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
				});
				script = script.Substring(m.Length);
			}
			if (script.Trim().Length > 0) Console.WriteLine("page: " + script.Trim());
		}
		public static void ExternalCall(string functionName, params object[] args)
		{
			// The call is only printed here, unlike Unity, where the named page function runs.
			Console.WriteLine("page: " + functionName + "(" + string.Join(", ", args.Select(a => "" + a)) + ")");
		}
		/// <summary>
		/// The URL is only printed, unlike Unity, which opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("page: open " + url); }
		public static void Quit() { Engine.Quit(); }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
	}

	public static class Screen
	{
		// The player's size in the page, which windowed mode returns to.
		const int pageWidth = 1024, pageHeight = 600;
		public static int width = pageWidth, height = pageHeight;
		public static bool lockCursor, showCursor = true;
		static bool full;
		// A switch of mode happens when the frame is finished: until then the old mode reads back.
		public static bool fullScreen { get { return full; } set { Engine.Post(() => Apply(width, height, value)); } }
		static void Apply(int w, int h, bool fullscreen)
		{
			full = fullscreen;
			width = fullscreen ? w : pageWidth;
			height = fullscreen ? h : pageHeight;
		}
		/// <summary>
		/// A fixed list of four modes, unlike Unity, which lists the resolutions the display
		/// supports.
		/// </summary>
		public static Resolution[] resolutions
		{
			get
			{
				return new[] { new Resolution { width = 800, height = 600, refreshRate = 60 }, new Resolution { width = 1024, height = 600, refreshRate = 60 },
					new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
			}
		}
		public static void SetResolution(int w, int h, bool fullscreen) { Engine.Post(() => Apply(w, h, fullscreen)); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> store;
		static string FilePath { get { return Environment.GetEnvironmentVariable("GAME_PREFS") ?? Path.Combine(Path.GetTempPath(), "game-prefs.txt"); } }
		static Dictionary<string, object> Store
		{
			get
			{
				if (store != null) return store;
				store = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t');
						if (p.Length < 3) continue;
						string key = Uri.UnescapeDataString(p[0]), v = Uri.UnescapeDataString(p[2]);
						store[key] = p[1] == "i" ? (object)int.Parse(v) : p[1] == "f" ? (object)float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : v;
					}
				return store;
			}
		}
		public static bool HasKey(string key) { return Store.ContainsKey(key); }
		public static void DeleteKey(string key) { Store.Remove(key); }
		public static void DeleteAll() { Store.Clear(); }
		public static void SetInt(string key, int value) { Store[key] = value; }
		public static void SetFloat(string key, float value) { Store[key] = value; }
		public static void SetString(string key, string value) { Store[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { object v; return Store.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return Store.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return Store.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void Save()
		{
			if (store == null) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in store)
				sb.Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(kv.Value is int ? "i" : kv.Value is float ? "f" : "s").Append('\t')
					.Append(Uri.EscapeDataString(kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString())).Append('\n');
			string tmp = FilePath + ".tmp";
			File.WriteAllText(tmp, sb.ToString());
			File.Move(tmp, FilePath, true);
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	/// <summary>Keys, buttons, axes and the mouse, as the host's commands set them.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static List<KeyCode> keysDownThisFrame = new List<KeyCode>();
		internal static List<KeyCode> keysUpThisFrame = new List<KeyCode>();
		internal static string typedThisFrame = "";
		static float mouseDX, mouseDY, scroll;
		public static Vector3 mousePosition;

		// host side
		public static void Press(KeyCode k) { if (held.Add(k)) keysDownThisFrame.Add(k); }
		public static void Release(KeyCode k) { if (held.Remove(k)) keysUpThisFrame.Add(k); }
		public static void MoveMouse(float dx, float dy) { mouseDX += dx; mouseDY += dy; }
		public static void Scroll(float d) { scroll += d; }
		public static void TypeText(string s) { typedThisFrame += s; }
		public static KeyCode ParseKey(string name)
		{
			KeyCode k;
			if (Enum.TryParse(name, true, out k)) return k;
			string n = name.ToLowerInvariant().Replace(" ", "");
			if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
			switch (n)
			{
				case "enter": return KeyCode.Return;
				case "esc": return KeyCode.Escape;
				case "shift": case "leftshift": return KeyCode.LeftShift;
				case "ctrl": case "control": case "leftctrl": return KeyCode.LeftControl;
				case "alt": return KeyCode.LeftAlt;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "mouse0": case "lmb": case "leftmouse": return KeyCode.Mouse0;
				case "mouse1": case "rmb": case "rightmouse": return KeyCode.Mouse1;
			}
			throw new ArgumentException("unknown key " + name);
		}
		internal static void EndFrame()
		{
			keysDownThisFrame.Clear(); keysUpThisFrame.Clear(); typedThisFrame = "";
			mouseDX = mouseDY = scroll = 0;
		}

		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return keysDownThisFrame.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return keysUpThisFrame.Contains(k); }
		public static bool GetKey(string name) { return GetKey(ParseKey(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(ParseKey(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(ParseKey(name)); }
		public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return GetKeyDown(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return GetKeyUp(KeyCode.Mouse0 + b); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return keysDownThisFrame.Count > 0; } }
		public static string inputString { get { return typedThisFrame; } }

		static float Pair(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
		{
			return (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
		}
		/// <summary>
		/// Key axes jump straight to -1, 0 or 1 here, unlike Unity, which smooths them over time;
		/// GetAxisRaw gives the same values as GetAxis.
		/// </summary>
		public static float GetAxis(string axis)
		{
			switch (axis)
			{
				case "Horizontal": return Pair(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
				case "Vertical": return Pair(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
				case "Mouse X": return mouseDX;
				case "Mouse Y": return mouseDY;
				case "Mouse ScrollWheel": return scroll;
			}
			throw new ArgumentException("Input Axis " + axis + " is not setup.");
		}
		public static float GetAxisRaw(string axis) { return GetAxis(axis); }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static bool enabled = true;
		/// <summary>
		/// The cache figures are fixed here, unlike Unity, which reports real usage and free space.
		/// </summary>
		public static long spaceOccupied { get { return 0; } }
		public static long spaceFree { get { return 1L << 30; } }
		public static int expirationDelay = 150 * 24 * 3600;
		public static bool CleanCache() { return true; }
		// The code's signature is a placeholder: the web player's cache refuses it.
		public static bool Authorize(string name, string domain, long size, string signature) { return false; }
		public static bool Authorize(string name, string domain, long size, int expiration, string signature) { return false; }
	}

	public static class Resources
	{
		// Editor-only in a player build.
		public static Object LoadAssetAtPath(string assetPath, Type type) { return null; }
	}

	/// <summary>A bundle file lists the names of its prefabs (or scenes), one a line.</summary>
	public class AssetBundle : Object
	{
		internal string[] names = new string[0];
		public Object mainAsset { get { return names.Select(n => (Object)Engine.Prefab(n)).FirstOrDefault(p => p != null); } }
		public Object[] LoadAll() { return names.Select(n => (Object)Engine.Prefab(n)).Where(p => p != null).ToArray(); }
		public Object[] LoadAll(Type type) { return LoadAll().Where(o => type.IsInstanceOfType(o)).ToArray(); }
		public Object Load(string name) { return names.Contains(name) ? Engine.Prefab(name) : null; }
		public Object Load(string name, Type type) { Object o = Load(name); return o != null && type.IsInstanceOfType(o) ? o : null; }
		public bool Contains(string name) { return names.Contains(name); }
		/// <summary>
		/// The argument is ignored in this stub, unlike Unity, where true also unloads the objects
		/// loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { Destroy(this); }
	}

	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")))); } }
	}

	/// <summary>Real HTTP: every URL goes to the server named by GAME_WEB, keeping its path and query.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool done;
		string err;
		byte[] data = new byte[0];
		AssetBundle bundle;
		Texture2D tex;
		public string url;

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			HttpRequestMessage req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, Target(url));
			if (form != null) req.Content = new FormUrlEncodedContent(form.fields);
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage resp = await client.SendAsync(req))
					{
						data = await resp.Content.ReadAsByteArrayAsync();
						if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
				catch (Exception e) { err = e.Message; }
				done = true;
			});
		}

		internal static string Target(string url)
		{
			string web = (Environment.GetEnvironmentVariable("GAME_WEB") ?? "http://127.0.0.1:8080").TrimEnd('/');
			string rest = Regex.Replace(url, @"^[a-zA-Z]+://[^/]*", "");
			if (!rest.StartsWith("/")) rest = "/" + rest;
			return web + rest;
		}

		/// <summary>
		/// The version is ignored and nothing is cached, so each call starts a fresh download,
		/// unlike Unity.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress jumps from 0 to 1 on completion, unlike Unity, which reports fractional
		/// download progress.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return data; } }
		public string text { get { return done ? Encoding.UTF8.GetString(data) : ""; } }
		public Texture2D texture { get { if (tex == null) { tex = new Texture2D(1, 1); tex.name = Path.GetFileNameWithoutExtension(new Uri(Target(url)).AbsolutePath); } return tex; } }
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && done && err == null)
				{
					bundle = new AssetBundle();
					bundle.names = text.Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
				}
				return bundle;
			}
		}
		/// <summary>
		/// Disposing does nothing here, unlike Unity, which stops an unfinished download.
		/// </summary>
		public void Dispose() { }
	}
}
