// Stand-in for Unity's immediate-mode GUI (UnityEngine: GUI, GUILayout, GUILayoutUtility, GUIUtility,
// GUIStyle, GUIStyleState, GUISkin, GUIContent, GUILayoutOption, Event, EventType, TextAnchor,
// ScaleMode, Font) and the GUIText/GUITexture components, plus the host's screen API (GUIHost).
// Each OnGUI pass records what is drawn (kind, screen rect, text, texture name); the last Repaint
// pass is the screen listing, and the host's clicks and typing are delivered as events to the
// controls of that listing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's immediate-mode GUI without drawing anything. Each control records an item
	/// with its screen rect, text and texture name. Every frame, the internal IMGUI class runs
	/// these passes in order: a Layout pass; press and release passes for a click the host aimed at
	/// the listing; passes for the frame's keys and typed characters; and a Repaint pass whose
	/// items become the listing. Buttons, toggles and sliders respond only to the host's clicks and
	/// typing. Text fields also take key events while focused. Automatic layout approximates
	/// Unity's by reusing the group sizes recorded in the frame's Layout pass.
	/// </summary>
	public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, Repaint = 7, Layout = 8, Used = 12 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class Font : Object
	{
	}

	public class Event
	{
		public static Event current { get; internal set; }

		public EventType type { get; internal set; }
		internal Vector2 screenPos;
		internal char character;
		// In GUI coordinates of the current group, area, scroll view or window, like every rect.
		public Vector2 mousePosition { get { return screenPos - IMGUI.offset; } }
		public KeyCode keyCode { get; internal set; }
		public int button { get; internal set; }
		public int clickCount { get; internal set; }

		public void Use()
		{
			type = EventType.Used;
		}
	}

	[Serializable]
	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent() { }
		public GUIContent(string text) { this.text = text ?? ""; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip ?? ""; }
	}

	[Serializable]
	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public int fontSize;
		public TextAnchor alignment;
		public Font font;
		public bool richText;
		public float fixedWidth;
		public float fixedHeight;

		static GUIStyle noneStyle;
		public static GUIStyle none { get { return noneStyle ?? (noneStyle = new GUIStyle { name = "none" }); } }

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			normal = new GUIStyleState { textColor = other.normal.textColor };
			hover = new GUIStyleState { textColor = other.hover.textColor };
			active = new GUIStyleState { textColor = other.active.textColor };
			fontSize = other.fontSize;
			alignment = other.alignment;
			font = other.font;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}

		// A style given by name is looked up in the current skin.
		public static implicit operator GUIStyle(string styleName) { return GUI.skin.GetStyle(styleName); }

		/// <summary>
		/// Unlike Unity, which measures with the style's font and padding, the size here is
		/// estimated. Width is 0.55 of the font size per character of the longest line; height is
		/// 1.3 of it per line, with size 13 when none is set. Any style but none adds 8 by 6, and
		/// fixed sizes override the result. So "Hi" at the default size gives about 22.3 by 22.9.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			Vector2 s = IMGUI.TextSize(content == null ? "" : content.text, fontSize);
			if (content != null && content.image != null)
			{
				s.x += content.image.width;
				s.y = Mathf.Max(s.y, content.image.height);
			}
			if (this != none) { s.x += 8f; s.y += 6f; }
			if (fixedWidth > 0f) s.x = fixedWidth;
			if (fixedHeight > 0f) s.y = fixedHeight;
			return s;
		}

		// Drawing in the Repaint pass records the content as an item of the listing.
		public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
		{
			if (Event.current == null || Event.current.type != EventType.Repaint) return;
			IMGUI.Item it = IMGUI.Record("item", position, content == null ? "" : content.text, content == null ? null : content.image);
			it.on = on;
		}
		public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
		{
			Draw(position, new GUIContent(text), isHover, isActive, on, hasKeyboardFocus);
		}

		public override string ToString() { return name; }
	}

	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = IMGUI.Builtin("box");
		public GUIStyle button = IMGUI.Builtin("button");
		public GUIStyle toggle = IMGUI.Builtin("toggle");
		public GUIStyle label = IMGUI.Builtin("label");
		public GUIStyle textField = IMGUI.Builtin("textfield");
		public GUIStyle window = IMGUI.Builtin("window");
		public GUIStyle[] customStyles = new GUIStyle[0];
		readonly HashSet<string> missing = new HashSet<string>();

		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { box, button, toggle, label, textField, window })
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			if (customStyles != null)
				foreach (GUIStyle s in customStyles)
					if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			if (missing.Add(styleName ?? "")) Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return GUIStyle.none;
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly bool isWidth;
		internal readonly float value;
		internal GUILayoutOption(bool isWidth, float value) { this.isWidth = isWidth; this.value = value; }
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin currentSkin;
		static GUISkin defaultSkin;
		public static GUISkin skin
		{
			get
			{
				if ((object)currentSkin != null) return currentSkin;
				return defaultSkin ?? (defaultSkin = new GUISkin { name = "default" });
			}
			set { currentSkin = value; }
		}
		/// <summary>
		/// Unlike Unity, which tints drawing with this colour, only its alpha is read here: items
		/// recorded while it is 0 or less are listed as hidden.
		/// </summary>
		public static Color color = Color.white;
		public static bool enabled = true;
		public static int depth;

		public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
		/// <summary>
		/// The style is ignored, unlike Unity, which draws the label with it; only the text and
		/// image are recorded.
		/// </summary>
		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			if (content == null) content = new GUIContent();
			IMGUI.Record("label", position, content.text, content.image);
		}

		public static void Box(Rect position, string text) { Box(position, text, skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { IMGUI.Record("box", position, text, null); }

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image, ""), style); }
		/// <summary>
		/// Unlike Unity, where any press and release inside the rect clicks the button, only a host
		/// click resolved to this control counts. It comes as a press pass followed by a release
		/// pass, so a real Mouse0 press from Input alone never makes this return true.
		/// </summary>
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			return IMGUI.Clicked(IMGUI.Control("button", position, content));
		}

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, text, skin.toggle); }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			IMGUI.Item it = IMGUI.Control("toggle", position, new GUIContent(text));
			if (IMGUI.Clicked(it)) value = !value;
			it.on = value;
			return value;
		}

		public static string TextField(Rect position, string text, int maxLength) { return TextField(position, text, maxLength, skin.textField); }
		/// <summary>
		/// Unlike Unity, there is no cursor or selection, and the style is ignored. Characters are
		/// appended at the end, Backspace drops the last one, and other editing keys do nothing. A
		/// whole string typed by the host replaces the text before the length limit is applied.
		/// </summary>
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			return IMGUI.DoTextField(IMGUI.Control("textfield", position, new GUIContent("")), text, maxLength);
		}

		/// <summary>
		/// Unlike Unity, the thumb cannot be dragged. The value changes only through a number typed
		/// by the host and is clamped to the range, so 150 with 0..100 gives 100.
		/// </summary>
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return IMGUI.DoSlider(IMGUI.Control("slider", position, new GUIContent("")), value, leftValue, rightValue);
		}

		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
		/// <summary>
		/// The scale mode is ignored, unlike Unity, which stretches, crops or fits the image with
		/// it; the rect is recorded exactly as given.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { IMGUI.Record("texture", position, "", image); }
		/// <summary>
		/// The texture coordinates and the blending flag are ignored; the whole rect is recorded
		/// with the texture's name, as for DrawTexture.
		/// </summary>
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { IMGUI.Record("texture", position, "", image); }

		public static void BeginGroup(Rect position) { IMGUI.PushClip(position); }
		public static void EndGroup() { IMGUI.PopClip(); }

		/// <summary>
		/// Unlike Unity, which calls the window function later, together with the other windows,
		/// and lets the user drag the window, the function runs at once. Its layout area is inset
		/// by 8 pixels on each side, and the rect comes back unchanged.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			IMGUI.Record("window", clientRect, text, null);
			IMGUI.PushClip(clientRect);
			IMGUI.BeginRoot(8f, 8f, clientRect.width - 16f, clientRect.height - 16f);
			try
			{
				func(id);
			}
			finally
			{
				IMGUI.EndRoot();
				IMGUI.PopClip();
			}
			return clientRect;
		}
		// Windows are drawn where their OnGUI calls them, so the order is the call order and this
		// has nothing to move.
		public static void BringWindowToBack(int windowID) { }

		public static void SetNextControlName(string name) { IMGUI.nextName = name; }
		public static void FocusControl(string name) { IMGUI.Focus(name); }
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(true, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(false, height); }

		public static void Label(string text, params GUILayoutOption[] options) { Label(new GUIContent(text), GUI.skin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(text), style, options); }
		public static void Label(Texture image, params GUILayoutOption[] options) { Label(new GUIContent(image, ""), GUI.skin.label, options); }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(image, ""), style, options); }
		static void Label(GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			GUI.Label(IMGUI.Place(style.CalcSize(content), options), content, style);
		}

		public static void Box(string text, params GUILayoutOption[] options)
		{
			GUIContent c = new GUIContent(text);
			GUI.Box(IMGUI.Place(GUI.skin.box.CalcSize(c), options), text, GUI.skin.box);
		}

		public static bool Button(string text, params GUILayoutOption[] options) { return Button(text, GUI.skin.button, options); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUIContent c = new GUIContent(text);
			return GUI.Button(IMGUI.Place(style.CalcSize(c), options), c, style);
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return GUI.HorizontalSlider(IMGUI.Place(new Vector2(100f, 12f), options), value, leftValue, rightValue);
		}

		public static void Space(float pixels) { IMGUI.Space(pixels); }
		public static void FlexibleSpace() { IMGUI.Flexible(); }

		public static void BeginHorizontal(params GUILayoutOption[] options) { IMGUI.BeginGroup(true, 0f, options); }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { IMGUI.BeginGroup(true, IMGUI.Pad(style), options); }
		public static void EndHorizontal() { IMGUI.EndGroup(); }
		public static void BeginVertical(params GUILayoutOption[] options) { IMGUI.BeginGroup(false, 0f, options); }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { IMGUI.BeginGroup(false, IMGUI.Pad(style), options); }
		public static void EndVertical() { IMGUI.EndGroup(); }

		public static void BeginArea(Rect screenRect) { BeginArea(screenRect, "", GUIStyle.none); }
		public static void BeginArea(Rect screenRect, string text) { BeginArea(screenRect, text, GUIStyle.none); }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style)
		{
			float pad = IMGUI.Pad(style) * 2f;
			if (pad > 0f || !string.IsNullOrEmpty(text)) IMGUI.Record("area", screenRect, text, null);
			IMGUI.PushClip(screenRect);
			IMGUI.BeginRoot(pad, pad, screenRect.width - 2f * pad, screenRect.height - 2f * pad);
		}
		public static void EndArea()
		{
			IMGUI.EndRoot();
			IMGUI.PopClip();
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, false, false, options); }
		/// <summary>
		/// Unlike Unity, the scroll position is returned unchanged, since nothing here scrolls, and
		/// alwaysShowHorizontal is ignored. The view's natural size is the content size recorded in
		/// the Layout pass plus 16 pixels each way.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			IMGUI.BeginScroll(scrollPosition, alwaysShowVertical, options);
			return scrollPosition;
		}
		public static void EndScrollView() { IMGUI.EndScroll(); }
	}

	public class GUILayoutUtility
	{
		public static Rect GetRect(GUIContent content, GUIStyle style) { return IMGUI.Place(style.CalcSize(content), null); }
		public static Rect GetLastRect() { return IMGUI.lastRect; }
	}

	public class GUIUtility
	{
		/// <summary>
		/// Unlike Unity, which rotates the whole GUI matrix, only the centre of each later rect is
		/// moved by the rotation; recorded rects keep their width and height and stay upright.
		/// </summary>
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { IMGUI.Rotate(angle, pivotPoint); }
	}

	// A 2D text on the screen: transform.position is in viewport units (0..1, y up), pixelOffset in
	// pixels.
	public class GUIText : Behaviour
	{
		public string text = "";
		public int fontSize;
		public Vector2 pixelOffset;
		public Color color = Color.white;
		Material mat;

		// Like a font's own material: there is always one to read, copy or tint.
		public Material material
		{
			get { return mat ?? (mat = new Material(Shader.Find("GUI/Text Shader"))); }
			set { mat = value; }
		}
		public bool richText = true;

		// Screen pixels, y up from the bottom, text anchored at its upper left corner.
		public Rect GetScreenRect()
		{
			Vector3 p = transform.position;
			Vector2 s = IMGUI.TextSize(richText ? IMGUI.StripTags(text) : text, fontSize);
			float x = p.x * Screen.width + pixelOffset.x, top = p.y * Screen.height + pixelOffset.y;
			return new Rect(x, top - s.y, s.x, s.y);
		}
	}

	// A 2D image on the screen: centred on transform.position (viewport units) with localScale
	// times the screen size, grown by pixelInset.
	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;

		internal Rect ScreenRect()
		{
			Vector3 p = transform.position, s = transform.localScale;
			float w = s.x * Screen.width, h = s.y * Screen.height;
			return new Rect(p.x * Screen.width - w / 2f + pixelInset.x, p.y * Screen.height - h / 2f + pixelInset.y, w + pixelInset.width, h + pixelInset.height);
		}
	}

	// The host's view of the screen: what the last Repaint pass drew, and clicks/typing on it.
	public static class GUIHost
	{
		public static string Listing() { return IMGUI.Listing(); }
		public static string Click(string target) { return IMGUI.Click(target); }
		public static string Type(int n, string text) { return IMGUI.Type(n, text); }
	}

	internal static class IMGUI
	{
		internal sealed class Item
		{
			public string kind, text = "", tex, name, caption, tooltip, current;
			public Rect rect;
			public int control = -1;
			public bool enabled = true, on, hidden, isCaption, clipped;
			public float value, min, max;

			public string Label()
			{
				if (!string.IsNullOrEmpty(text)) return text;
				if (!string.IsNullOrEmpty(caption)) return caption;
				return tooltip ?? "";
			}
		}

		sealed class Group
		{
			public bool horiz, root;
			public float x, y, w = -1f, h = -1f, pad;
			public float cursor, natAcross, flexUsed, share;
			public int n, flex, rec;
			public bool fixW, fixH;
			public float optW, optH;
			public Rect outer;
			public bool isScroll;
		}

		struct Rec
		{
			public float along, across;
			public int flex;
		}

		sealed class Pending
		{
			public int control;
			public string kind, label;
			public Rect rect;
			public Vector2 pos;
			public int queuedAt = -1, resolved = -1;
			public string text;
			public bool done;
		}

		const float Spacing = 4f;
		static readonly Regex Tags = new Regex("</?(color|b|i|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

		// this pass
		static List<Item> items = new List<Item>();
		static int controlCount;
		internal static string nextName;
		internal static Vector2 offset;
		static readonly List<KeyValuePair<Vector2, Rect>> clips = new List<KeyValuePair<Vector2, Rect>>();
		static Rect clip;
		static readonly List<Group> groups = new List<Group>();
		static List<Rec> recs = new List<Rec>();
		static List<Rec> layoutRecs = new List<Rec>();
		internal static Rect lastRect;
		static float ma = 1f, mb, mc, md = 1f, mtx, mty;
		static bool namedFocusTaken;

		// frame state
		static int frameNo;
		static List<Item> listing = new List<Item>();
		static List<Item> layoutItems = new List<Item>();
		static readonly Queue<Pending> clicks = new Queue<Pending>();
		static readonly List<Pending> typings = new List<Pending>();
		static Pending press;
		static int pressControl = -1;
		static bool pressFound;
		static int focusIndex = -1;
		static string focusName;
		static bool ownRelease, pressPosted;

		// A fresh engine (Engine.Reset) shows nothing yet and has no clicks or typing pending.
		internal static void Reset()
		{
			listing = new List<Item>();
			layoutItems = new List<Item>();
			clicks.Clear();
			typings.Clear();
		}

		internal static GUIStyle Builtin(string name) { return new GUIStyle { name = name, normal = new GUIStyleState { textColor = Color.white } }; }
		internal static float Pad(GUIStyle style) { return style == null || style == GUIStyle.none ? 0f : 4f; }
		internal static string StripTags(string s) { return string.IsNullOrEmpty(s) ? "" : Tags.Replace(s, ""); }

		internal static Vector2 TextSize(string text, int fontSize)
		{
			float fs = fontSize > 0 ? fontSize : 13f;
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			return new Vector2(longest * fs * 0.55f, lines.Length * fs * 1.3f);
		}

		// ---- frame and passes ----

		internal static void RunFrame(Action callAllOnGUI)
		{
			frameNo++;
			Vector2 mouse = MouseNow();
			press = clicks.Count > 0 && clicks.Peek().queuedAt >= 0 && frameNo > clicks.Peek().queuedAt + 2 ? clicks.Dequeue() : null;
			pressControl = -1;
			pressFound = false;

			Pass(callAllOnGUI, new Event { type = EventType.Layout, screenPos = mouse });
			layoutItems = items;
			ResolveTypings();
			if (press != null)
			{
				pressControl = Resolve(layoutItems, press);
				Pass(callAllOnGUI, new Event { type = EventType.MouseDown, screenPos = press.pos, button = 0, clickCount = 1 });
				Pass(callAllOnGUI, new Event { type = EventType.MouseUp, screenPos = press.pos, button = 0, clickCount = 1 });
			}
			foreach (KeyCode k in Input.keysDownThisFrame.ToArray())
			{
				int b = MouseButton(k);
				if (b == 0 && press != null && pressPosted) continue;
				if (b >= 0) Pass(callAllOnGUI, new Event { type = EventType.MouseDown, screenPos = mouse, button = b, clickCount = 1 });
				else Pass(callAllOnGUI, new Event { type = EventType.KeyDown, screenPos = mouse, keyCode = k });
			}
			foreach (char ch in Input.typedThisFrame ?? "")
				Pass(callAllOnGUI, new Event { type = EventType.KeyDown, screenPos = mouse, keyCode = KeyCode.None, character = ch });
			foreach (KeyCode k in Input.keysUpThisFrame.ToArray())
			{
				int b = MouseButton(k);
				if (b == 0 && ownRelease) continue;
				if (b >= 0) Pass(callAllOnGUI, new Event { type = EventType.MouseUp, screenPos = mouse, button = b, clickCount = 1 });
			}
			Pass(callAllOnGUI, new Event { type = EventType.Repaint, screenPos = press != null ? press.pos : mouse });
			listing = items;
			Event.current = null;
			typings.RemoveAll(t => t.done);
			ownRelease = false;
			if (press != null && pressPosted)
			{
				Engine.Post(() => Input.Release(KeyCode.Mouse0));
				ownRelease = true;
			}
			press = null;
			pressControl = -1;
			pressPosted = false;
			if (clicks.Count > 0 && clicks.Peek().queuedAt < 0) MoveTo(clicks.Peek());
			if (clicks.Count > 0 && frameNo == clicks.Peek().queuedAt + 2 && !Input.GetMouseButton(0))
			{
				Engine.Post(() => Input.Press(KeyCode.Mouse0));
				pressPosted = true;
			}
		}

		static void Pass(Action callAllOnGUI, Event e)
		{
			Event.current = e;
			items = new List<Item>();
			controlCount = 0;
			nextName = null;
			namedFocusTaken = false;
			recs = new List<Rec>();
			ScriptStart();
			try
			{
				callAllOnGUI();
			}
			finally
			{
				if (e.type == EventType.Layout) layoutRecs = recs;
				Captions(items);
				ScriptStart();
			}
		}

		// Resets what one OnGUI leaves behind (groups, areas, rotation, a disabled GUI) so the next starts clean.
		internal static void ScriptStart()
		{
			GUI.enabled = true;
			clips.Clear();
			offset = Vector2.zero;
			clip = new Rect(0f, 0f, Screen.width, Screen.height);
			groups.Clear();
			groups.Add(new Group { root = true, w = Screen.width, h = Screen.height, rec = -1 });
			ma = 1f; mb = 0f; mc = 0f; md = 1f; mtx = 0f; mty = 0f;
			lastRect = new Rect(0f, 0f, 0f, 0f);
		}

		static int MouseButton(KeyCode k)
		{
			if (k == KeyCode.Mouse0) return 0;
			if (k == KeyCode.Mouse1) return 1;
			if (k == KeyCode.Mouse2) return 2;
			return -1;
		}

		// ---- recording ----

		static Rect ToScreen(Rect local)
		{
			Rect r = new Rect(local.x + offset.x, local.y + offset.y, local.width, local.height);
			if (ma == 1f && mb == 0f && mc == 0f && md == 1f && mtx == 0f && mty == 0f) return r;
			Vector2 c = new Vector2(r.x + r.width / 2f, r.y + r.height / 2f);
			Vector2 t = new Vector2(ma * c.x + mb * c.y + mtx, mc * c.x + md * c.y + mty);
			return new Rect(t.x - r.width / 2f, t.y - r.height / 2f, r.width, r.height);
		}

		internal static Item Record(string kind, Rect local, string text, Texture tex)
		{
			Item it = new Item { kind = kind, rect = ToScreen(local), text = text ?? "", tex = tex != null ? tex.name ?? "" : null, hidden = GUI.color.a <= 0f };
			it.clipped = it.rect.x > clip.x + clip.width || it.rect.x + it.rect.width < clip.x || it.rect.y > clip.y + clip.height || it.rect.y + it.rect.height < clip.y;
			if (kind == "texture" && it.tex == null) it.tex = "";
			items.Add(it);
			return it;
		}

		internal static Item Control(string kind, Rect local, GUIContent content)
		{
			if (content == null) content = new GUIContent();
			Item it = Record(kind, local, content.text, content.image);
			it.tooltip = content.tooltip;
			it.control = controlCount++;
			it.enabled = GUI.enabled;
			it.name = nextName;
			nextName = null;
			return it;
		}

		// An empty button or toggle takes its caption from the text drawn on or right beside it
		// (the game draws its button texts as separate labels).
		static void Captions(List<Item> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				Item c = list[i];
				if (c.control < 0 || (c.kind != "button" && c.kind != "toggle") || c.text != "") continue;
				Rect near = new Rect(c.rect.x - 8f, c.rect.y - 8f, c.rect.width + 16f, c.rect.height + 16f);
				for (int j = i + 1; j < list.Count && j <= i + 6 && list[j].control < 0; j++)
				{
					if (c.caption == null && list[j].text != "" && Overlaps(near, list[j].rect)) c.caption = list[j].text;
					if (c.caption != null && list[j].text == c.caption) list[j].isCaption = true;
				}
			}
		}

		static bool Overlaps(Rect a, Rect b)
		{
			return a.x < b.x + b.width && b.x < a.x + a.width && a.y < b.y + b.height && b.y < a.y + a.height;
		}

		// ---- controls ----

		internal static bool Clicked(Item it)
		{
			Event e = Event.current;
			if (e == null || press == null || it.control != pressControl || !it.enabled) return false;
			if (e.type == EventType.MouseDown)
			{
				pressFound = true;
				e.Use();
			}
			else if (e.type == EventType.MouseUp && pressFound)
			{
				e.Use();
				return true;
			}
			return false;
		}

		internal static string DoTextField(Item it, string text, int maxLength)
		{
			text = text ?? "";
			Event e = Event.current;
			string typed = TakeTyped(it);
			if (typed != null) text = typed;
			if (e != null && press != null && it.control == pressControl && it.enabled && e.type == EventType.MouseDown)
			{
				focusIndex = it.control;
				focusName = it.name;
				e.Use();
			}
			if (e != null && e.type == EventType.KeyDown && it.enabled && Focused(it))
			{
				char ch = e.character;
				if (ch == '\0' && e.keyCode == KeyCode.Backspace)
				{
					if (text.Length > 0) text = text.Substring(0, text.Length - 1);
					e.Use();
				}
				else if (ch != '\0' && !char.IsControl(ch))
				{
					text += ch;
					e.Use();
				}
			}
			if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
			it.current = text;
			return text;
		}

		internal static float DoSlider(Item it, float value, float left, float right)
		{
			string typed = TakeTyped(it);
			float v;
			if (typed != null && float.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) value = v;
			value = Mathf.Clamp(value, Mathf.Min(left, right), Mathf.Max(left, right));
			if (Event.current != null && press != null && it.control == pressControl && it.enabled && Event.current.type == EventType.MouseDown) Event.current.Use();
			it.value = value;
			it.min = left;
			it.max = right;
			return value;
		}

		static bool Focused(Item it)
		{
			if (focusName != null)
			{
				if (it.name != focusName || namedFocusTaken) return false;
				namedFocusTaken = true;
				return true;
			}
			return it.control == focusIndex;
		}

		internal static void Focus(string name)
		{
			focusName = string.IsNullOrEmpty(name) ? null : name;
			focusIndex = -1;
		}

		static string TakeTyped(Item it)
		{
			if (!it.enabled) return null;
			bool layout = Event.current != null && Event.current.type == EventType.Layout;
			foreach (Pending t in typings)
			{
				if (t.done) continue;
				bool match = layout ? t.control == it.control && t.kind == it.kind : t.resolved >= 0 && t.resolved == it.control;
				if (!match) continue;
				t.done = true;
				if (it.kind != "slider")
				{
					focusIndex = it.control;
					focusName = it.name;
				}
				return t.text;
			}
			return null;
		}

		// Typing that found no matching control in the Layout pass goes to the control of the same
		// kind nearest to where it was, in the next pass.
		static void ResolveTypings()
		{
			foreach (Pending t in typings)
			{
				if (t.done) continue;
				t.resolved = Resolve(layoutItems, t);
				if (t.resolved < 0) t.done = true;
			}
		}

		static int Resolve(List<Item> list, Pending p)
		{
			if (p.control < 0) return -1;
			Item best = null;
			float bestScore = float.MaxValue;
			foreach (Item it in list)
			{
				if (it.control < 0 || it.kind != p.kind) continue;
				bool sameLabel = it.kind == "textfield" || it.kind == "slider" || it.Label() == p.label;
				if (!sameLabel) continue;
				float score = Math.Abs(it.control - p.control) * 1000f + Math.Abs(it.rect.x - p.rect.x) + Math.Abs(it.rect.y - p.rect.y);
				if (score < bestScore) { bestScore = score; best = it; }
			}
			return best == null ? -1 : best.control;
		}

		// ---- mouse ----

		// Input's mouse position has y up from the bottom; GUI's has y down from the top.
		static Vector2 MouseNow()
		{
			Vector3 m = Input.mousePosition;
			return new Vector2(m.x, Screen.height - m.y);
		}

		// A click first moves the mouse onto its target and rests there: a Repaint sees the hover that the
		// game's own hit tests read and the next frame's Layout takes it over (ConnectMenu's row); the
		// button goes down on the frame after that (Input and GUI events alike) and comes up on the next one.
		static void MoveTo(Pending p)
		{
			p.queuedAt = frameNo;
			Input.mousePosition = new Vector3(p.pos.x, Screen.height - p.pos.y, 0f);
		}

		// ---- clip groups and rotation ----

		// Groups, areas and windows clip to their rect and move the origin to its corner.
		internal static void PushClip(Rect r)
		{
			PushClip(r, r.x, r.y);
		}

		internal static void PushClip(Rect r, float originX, float originY)
		{
			clips.Add(new KeyValuePair<Vector2, Rect>(offset, clip));
			float x0 = Math.Max(clip.x, offset.x + r.x), y0 = Math.Max(clip.y, offset.y + r.y);
			float x1 = Math.Min(clip.x + clip.width, offset.x + r.x + r.width), y1 = Math.Min(clip.y + clip.height, offset.y + r.y + r.height);
			clip = new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
			offset = new Vector2(offset.x + originX, offset.y + originY);
		}

		internal static void PopClip()
		{
			if (clips.Count == 0) return;
			offset = clips[clips.Count - 1].Key;
			clip = clips[clips.Count - 1].Value;
			clips.RemoveAt(clips.Count - 1);
		}

		internal static void Rotate(float angle, Vector2 pivot)
		{
			float px = pivot.x + offset.x, py = pivot.y + offset.y;
			float rad = angle * Mathf.Deg2Rad, cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
			// M = T(p) * R * T(-p) * M
			float a = cos * ma - sin * mc, b = cos * mb - sin * md, c = sin * ma + cos * mc, d = sin * mb + cos * md;
			float tx = cos * (mtx - px) - sin * (mty - py) + px, ty = sin * (mtx - px) + cos * (mty - py) + py;
			ma = a; mb = b; mc = c; md = d; mtx = tx; mty = ty;
		}

		// ---- automatic layout ----

		static Group Top { get { return groups[groups.Count - 1]; } }

		static float Opt(GUILayoutOption[] options, bool width, float fallback, out bool given)
		{
			given = false;
			if (options != null)
				foreach (GUILayoutOption o in options)
					if (o != null && o.isWidth == width) { fallback = o.value; given = true; }
			return fallback;
		}

		// Next free position in a group, with the spacing between elements.
		static Vector2 NextPos(Group g)
		{
			float along = g.cursor + (g.n > 0 ? Spacing : 0f);
			return g.horiz ? new Vector2(g.x + along, g.y) : new Vector2(g.x, g.y + along);
		}

		static void Advance(Group g, Rect r, float natAcross)
		{
			if (g.n > 0) g.cursor += Spacing;
			g.cursor += g.horiz ? r.width : r.height;
			g.n++;
			g.natAcross = Math.Max(g.natAcross, natAcross);
		}

		internal static Rect Place(Vector2 natural, GUILayoutOption[] options)
		{
			Group g = Top;
			bool fw, fh;
			float w = Opt(options, true, natural.x, out fw), h = Opt(options, false, natural.y, out fh);
			float natW = w;
			if (!g.horiz && !fw && g.w > 0f) w = g.w;
			Vector2 p = NextPos(g);
			Rect r = new Rect(p.x, p.y, w, h);
			Advance(g, r, g.horiz ? h : natW);
			lastRect = r;
			return r;
		}

		internal static void Space(float pixels)
		{
			Group g = Top;
			g.cursor += pixels;
		}

		internal static void Flexible()
		{
			Group g = Top;
			g.flex++;
			g.cursor += g.share;
			g.flexUsed += g.share;
		}

		static Rec Recorded(int index)
		{
			return index >= 0 && index < layoutRecs.Count ? layoutRecs[index] : new Rec();
		}

		static void Open(Group g)
		{
			g.rec = recs.Count;
			recs.Add(new Rec());
			Rec prev = Recorded(g.rec);
			float known = g.horiz ? g.w : g.h;
			if (known > 0f && prev.flex > 0) g.share = Math.Max(0f, (known - prev.along) / prev.flex);
			groups.Add(g);
		}

		static void Close(Group g)
		{
			recs[g.rec] = new Rec { along = g.cursor - g.flexUsed, across = g.natAcross, flex = g.flex };
		}

		internal static void BeginGroup(bool horiz, float pad, GUILayoutOption[] options)
		{
			Group parent = Top;
			Rec prev = Recorded(recs.Count);
			float natW = (horiz ? prev.along : prev.across) + 2f * pad, natH = (horiz ? prev.across : prev.along) + 2f * pad;
			Group g = new Group { horiz = horiz, pad = pad };
			g.optW = Opt(options, true, natW, out g.fixW);
			g.optH = Opt(options, false, natH, out g.fixH);
			float w = g.optW, h = g.optH;
			if (!g.fixW && !parent.horiz && parent.w > 0f) w = parent.w;
			Vector2 p = NextPos(parent);
			g.outer = new Rect(p.x, p.y, w, h);
			g.x = p.x + pad;
			g.y = p.y + pad;
			g.w = g.fixW || (!parent.horiz && parent.w > 0f) ? w - 2f * pad : -1f;
			g.h = g.fixH ? h - 2f * pad : -1f;
			Open(g);
		}

		internal static void EndGroup()
		{
			if (groups.Count < 2 || Top.root) return;
			Group g = Top;
			groups.RemoveAt(groups.Count - 1);
			Close(g);
			float contentW = (g.horiz ? g.cursor : g.natAcross) + 2f * g.pad, contentH = (g.horiz ? g.natAcross : g.cursor) + 2f * g.pad;
			Rect r = g.outer;
			if (!g.fixW && g.w < 0f) r.width = contentW;
			if (!g.fixH) r.height = contentH;
			Group parent = Top;
			Advance(parent, r, parent.horiz ? (g.fixH ? g.optH : contentH) : (g.fixW ? g.optW : contentW));
			lastRect = r;
		}

		internal static void BeginRoot(float x, float y, float w, float h)
		{
			Open(new Group { root = true, x = x, y = y, w = w, h = h });
		}

		internal static void EndRoot()
		{
			// Groups left open inside the area or window close with it.
			while (groups.Count > 1 && !Top.root) groups.RemoveAt(groups.Count - 1);
			if (groups.Count < 2) return;
			Close(Top);
			groups.RemoveAt(groups.Count - 1);
		}

		internal static void BeginScroll(Vector2 scroll, bool alwaysVertical, GUILayoutOption[] options)
		{
			Rec prev = Recorded(recs.Count);
			Rect view = Place(new Vector2(prev.across + 16f, prev.along + 16f), options);
			Group g = new Group { root = true, x = 0f, y = 0f, w = view.width - (alwaysVertical ? 16f : 0f), h = -1f, outer = view, isScroll = true };
			PushClip(view, view.x - scroll.x, view.y - scroll.y);
			Open(g);
		}

		internal static void EndScroll()
		{
			while (groups.Count > 1 && !Top.root) groups.RemoveAt(groups.Count - 1);
			if (groups.Count < 2 || !Top.isScroll) return;
			Group g = Top;
			Close(g);
			groups.RemoveAt(groups.Count - 1);
			PopClip();
			lastRect = g.outer;
		}

		// ---- host API ----

		static string R(Rect r)
		{
			return string.Format(CultureInfo.InvariantCulture, "[{0},{1} {2}x{3}]", Math.Round(r.x), Math.Round(r.y), Math.Round(r.width), Math.Round(r.height));
		}

		static string Q(string s) { return "\"" + (s ?? "").Replace("\n", "\\n") + "\""; }

		internal static string Listing()
		{
			List<string> lines = new List<string>();
			List<Item> shown = new List<Item>();
			foreach (Item it in listing)
			{
				if (it.control < 0 && (it.kind == "label" || it.kind == "item") && it.text == "" && it.tex == null) continue;
				if (it.isCaption) continue;
				if (it.control < 0 && it.text != "" && IsShadow(it, shown)) continue;
				if (it.control >= 0) shown.Clear();
				shown.Add(it);
				StringBuilder sb = new StringBuilder();
				if (it.control >= 0) sb.Append('#').Append(it.control).Append(' ');
				sb.Append(it.kind).Append(' ').Append(R(it.rect));
				if (it.kind == "texture") sb.Append(' ').Append(it.tex == "" ? "(none)" : it.tex);
				else if (it.kind == "textfield") sb.Append(' ').Append(Q(it.current));
				else if (it.kind == "area" || it.kind == "window") { if (it.text != "") sb.Append(' ').Append(Q(it.text)); }
				else if (it.kind == "slider") sb.Append(' ').Append(it.value.ToString("0.###", CultureInfo.InvariantCulture)).Append(" (").Append(it.min.ToString("0.###", CultureInfo.InvariantCulture)).Append("..").Append(it.max.ToString("0.###", CultureInfo.InvariantCulture)).Append(')');
				else
				{
					if (it.tex != null) sb.Append(" img:").Append(it.tex == "" ? "(none)" : it.tex);
					if (it.tex == null || it.Label() != "") sb.Append(' ').Append(Q(it.Label()));
				}
				if (it.kind == "toggle" || (it.kind == "item" && it.on)) sb.Append(it.on ? " on" : " off");
				if (it.name != null) sb.Append(" name=").Append(it.name);
				if (!it.enabled) sb.Append(" (disabled)");
				if (it.hidden) sb.Append(" (hidden)");
				if (it.clipped) sb.Append(" (clipped)");
				lines.Add(sb.ToString());
			}
			string lastText = null;
			Rect lastRectText = new Rect();
			foreach (GUIText t in Engine.Live<GUIText>())
			{
				if (!t.enabled) continue;
				string s = t.richText ? StripTags(t.text) : t.text;
				if (string.IsNullOrEmpty(s)) continue;
				Rect r = t.GetScreenRect();
				r.y = Screen.height - r.y - r.height;
				if (s == lastText && Math.Abs(r.x - lastRectText.x) <= 4f && Math.Abs(r.y - lastRectText.y) <= 4f) continue;
				lastText = s;
				lastRectText = r;
				lines.Add("guitext " + R(r) + " " + Q(s) + (t.color.a <= 0f ? " (hidden)" : ""));
			}
			foreach (GUITexture t in Engine.Live<GUITexture>())
			{
				if (!t.enabled) continue;
				Rect r = t.ScreenRect();
				r.y = Screen.height - r.y - r.height;
				string n = t.texture != null ? t.texture.name ?? "" : "";
				lines.Add("guitexture " + R(r) + " " + (n == "" ? "(none)" : n) + (t.color.a <= 0f ? " (hidden)" : ""));
			}
			return string.Join("\n", lines);
		}

		// The game draws text shadows as the same text again a few pixels off.
		static bool IsShadow(Item it, List<Item> shown)
		{
			for (int i = shown.Count - 1; i >= 0 && i >= shown.Count - 6; i--)
			{
				Item o = shown[i];
				if (o.control < 0 && o.kind == it.kind && o.text == it.text && Math.Abs(o.rect.x - it.rect.x) <= 6f && Math.Abs(o.rect.y - it.rect.y) <= 6f) return true;
			}
			return false;
		}

		internal static string Click(string target)
		{
			if (string.IsNullOrWhiteSpace(target)) return "click what?";
			target = target.Trim();
			Item hit = null;
			int n;
			if (target.StartsWith("#") && int.TryParse(target.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
			{
				hit = listing.Find(i => i.control == n);
				if (hit == null) return "no control " + target + " on the screen";
			}
			else
			{
				hit = listing.Find(i => i.control >= 0 && i.Label() == target)
					?? listing.Find(i => i.Label() == target)
					?? listing.Find(i => i.control >= 0 && i.Label().IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
					?? listing.Find(i => i.Label().IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
				if (hit == null) return "nothing on the screen matches \"" + target + "\"";
			}
			if (hit.control >= 0 && !hit.enabled) return "#" + hit.control + " is disabled";
			Pending p = new Pending { control = hit.control, kind = hit.kind, label = hit.Label(), rect = hit.rect, pos = new Vector2(hit.rect.x + hit.rect.width / 2f, hit.rect.y + hit.rect.height / 2f) };
			clicks.Enqueue(p);
			if (clicks.Count == 1) MoveTo(p);
			return null;
		}

		internal static string Type(int n, string text)
		{
			Item hit = listing.Find(i => i.control == n);
			if (hit == null) return "no control #" + n + " on the screen";
			if (hit.kind != "textfield" && hit.kind != "slider") return "#" + n + " is a " + hit.kind + ", not a text field or slider";
			if (!hit.enabled) return "#" + n + " is disabled";
			float v;
			if (hit.kind == "slider" && !float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return "a slider takes a number";
			typings.Add(new Pending { control = n, kind = hit.kind, label = hit.Label(), rect = hit.rect, text = text ?? "" });
			return null;
		}
	}
}
