// The scenes the host registers (registration order = scene index): the boot scene (index 0) that
// the player opens with, and "MainMenu" that InitialScreen loads once GameMenu has the bundles.
using System.Collections.Generic;
using UnityEngine;

namespace GameHost
{
	/// <summary>Which boot scene a start builds.</summary>
	public enum Build
	{
		/// <summary>The site build: the "CheckURL" object with CheckURL (demoVersion false).</summary>
		Site,
		/// <summary>The portal build: CheckURL with demoVersion true and KongVersion, on "Kongregate".</summary>
		Portal,
		/// <summary>Behind the site lock (tries and tests): the boot scene without its lock object.</summary>
		BehindLock
	}

	public static class Scenes
	{
		public const string Boot = "Boot";
		public const string MainMenu = "MainMenu";

		/// <summary>The variant the boot scene is built as (read each time it is built).</summary>
		public static Build build = Build.Site;

		static bool registered;

		/// <summary>Registers the prefabs and the scenes, once.</summary>
		public static void RegisterAll()
		{
			if (registered)
			{
				return;
			}
			registered = true;
			Prefabs.RegisterAll();
			Engine.RegisterScene(Boot, BuildBoot);
			Engine.RegisterScene(MainMenu, BuildMainMenu);
			Match.RegisterScenes();
		}

		/// <summary>Registers everything and loads the boot scene as that variant.</summary>
		public static void Start(Build variant)
		{
			build = variant;
			RegisterAll();
			Engine.LoadFirstScene(Boot);
		}

		/// <summary>
		/// "DownloadBundles" (GameMenu), "InitialScreen" (its gm, am), "AccountManager" (tag "AccountManager",
		/// AccountManager + CookieCutter) and the site lock: "CheckURL" (CheckURL, demoVersion false), or in
		/// the portal build "Kongregate" (the object CheckURL's demo page message names) with CheckURL (demoVersion
		/// true) and KongVersion. The lock deactivates the other boot objects.
		/// </summary>
		public static void BuildBoot()
		{
			GameObject bundles = new GameObject("DownloadBundles");
			GameMenu gm = Art.Add<GameMenu>(bundles);

			GameObject account = new GameObject("AccountManager");
			account.tag = "AccountManager";
			AccountManager am = Art.Add<AccountManager>(account);
			Art.Add<CookieCutter>(account);

			GameObject screen = new GameObject("InitialScreen");
			InitialScreen initial = Art.Add<InitialScreen>(screen);
			initial.gm = gm;
			initial.am = am;

			if (build == Build.BehindLock)
			{
				return;
			}
			List<GameObject> others = new List<GameObject> { bundles, account, screen };
			GameObject lockObject = new GameObject(build == Build.Portal ? "Kongregate" : "CheckURL");
			CheckURL check = Art.Add<CheckURL>(lockObject);
			check.demoVersion = build == Build.Portal;
			check.objectsToDeactivate = new List<GameObject>(others);
			if (build == Build.Portal)
			{
				KongVersion kong = Art.Add<KongVersion>(lockObject);
				kong.objectsToDeactivate = new List<GameObject>(others);
			}
		}

		/// <summary>The menu's scene holds only its camera: GameMenu brings _Network and _xXx8 into it.</summary>
		public static void BuildMainMenu()
		{
			MakeCamera();
		}

		static GameObject MakeCamera()
		{
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(0f, 1f, -10f);
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioListener>();
			return camera;
		}
	}
}
