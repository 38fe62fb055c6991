// Placeholders for the art the scripts' inspector fields would hold: blank named textures, silent
// named clips and one GUI skin with every style the scripts ask for by name.
using System;
using System.Reflection;
using UnityEngine;

namespace GameHost
{
	public static class Art
	{
		static GUISkin skin;

		public static Texture2D Tex(string name)
		{
			Texture2D t = new Texture2D(1, 1);
			t.name = name;
			return t;
		}

		public static Texture2D[] Frames(string name, int count)
		{
			Texture2D[] a = new Texture2D[count];
			for (int i = 0; i < count; i++)
			{
				a[i] = Tex(name + (i + 1));
			}
			return a;
		}

		public static AudioClip Clip(string name)
		{
			return new AudioClip { name = name };
		}

		/// <summary>The game's one skin (GameMenu hands it to the menus; the boot objects hold it too).</summary>
		public static GUISkin Skin
		{
			get
			{
				if ((object)skin == null)
				{
					skin = MakeSkin();
				}
				return skin;
			}
		}

		// Style names the scripts look up with GetStyle (the built-in ones are the skin's own).
		static readonly string[] customStyles =
		{
			"Text", "Button2", "Stats", "labelStyle2", "labelStyle3", "labelTextShadow", "buttonText", "buttonTextShadow",
			"toggleText", "toggleTextShadow", "radioToggle", "textStyle1", "textStyle1Shadow", "textStyle2", "textStyle2Shadow",
			"textContainerTitle", "textContainerText", "animationText", "animationTextShadow", "animationPercentage",
			"NameLabel", "NameLabelShadow", "windowTitle", "windowTitleShadow", "windowTitleBackground", "windowTitleOverlay",
			"animationBackground", "imageFrame", "separator"
		};

		static GUISkin MakeSkin()
		{
			GUISkin s = new GUISkin();
			s.name = "GameSkin";
			s.font = new Font();
			s.font.name = "GameFont";
			GUIStyle[] styles = new GUIStyle[customStyles.Length];
			for (int i = 0; i < customStyles.Length; i++)
			{
				string n = customStyles[i];
				GUIStyle st = new GUIStyle();
				st.name = n;
				st.font = s.font;
				st.normal.textColor = n.EndsWith("Shadow") ? Color.black : Color.white;
				st.fontSize = n.StartsWith("button") || n.StartsWith("animation") || n.StartsWith("windowTitle") ? 20 : n.StartsWith("textContainerTitle") ? 18 : 14;
				st.alignment = n.StartsWith("button") || n == "Button2" || n.StartsWith("windowTitle") || n.StartsWith("animationPercentage") ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft;
				styles[i] = st;
			}
			s.customStyles = styles;
			return s;
		}

		/// <summary>
		/// Fills the inspector-visible fields a script left empty: textures and clips with placeholders named after the
		/// field, skins with the game's skin. Hidden fields ([HideInInspector]) stay as the code sets them.
		/// </summary>
		public static T Fill<T>(T c) where T : Component
		{
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.GetCustomAttribute<HideInInspector>() != null || f.GetValue(c) != null)
					{
						continue;
					}
					if (f.FieldType == typeof(Texture) || f.FieldType == typeof(Texture2D))
					{
						f.SetValue(c, Tex(f.Name));
					}
					else if (f.FieldType == typeof(AudioClip))
					{
						f.SetValue(c, Clip(f.Name));
					}
					else if (f.FieldType == typeof(GUISkin))
					{
						f.SetValue(c, Skin);
					}
				}
			}
			return c;
		}

		public static T Add<T>(GameObject go) where T : Component
		{
			return Fill(go.AddComponent<T>());
		}

		public static GameObject Child(GameObject parent, string name)
		{
			GameObject g = new GameObject(name);
			g.transform.parent = parent.transform;
			g.transform.localPosition = Vector3.zero;
			return g;
		}
	}
}
