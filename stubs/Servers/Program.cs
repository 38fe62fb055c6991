// Runs one of the stand-ins of the game's servers alone:
//   web [port] [webRoot]   the web backend (default port 8080, 0 = any free one; webRoot found from the current folder upward)
//   photon [port]          the Photon server (default port 5055)
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

static class Program
{
	static int Main(string[] args)
	{
		string what = args.Length > 0 ? args[0] : "web";
		int port = args.Length > 1 ? int.Parse(args[1]) : -1;
		switch (what)
		{
			case "web":
				string webRoot = args.Length > 2 ? args[2] : FindWebRoot();
				if (webRoot == null)
				{
					Console.Error.WriteLine("web/ not found; give it: web PORT WEBROOT");
					return 1;
				}
				Console.WriteLine("web " + WebServer.Start(webRoot, port < 0 ? 8080 : port) + " serving " + Path.GetFullPath(webRoot));
				WaitForSignal();
				WebServer.Stop();
				return 0;
			case "photon":
				PhotonServer.Run(port);
				return 0;
			default:
				Console.Error.WriteLine("usage: web [port] [webRoot] | photon [port]");
				return 2;
		}
	}

	static void WaitForSignal()
	{
		ManualResetEventSlim done = new ManualResetEventSlim();
		using (PosixSignalRegistration i = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); }))
		using (PosixSignalRegistration t = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); }))
		{
			done.Wait();
		}
	}

	static string FindWebRoot()
	{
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
}
