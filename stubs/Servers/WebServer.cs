// Stand-in for the game's web backend: the file hosts (served from web/ by URL path, query ignored) and the
// PHP scripts GetUserScore.php, SaveUserScore.php and ArmoryMenuActions.php, with the fields and replies that
// AccountManager, ArmoryMainMenu and WM.UserScore use. Accounts are lines of the file named by GAME_ACCOUNTS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class WebServer
{
	// Account line: these fields, tab-separated, in this order (missing trailing fields are empty).
	const int Hash = 0, Name = 1, Password = 2, Xp = 3, Kills = 4, Deaths = 5, Killstreak = 6, Rank = 7,
		MemberType = 8, Cash = 9, Owned = 10, RentedUntil = 11, Clans = 12, WeaponStats = 13, FieldCount = 14;

	// ArmoryMainMenu marks a rented upgrade with this ID; its WepConf.txt entry's XP is the rent per day.
	const int UpgradeId = 275;
	static readonly string[] BuyableCategories = { "PRIMARYWEAPONS", "SECONDARYWEAPONS", "ADDITIONALITEMS" };

	static HttpListener listener;
	static Thread loop;
	static string root;
	static readonly object accountLock = new object();
	static readonly UTF8Encoding utf8 = new UTF8Encoding(false);

	public static string Start(string webRoot, int port)
	{
		if (listener != null)
		{
			throw new InvalidOperationException("web server already running");
		}
		if (!Directory.Exists(webRoot))
		{
			throw new DirectoryNotFoundException(webRoot);
		}
		root = Path.GetFullPath(webRoot).TrimEnd(Path.DirectorySeparatorChar);
		for (int tries = 0; ; tries++)
		{
			int p = port != 0 ? port : FreePort();
			HttpListener l = new HttpListener();
			l.Prefixes.Add("http://127.0.0.1:" + p + "/");
			try
			{
				l.Start();
			}
			catch (HttpListenerException)
			{
				l.Close();
				if (port != 0 || tries > 10)
				{
					throw;
				}
				continue;
			}
			listener = l;
			loop = new Thread(() => Run(l)) { IsBackground = true, Name = "WebServer" };
			loop.Start();
			return "http://127.0.0.1:" + p;
		}
	}

	public static void Stop()
	{
		HttpListener l = listener;
		if (l == null)
		{
			return;
		}
		listener = null;
		try
		{
			l.Stop();
			l.Close();
		}
		catch (ObjectDisposedException)
		{
		}
		loop.Join(2000);
		loop = null;
	}

	static int FreePort()
	{
		TcpListener t = new TcpListener(IPAddress.Loopback, 0);
		t.Start();
		int p = ((IPEndPoint)t.LocalEndpoint).Port;
		t.Stop();
		return p;
	}

	static void Run(HttpListener l)
	{
		while (true)
		{
			HttpListenerContext ctx;
			try
			{
				ctx = l.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
		}
	}

	static void Handle(HttpListenerContext ctx)
	{
		try
		{
			string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
			string file = path.Substring(path.LastIndexOf('/') + 1);
			string reply = null;
			if (file == "GetUserScore.php")
			{
				reply = GetUserScore(ReadForm(ctx.Request));
			}
			else if (file == "SaveUserScore.php")
			{
				reply = SaveUserScore(ReadForm(ctx.Request));
			}
			else if (file == "ArmoryMenuActions.php")
			{
				reply = ArmoryMenuActions(ReadForm(ctx.Request));
			}
			if (reply != null)
			{
				Send(ctx, 200, "text/plain; charset=utf-8", utf8.GetBytes(reply));
			}
			else
			{
				ServeFile(ctx, path);
			}
		}
		catch (Exception e)
		{
			try
			{
				Send(ctx, 500, "text/plain; charset=utf-8", utf8.GetBytes(e.Message));
			}
			catch (Exception)
			{
			}
		}
	}

	static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
	{
		HttpListenerResponse r = ctx.Response;
		r.StatusCode = status;
		r.ContentType = type;
		r.ContentLength64 = body.Length;
		if (ctx.Request.HttpMethod != "HEAD")
		{
			r.OutputStream.Write(body, 0, body.Length);
		}
		r.Close();
	}

	static void ServeFile(HttpListenerContext ctx, string path)
	{
		string full = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
		if (ctx.Request.HttpMethod != "GET" && ctx.Request.HttpMethod != "HEAD")
		{
			Send(ctx, 405, "text/plain; charset=utf-8", utf8.GetBytes("Method Not Allowed"));
			return;
		}
		if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(full))
		{
			Send(ctx, 404, "text/plain; charset=utf-8", utf8.GetBytes("Not Found"));
			return;
		}
		string type = "application/octet-stream";
		switch (Path.GetExtension(full).ToLowerInvariant())
		{
			case ".txt": type = "text/plain; charset=utf-8"; break;
			case ".json": type = "application/json; charset=utf-8"; break;
			case ".png": type = "image/png"; break;
		}
		Send(ctx, 200, type, File.ReadAllBytes(full));
	}

	// POST fields, url-encoded or multipart/form-data.
	static Dictionary<string, string> ReadForm(HttpListenerRequest req)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		if (!req.HasEntityBody)
		{
			return form;
		}
		MemoryStream ms = new MemoryStream();
		req.InputStream.CopyTo(ms);
		byte[] body = ms.ToArray();
		string type = req.ContentType ?? string.Empty;
		if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
		{
			int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (b < 0)
			{
				return form;
			}
			string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim().Trim('"');
			string text = Encoding.Latin1.GetString(body);
			foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
			{
				int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				if (head < 0)
				{
					continue;
				}
				string headers = part.Substring(0, head);
				int n = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
				if (n < 0)
				{
					continue;
				}
				n += 6;
				string name = headers.Substring(n, headers.IndexOf('"', n) - n);
				string value = part.Substring(head + 4);
				if (value.EndsWith("\r\n", StringComparison.Ordinal))
				{
					value = value.Substring(0, value.Length - 2);
				}
				form[name] = utf8.GetString(Encoding.Latin1.GetBytes(value));
			}
			return form;
		}
		foreach (string pair in Encoding.ASCII.GetString(body).Split('&'))
		{
			if (pair.Length == 0)
			{
				continue;
			}
			int eq = pair.IndexOf('=');
			string name = eq < 0 ? pair : pair.Substring(0, eq);
			string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
			form[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
		}
		return form;
	}

	static string Field(Dictionary<string, string> form, string name)
	{
		string v;
		return form.TryGetValue(name, out v) ? v : string.Empty;
	}

	// ---- accounts ----

	static string AccountsPath()
	{
		string p = Environment.GetEnvironmentVariable("GAME_ACCOUNTS");
		return string.IsNullOrEmpty(p) ? null : p;
	}

	static List<string> ReadAccountLines()
	{
		string p = AccountsPath();
		if (p == null || !File.Exists(p))
		{
			return new List<string>();
		}
		return new List<string>(File.ReadAllLines(p, utf8));
	}

	static void WriteAccountLines(List<string> lines)
	{
		string p = AccountsPath();
		string tmp = p + ".tmp" + Environment.ProcessId + "." + Environment.CurrentManagedThreadId;
		File.WriteAllLines(tmp, lines, utf8);
		File.Move(tmp, p, true);
	}

	static string[] Fields(string line)
	{
		if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
		{
			return null;
		}
		string[] f = line.TrimEnd('\r').Split('\t');
		if (f.Length < FieldCount)
		{
			Array.Resize(ref f, FieldCount);
			for (int i = 0; i < FieldCount; i++)
			{
				f[i] = f[i] ?? string.Empty;
			}
		}
		return f;
	}

	// Index of the first account line that matches, or -1.
	static int Find(List<string> lines, Func<string[], bool> match)
	{
		for (int i = 0; i < lines.Count; i++)
		{
			string[] f = Fields(lines[i]);
			if (f != null && match(f))
			{
				return i;
			}
		}
		return -1;
	}

	static long Num(string s)
	{
		long v;
		return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
	}

	static string Str(long v)
	{
		return v.ToString(CultureInfo.InvariantCulture);
	}

	// Time left of the rented upgrade as ArmoryMainMenu shows it, rounded up to whole minutes; empty when none.
	static string ValidTill(string rentedUntil)
	{
		DateTime until;
		if (!DateTime.TryParse(rentedUntil, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out until))
		{
			return string.Empty;
		}
		TimeSpan left = until - DateTime.UtcNow;
		if (left <= TimeSpan.Zero)
		{
			return string.Empty;
		}
		long m = (long)Math.Ceiling(left.TotalMinutes);
		return (m / 1440) + " days " + (m % 1440 / 60) + " hours " + (m % 60) + " minutes";
	}

	// POST hash: the account's fields in the order AccountManager.Login reads them, then a line of its clans.
	// An unknown hash gets an empty reply (Login then leaves the user logged out).
	static string GetUserScore(Dictionary<string, string> form)
	{
		string hash = Field(form, "hash");
		lock (accountLock)
		{
			List<string> lines = ReadAccountLines();
			int i = hash.Length == 0 ? -1 : Find(lines, f => f[Hash] == hash);
			if (i < 0)
			{
				return string.Empty;
			}
			string[] f = Fields(lines[i]);
			return string.Join("§", f[Name], f[Password], f[Xp], f[Kills], f[Deaths], f[Killstreak], f[Rank],
				f[MemberType], Str(Num(f[Cash])), f[Owned], ValidTill(f[RentedUntil])) + "\n" + f[Clans];
		}
	}

	// POST data = "name§password§kills§xp§deaths§killstreak§" + "wid&kills&xp$..." (each number in WM.UserScore's
	// encoding). Adds kills, XP and deaths, keeps the highest killstreak, adds the per-weapon kills and XP.
	static string SaveUserScore(Dictionary<string, string> form)
	{
		string[] d = Field(form, "data").Split('§');
		if (d.Length < 6 || d[0].Length == 0)
		{
			return "Refused: bad data";
		}
		long kills, xp, deaths, streak;
		List<long[]> stats = new List<long[]>();
		try
		{
			kills = WM.UserScore.ConvertFromStringToInt(d[2]);
			xp = WM.UserScore.ConvertFromStringToInt(d[3]);
			deaths = WM.UserScore.ConvertFromStringToInt(d[4]);
			streak = WM.UserScore.ConvertFromStringToInt(d[5]);
			if (d.Length > 6)
			{
				foreach (string w in d[6].Split('$'))
				{
					string[] s = w.Split('&');
					if (s.Length == 3)
					{
						stats.Add(new long[] { WM.UserScore.ConvertFromStringToInt(s[0]), WM.UserScore.ConvertFromStringToInt(s[1]), WM.UserScore.ConvertFromStringToInt(s[2]) });
					}
				}
			}
		}
		catch (Exception)
		{
			return "Refused: bad data";
		}
		lock (accountLock)
		{
			List<string> lines = ReadAccountLines();
			int i = Find(lines, f => f[Name] == d[0] && f[Password] == d[1]);
			if (i < 0)
			{
				return "Refused: unknown user";
			}
			string[] f = Fields(lines[i]);
			f[Kills] = Str(Num(f[Kills]) + kills);
			f[Xp] = Str(Num(f[Xp]) + xp);
			f[Deaths] = Str(Num(f[Deaths]) + deaths);
			f[Killstreak] = Str(Math.Max(Num(f[Killstreak]), streak));
			// Per-weapon stats: "id:kills:xp" entries, comma-separated.
			List<string> ws = new List<string>();
			foreach (string e in f[WeaponStats].Split(','))
			{
				if (e.Length > 0)
				{
					ws.Add(e);
				}
			}
			foreach (long[] s in stats)
			{
				int at = ws.FindIndex(e => e.Split(':')[0] == Str(s[0]));
				string[] old = at < 0 ? new[] { Str(s[0]), "0", "0" } : ws[at].Split(':');
				string entry = Str(s[0]) + ":" + Str(Num(old[1]) + s[1]) + ":" + Str(Num(old.Length > 2 ? old[2] : "0") + s[2]);
				if (at < 0)
				{
					ws.Add(entry);
				}
				else
				{
					ws[at] = entry;
				}
			}
			f[WeaponStats] = string.Join(",", ws);
			lines[i] = string.Join("\t", f);
			WriteAccountLines(lines);
			return "OK";
		}
	}

	// ---- armory ----

	class Item
	{
		public int id = -1;
		public long price;
		public string category = string.Empty;
	}

	// The entries of web/Game/Production/WepConf.txt: ID, XP (the price) and Category of each "§" block.
	static List<Item> LoadItems()
	{
		List<Item> items = new List<Item>();
		string conf = Path.Combine(root, "Game", "Production", "WepConf.txt");
		foreach (string chunk in File.ReadAllText(conf, utf8).Split('§'))
		{
			Item it = new Item();
			bool hasId = false;
			foreach (string line in chunk.Split('\n'))
			{
				int c = line.IndexOf(':');
				if (c < 0)
				{
					continue;
				}
				string key = line.Substring(0, c).Replace(" ", string.Empty).Trim();
				string val = line.Substring(c + 1).Replace(" ", string.Empty).Trim();
				if (key == "ID")
				{
					hasId = int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out it.id);
				}
				if (key == "XP")
				{
					long.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out it.price);
				}
				if (key == "Category")
				{
					it.category = val.ToUpperInvariant();
				}
			}
			if (hasId)
			{
				items.Add(it);
			}
		}
		return items;
	}

	// POST data = "hash,item", action = "Write" (buy weapon ID item) or "Upgrade" (rent the upgrade for item days).
	// Success: "cash§owned IDs§valid-till text"; a refusal is one line without "§", which ReadWriteArmory ignores.
	static string ArmoryMenuActions(Dictionary<string, string> form)
	{
		string data = Field(form, "data");
		string action = Field(form, "action");
		int comma = data.LastIndexOf(',');
		int item;
		if (comma < 1 || !int.TryParse(data.Substring(comma + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out item))
		{
			return "Refused: bad data";
		}
		string hash = data.Substring(0, comma);
		List<Item> items = LoadItems();
		lock (accountLock)
		{
			List<string> lines = ReadAccountLines();
			int i = Find(lines, f => f[Hash] == hash);
			if (i < 0)
			{
				return "Refused: unknown account";
			}
			string[] f = Fields(lines[i]);
			long cash = Num(f[Cash]);
			if (action == "Write")
			{
				Item it = items.Find(x => x.id == item);
				if (it == null || Array.IndexOf(BuyableCategories, it.category) < 0 || it.price < 0)
				{
					return "Refused: no such item";
				}
				if (Array.IndexOf(f[Owned].Split(','), Str(item)) >= 0)
				{
					return "Refused: already owned";
				}
				if (cash < it.price)
				{
					return "Refused: not enough cash";
				}
				cash -= it.price;
				f[Owned] = f[Owned].Length == 0 ? Str(item) : f[Owned] + "," + Str(item);
			}
			else if (action == "Upgrade")
			{
				Item it = items.Find(x => x.id == UpgradeId);
				if (it == null || it.price < 0)
				{
					return "Refused: no such upgrade";
				}
				if (item < 1)
				{
					return "Refused: no days";
				}
				long cost = it.price * item;
				if (cash < cost)
				{
					return "Refused: not enough cash";
				}
				cash -= cost;
				DateTime from = DateTime.UtcNow;
				DateTime until;
				if (DateTime.TryParse(f[RentedUntil], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out until) && until > from)
				{
					from = until;
				}
				f[RentedUntil] = from.AddDays(item).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
			}
			else
			{
				return "Refused: unknown action";
			}
			f[Cash] = Str(cash);
			lines[i] = string.Join("\t", f);
			WriteAccountLines(lines);
			return Str(cash) + "§" + f[Owned] + "§" + ValidTill(f[RentedUntil]);
		}
	}
}
