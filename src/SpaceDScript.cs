/*
 * Fades a set of four menu windows and plays a sprite-sheet loading animation, and supplies static
 * immediate-mode GUI helpers that draw skin styles with offset drop shadows. Main fills the
 * Windows array with rectangles, fade speeds and start delays. Update then steps each window's
 * Alpha and UIAlpha toward 1 or 0 every frame, and advances the animation's frame offset and
 * rounded percentage. The drawing helpers read named styles from GUI.skin, so they must run inside
 * GUI code whose skin defines those names. Most of them route text through DoTextWithShadow, which
 * draws a shadow copy and then the text using one shared style object.
 */
using UnityEngine;

[System.Serializable]
public class SpaceDScript : MonoBehaviour {

    public GUISkin SpaceDSkin;
    // Header's texture
    public Texture2D Image1;

    public Texture2D LoadingAnimation1;
    // Frame animation's properties
    private int LoadingAnimation1TileX;
    private int LoadingAnimation1TileY;
    private float LoadingAnimation1FPS;
    private Vector2 LoadingAnimation1TexOffset;
    private Vector2 LoadingAnimation1TexSize;
    private bool LoadingAnimation1Start;
    private float LoadingAnimation1Percentage;
    /// <summary>
    /// LA1PUT is the interval between percentage refreshes, and LA1NPUT is the next time a refresh
    /// is due; LA1NPUT starts at 0, so the first Update refreshes at once.
    /// </summary>
    private float LA1PUT;
    private float LA1NPUT;

    private float originalWidth;
    private float originalHeight;
    private Vector3 scale;

    // Window's properties
    private SDWindowInfo[] Windows = new SDWindowInfo[4];

    // Controls variables
    private bool rememberme = false;
    private string textAreaStr = "FSuspendisse potenti. Cras eleifend nisi sit amet molestie pellentesque. Fusce vehicula eros neque, a suscipit tortor tristique id. Nam ullamcorper luctus tempus. Sed posuere volutpat dolor. Nunc nibh lacus, congue eu scelerisque non, euismod non libero. ";
    private string textFieldStr = "Click to edit this text input field";
    private string textFieldStr1 = "Click to edit this text input field";
    private string textFieldStr2 = "Please enter username";
    private string textFieldStr3 = "Please enter password";
    private Vector2 scrollPosition = Vector2.zero;
    private string scrollViewText = "Fusce ac justo ornare, tempor purus eu, sagittis diam. Donec eu erat eget odio ullamcorper iaculis. Proin placerat tincidunt velit, id pharetra dolor tempor vitae.Donec eu erat eget odio ullamcorper iaculis. Fusce ac justo ornare, tempor purus eu, sagittis diam. Donec eu erat eget odio ullamcorper iaculis. Fusce ac justo ornare, tempor purus eu, sagittis diam. Donec eu erat eget odio ullamcorper iaculis. Proin placerat tincidunt velit, id pharetra dolor tempor vitae.Donec eu erat eget odio ullamcorper iaculis.";
    private int radioSelected = 0;
    private float sliderValue0 = 0.5f;
    private float sliderValue1 = 0.5f;

    /// <summary>
    /// Sets the animation defaults here; TexSize becomes (1/23, 1), so each frame is one column
    /// strip spanning the full sheet height.
    /// </summary>
    public SpaceDScript() {
        LoadingAnimation1TileX = 23;
        LoadingAnimation1TileY = 1;
        LoadingAnimation1FPS = 30.0f;
        LoadingAnimation1TexOffset = new Vector2(0, 0);
        LoadingAnimation1TexSize = new Vector2(1.0f / LoadingAnimation1TileX, 1.0f / LoadingAnimation1TileY);
        LoadingAnimation1Start = true;
        // The percentage text refreshes about ten times per second instead of on every frame.
        LA1PUT = 0.1f;

        originalWidth = 1920;
        originalHeight = 1200;
    }

    public virtual void Update() {
        for (int i = 0; i < Windows.Length; i++) {
            // A window stays frozen until Time.time reaches its TimeToWait, so window 3, given 1
            // second in Main, starts fading a second after the others.
            if (Time.time >= Windows[i].TimeToWait) {
                float newAlpha;
                if (Windows[i].Show) {
                    if (Windows[i].Alpha < 1.0f) {
                        // A fade-in adds deltaTime times Speed, so at Speed 2 a fade from 0 takes
                        // about 0.5 seconds. The last step can overshoot 1, for example 0.98 +
                        // 0.04 = 1.02, and it is clamped to exactly 1 on the next frame.
                        newAlpha = Windows[i].Alpha + Time.deltaTime * Windows[i].Speed;
                        Windows[i].Alpha = newAlpha;
                        Windows[i].UIAlpha = newAlpha;
                    } else {
                        Windows[i].Alpha = 1.0f;
                        Windows[i].UIAlpha = 1.0f;
                    }
                } else {
                    if (Windows[i].Alpha > 0) {
                        // While fading out, UIAlpha runs ahead of Alpha by two extra steps: with
                        // Alpha 0.5, deltaTime 0.02 and Speed 2, Alpha becomes 0.46 and UIAlpha
                        // 0.38. UIAlpha can therefore drop below 0 before Alpha does; both are set
                        // to 0 once Alpha is no longer positive.
                        newAlpha = Windows[i].Alpha - Time.deltaTime * Windows[i].Speed;
                        Windows[i].Alpha = newAlpha;
                        Windows[i].UIAlpha = newAlpha - Time.deltaTime * Windows[i].Speed * 2;
                    } else {
                        Windows[i].Alpha = 0;
                        Windows[i].UIAlpha = 0;
                    }
                }
            }
        }
        // Unity's object truth test makes the animation skip these steps while no texture is
        // assigned.
        if (LoadingAnimation1Start && LoadingAnimation1) {
            // The frame index comes from elapsed time rather than from a counter, so the animation
            // keeps pace with the clock at any frame rate. At Time.time 2.0, 2.0 * 30 = 60, and 60
            // % 23 = 14.
            int index = (int)(Time.time * LoadingAnimation1FPS);
            index = index % (LoadingAnimation1TileX * LoadingAnimation1TileY);
            LoadingAnimation1TexSize = new Vector2(1.0f / LoadingAnimation1TileX, 1.0f / LoadingAnimation1TileY);
            // Frame 14 falls in column 14, row 0.
            int column = index % LoadingAnimation1TileX;
            int row = index / LoadingAnimation1TileX;
            // Texture V runs up from the bottom, so row 0 maps to the top strip: v = 1 - height -
            // row * height. With one row this is 0, and x for frame 14 is 14/23, about 0.609.
            LoadingAnimation1TexOffset = new Vector2(column * LoadingAnimation1TexSize.x, 1.0f - LoadingAnimation1TexSize.y - row * LoadingAnimation1TexSize.y);
            int totalFrames = LoadingAnimation1TileX * LoadingAnimation1TileY;
            // The percentage is the frame's position in the cycle and never reaches 100: frame 14
            // gives 60.87, and the last frame, 22, gives 95.65, which rounds to 96.
            float percentage = 1.0f * (float)index / (1.0f * totalFrames);
            percentage *= 100;
            // LA1NPUT advances by one interval per refresh rather than jumping to the current
            // time. After a long frame it trails behind, and the percentage then refreshes on
            // every frame until it catches up.
            if (Time.time >= LA1NPUT) {
                LoadingAnimation1Percentage = Mathf.Round(percentage);
                LA1NPUT += LA1PUT;
            }
        }
    }
    /// <summary>
    /// Draws text in the skin's label style with a one-pixel down-right shadow colored from
    /// labelTextShadow's normal color; the two variants below differ only in the main style name.
    /// </summary>
    public static void DoLabel(Rect r, string text) {
        GUIStyle label = GUI.skin.GetStyle("label");
        GUIStyle labelShadow = GUI.skin.GetStyle("labelTextShadow");
        DoTextWithShadow(r, new GUIContent(text), label, label.normal.textColor, labelShadow.normal.textColor, new Vector2(1, 1));
    }

    public static void DoLabelStyle2(Rect r, string text) {
        GUIStyle label = GUI.skin.GetStyle("labelStyle2");
        GUIStyle labelShadow = GUI.skin.GetStyle("labelTextShadow");
        DoTextWithShadow(r, new GUIContent(text), label, label.normal.textColor, labelShadow.normal.textColor, new Vector2(1, 1));
    }

    public static void DoLabelStyle3(Rect r, string text) {
        GUIStyle label = GUI.skin.GetStyle("labelStyle3");
        GUIStyle labelShadow = GUI.skin.GetStyle("labelTextShadow");
        DoTextWithShadow(r, new GUIContent(text), label, label.normal.textColor, labelShadow.normal.textColor, new Vector2(1, 1));
    }

    /// <summary>
    /// Draws the title decoration in the current group's coordinates, in this order: a background
    /// 91 high inset 36 on each side, then the shadow and title text across the full width, then an
    /// overlay inset 37. For a 484-wide window the background is 412 wide and the overlay 410.
    /// Because draw order sets layering, the overlay ends up above the text.
    /// </summary>
    public static void DoWindowTitle(string text, Rect windowRect) {
        Vector2 offset = new Vector2(36, 15);
        float sizeX = windowRect.width - 2 * offset.x;
        float sizeY = 91;
        Rect titleTemplateRect = new Rect(offset.x, offset.y, sizeX, sizeY);
        GUI.Label(titleTemplateRect, string.Empty, "windowTitleBackground");

        // The title sits at x 0, y 56; the shadow copies below spread from -3 to 4 in x and from
        // 53 to 57 in y around it.
        Vector2 initVector = new Vector2(0, 56);
        // Four offset copies in the shadow style, drawn before the title, form a blurred outline
        // beneath it.
        Vector2 tShadow1 = new Vector2(2, 53);
        Vector2 tShadow2 = new Vector2(-3, 57);
        Vector2 tShadow3 = new Vector2(1, 55);
        Vector2 tShadow4 = new Vector2(4, 53);

        Vector2 tSize = new Vector2(windowRect.width, 29);

        GUI.Label(new Rect(tShadow1.x, tShadow1.y, tSize.x, tSize.y), text, "windowTitleShadow");
        GUI.Label(new Rect(tShadow2.x, tShadow2.y, tSize.x, tSize.y), text, "windowTitleShadow");
        GUI.Label(new Rect(tShadow3.x, tShadow3.y, tSize.x, tSize.y), text, "windowTitleShadow");
        GUI.Label(new Rect(tShadow4.x, tShadow4.y, tSize.x, tSize.y), text, "windowTitleShadow");

        GUI.Label(new Rect(initVector.x, initVector.y, tSize.x, tSize.y), text, "windowTitle");

        Vector2 overOffset = new Vector2(37, 41);
        float overSizeX = windowRect.width - 2 * overOffset.x;
        float overSizeY = 55;
        Rect titleOverlayRect = new Rect(overOffset.x, overOffset.y, overSizeX, overSizeY);
        GUI.Label(titleOverlayRect, string.Empty, "windowTitleOverlay");
    }

    /// <summary>
    /// Draws a 128 by 106 loading panel at offset: the background, one sprite-sheet frame in an 80
    /// by 78 area, then the fixed LOADING and Please Wait captions. animationTextOffset and
    /// animationTextSize are the UV offset and size that Update computes; only the size's x and y
    /// are used.
    /// </summary>
    public static void DoAnimation1(Vector2 offset, Vector2 animationTextOffset, Vector3 animationTextSize, Texture animationTexture) {
        GUI.BeginGroup(new Rect(offset.x, offset.y, 128, 106));
        GUI.Label(new Rect(0, 0, 128, 106), string.Empty, "animationBackground");

        Rect animationRect = new Rect(24, 14, 80, 78);
        Rect textRect = new Rect(animationTextOffset.x, animationTextOffset.y, animationTextSize.x, animationTextSize.y);
        bool alphaBlend = true;
        // Texture coordinates run from 0 to 1, so a rectangle 1/23 wide shows a single frame.
        GUI.DrawTextureWithTexCoords(animationRect, animationTexture, textRect, alphaBlend);

        GUIStyle label = GUI.skin.GetStyle("animationPercentage");
        GUIStyle label2 = GUI.skin.GetStyle("animationText");
        GUIStyle labelShadow = GUI.skin.GetStyle("animationTextShadow");

        DoTextWithShadow(new Rect(35, 33, 59, 25), new GUIContent("LOADING"), label, label.normal.textColor, labelShadow.normal.textColor, new Vector2(0, 1));
        DoTextWithShadow(new Rect(35, 56, 59, 15), new GUIContent("Please Wait"), label2, label2.normal.textColor, labelShadow.normal.textColor, new Vector2(0, 1));

        GUI.EndGroup();
    }
    /// <summary>
    /// Scales every edge by scale and rounds up to a whole pixel. Multiplying by 100 and then
    /// dividing by 100 cancels out, so the result is ceil(value * scale) apart from float rounding;
    /// a rect (10.2, 0, 350, 400) at 0.5 gives (6, 0, 175, 200).
    /// </summary>
    public virtual Rect ScaleRect(Rect rect, float scale) {
        scale *= 100;
        return new Rect(0, 0, 0, 0) { x = Mathf.CeilToInt(rect.x / 100 * scale), y = Mathf.CeilToInt(rect.y / 100 * scale), width = Mathf.CeilToInt(rect.width / 100 * scale), height = Mathf.CeilToInt(rect.height / 100 * scale) };
    }

    public static void DoImage(Vector2 offset, Texture2D imageTexture) {
        // The frame adds 4 pixels on every side: a 100 by 50 texture gets a 108 by 58 group, with
        // the image drawn at (4, 4).
        Vector2 size = new Vector2(imageTexture.width + 8, imageTexture.height + 8);
        GUI.BeginGroup(new Rect(offset.x, offset.y, size.x, size.y));
        GUI.Label(new Rect(0, 0, size.x, size.y), string.Empty, "imageFrame");
        GUI.DrawTexture(new Rect(4, 4, imageTexture.width, imageTexture.height), imageTexture);
        GUI.EndGroup();
    }

    /// <summary>
    /// Draws content twice with the same style object: first shifted by direction in shadowColor,
    /// then at rect in txtColor. Because style is the skin's shared instance, its normal.textColor
    /// stays txtColor after the call. Callers that pass the style's own normal color as txtColor,
    /// such as DoLabel, leave it unchanged.
    /// </summary>
    public static void DoTextWithShadow(Rect rect, GUIContent content, GUIStyle style, Color txtColor, Color shadowColor, Vector2 direction) {
        GUIStyle tempStyle = new GUIStyle(style);
        style.normal.textColor = shadowColor;
        // Rect is a struct passed by value, so this shift does not move the caller's rectangle,
        // and it is undone before the main pass.
        rect.x = rect.x + direction.x;
        rect.y = rect.y + direction.y;
        GUI.Label(rect, content, style);
        style.normal.textColor = txtColor;
        rect.x = rect.x - direction.x;
        rect.y = rect.y - direction.y;
        GUI.Label(rect, content, style);
        style = tempStyle;
    }

    /// <summary>
    /// Uses a two-pixel right, one-pixel down shadow taken from a dedicated shadow style;
    /// DoTextStyle2 does the same with its own pair of styles.
    /// </summary>
    public static void DoTextStyle1(Rect r, string text) {
        GUIStyle label = GUI.skin.GetStyle("textStyle1");
        GUIStyle shadow = GUI.skin.GetStyle("textStyle1Shadow");
        DoTextWithShadow(r, new GUIContent(text), label, label.normal.textColor, shadow.normal.textColor, new Vector2(2, 1));
    }

    public static void DoTextStyle2(Rect r, string text) {
        GUIStyle label = GUI.skin.GetStyle("textStyle2");
        GUIStyle shadow = GUI.skin.GetStyle("textStyle2Shadow");
        DoTextWithShadow(r, new GUIContent(text), label, label.normal.textColor, shadow.normal.textColor, new Vector2(2, 1));
    }

    /// <summary>
    /// The separator is a fixed 340 by 16 and does not follow any window's width.
    /// </summary>
    public static void DoSeparator(Vector2 offset) {
        GUI.Label(new Rect(offset.x, offset.y, 340, 16), string.Empty, "separator");
    }

    /// <summary>
    /// Draws a 32 by 32 toggle at the group origin and its caption 35 pixels to the right, and
    /// returns the new state. The 349 by 146 group clips anything drawn outside it.
    /// </summary>
    public static bool DoToggle(Vector2 offset, bool toggle, string text) {
        GUIStyle style = GUI.skin.GetStyle("toggleText");
        GUIStyle shadow = GUI.skin.GetStyle("toggleTextShadow");
        GUI.BeginGroup(new Rect(offset.x, offset.y, 349, 146));
        toggle = GUI.Toggle(new Rect(0, 0, 32, 32), toggle, string.Empty);
        DoTextWithShadow(new Rect(35, 2, 278, 32), new GUIContent(text), style, style.normal.textColor, shadow.normal.textColor, new Vector2(2, 1));
        GUI.EndGroup();
        return toggle;
    }

    public static int ToggleList(Rect offset, int selected, string[] items) {
        // Clamps the incoming index: a negative value becomes 0 and a value past the end becomes
        // the last index, so 5 with three items gives 2. With an empty list a non-negative index
        // becomes -1, a negative one becomes 0, and the loop draws nothing.
        selected = selected >= 0 ? selected < items.Length ? selected : items.Length - 1 : 0;
        GUIStyle style = GUI.skin.GetStyle("radioToggle");
        GUIStyle styleText = GUI.skin.GetStyle("toggleText");
        GUIStyle styleTextShadow = GUI.skin.GetStyle("toggleTextShadow");
        // Rows are sized from the radioToggle style's fixed width and height; with fixedHeight 32
        // and three items the group is 40 * 3 + 32 = 152 tall.
        int toggleSizeY = (int)style.fixedHeight;
        int toggleSizeX = (int)style.fixedWidth;
        // Each row advances height + 8, so the group holds count such rows and one toggle height more.
        GUI.BeginGroup(new Rect(offset.x, offset.y, offset.width, (toggleSizeY + 8) * items.Length + toggleSizeY));
        GUILayout.BeginVertical();
        float offsetY = 0;
        float offsetX = 37;
        for (int i = 0; i < items.Length; i++) {
            // GUI.Toggle returns true for the already selected row and for a newly clicked row, so
            // the last true row wins. Clicking the selected row returns false, but selected keeps
            // its value, so a selection cannot be cleared.
            bool toggle = GUI.Toggle(new Rect(0, offsetY, toggleSizeX, toggleSizeY), selected == i, string.Empty, style);
            DoTextWithShadow(new Rect(offsetX, offsetY + 3, offset.width - offsetX, toggleSizeY), new GUIContent(items[i]), styleText, styleText.normal.textColor, styleTextShadow.normal.textColor, new Vector2(1, 1));
            if (toggle)
                selected = i;
            offsetY += toggleSizeY + 8;
        }
        GUILayout.EndVertical();
        GUI.EndGroup();
        return selected;
    }

    /// <summary>
    /// Uses the style's hover color as the shadow color instead of a separate shadow style;
    /// DoTextContainerText does the same with its own style.
    /// </summary>
    public virtual void DoTextContainerTitle(Rect r, string text) {
        GUIStyle style = GUI.skin.GetStyle("textContainerTitle");
        DoTextWithShadow(r, new GUIContent(text), style, style.normal.textColor, style.hover.textColor, new Vector2(2, 1));
    }

    public static void DoTextContainerText(Rect r, string text) {
        GUIStyle style = GUI.skin.GetStyle("textContainerText");
        DoTextWithShadow(r, new GUIContent(text), style, style.normal.textColor, style.hover.textColor, new Vector2(2, 1));
    }

    /// <summary>
    /// Returns true on the frame the inner button is clicked. The clickable area is inset 13 pixels
    /// on each side, while the caption is laid out in the full rect: for an r of 200 by 80, the
    /// button covers (13, 13, 174, 54).
    /// </summary>
    public static bool DoButton(Rect r, string content) {
        GUIStyle text = GUI.skin.GetStyle("buttonText");
        GUIStyle tempStyle = new GUIStyle(text);
        GUIStyle textShadow = GUI.skin.GetStyle("buttonTextShadow");

        Rect localRect = new Rect(0, 0, r.width, r.height);
        Rect innerRect = new Rect(13, 13, r.width - 26, r.height - 26);

        GUI.BeginGroup(r);

        bool b = GUI.Button(innerRect, string.Empty);

        // Text and shadow colors follow the pointer in the group's coordinates: the active color
        // while the left mouse button is held inside the inner rect, the hover color while the
        // pointer is inside, otherwise the normal color. Input.GetMouseButton reads the held
        // button state, not the current GUI event.
        Color txtColor = innerRect.Contains(Event.current.mousePosition) && Input.GetMouseButton(0) ? text.active.textColor : innerRect.Contains(Event.current.mousePosition) ? text.hover.textColor : text.normal.textColor;
        Color shadowColor = innerRect.Contains(Event.current.mousePosition) && Input.GetMouseButton(0) ? textShadow.active.textColor : innerRect.Contains(Event.current.mousePosition) ? textShadow.hover.textColor : textShadow.normal.textColor;
        Vector2 diretion = new Vector2(0, 1);

        DoTextWithShadow(localRect, new GUIContent(content), text, txtColor, shadowColor, diretion);

        GUI.EndGroup();

        // Only normal.textColor is restored from the copy taken before drawing, because
        // DoTextWithShadow left txtColor in it.
        text.normal.textColor = tempStyle.normal.textColor;

        return b;
    }
    /// <summary>
    /// Draws the same way as DoButton but with a non-interactive box, so it reports no click, yet
    /// its caption still changes color on hover and press.
    /// </summary>
    public static void DoBox(Rect r, string content) {
        GUIStyle text = GUI.skin.GetStyle("buttonText");
        GUIStyle tempStyle = new GUIStyle(text);
        GUIStyle textShadow = GUI.skin.GetStyle("buttonTextShadow");

        Rect localRect = new Rect(0, 0, r.width, r.height);
        Rect innerRect = new Rect(13, 13, r.width - 26, r.height - 26);

        GUI.BeginGroup(r);

        GUI.Box(innerRect, string.Empty);

        Color txtColor = innerRect.Contains(Event.current.mousePosition) && Input.GetMouseButton(0) ? text.active.textColor : innerRect.Contains(Event.current.mousePosition) ? text.hover.textColor : text.normal.textColor;
        Color shadowColor = innerRect.Contains(Event.current.mousePosition) && Input.GetMouseButton(0) ? textShadow.active.textColor : innerRect.Contains(Event.current.mousePosition) ? textShadow.hover.textColor : textShadow.normal.textColor;
        Vector2 diretion = new Vector2(0, 1);

        DoTextWithShadow(localRect, new GUIContent(content), text, txtColor, shadowColor, diretion);

        GUI.EndGroup();

        text.normal.textColor = tempStyle.normal.textColor;
    }

    /// <summary>
    /// Sets up the four windows side by side at x 0, 484, 968 and 1473, all starting transparent
    /// and marked to show. Update fades them in from these values; at Speed 2 each reaches full
    /// alpha about half a second after its TimeToWait.
    /// </summary>
    public virtual void Main() {
        Windows[0].rect = new Rect(0, 0, 350, 400);
        Windows[0].Alpha = 0;
        Windows[0].UIAlpha = 0;
        Windows[0].Show = true;
        Windows[0].TimeToWait = 0;
        Windows[0].Speed = 2.0f;

        Windows[1].rect = new Rect(484, 0, 484, 711);
        Windows[1].Alpha = 0;
        Windows[1].UIAlpha = 0;
        Windows[1].Show = true;
        Windows[1].TimeToWait = 0;
        Windows[1].Speed = 2.0f;

        Windows[2].rect = new Rect(968, 0, 484, 711);
        Windows[2].Alpha = 0;
        Windows[2].UIAlpha = 0;
        Windows[2].Show = true;
        Windows[2].TimeToWait = 0;
        Windows[2].Speed = 2.0f;

        Windows[3].rect = new Rect(1473, 0, 424, 473);
        Windows[3].Alpha = 0;
        Windows[3].UIAlpha = 0;
        Windows[3].Show = true;
        // Holds the fourth window back until Time.time reaches one second before Update starts its
        // fade.
        Windows[3].TimeToWait = 1.0f;
        Windows[3].Speed = 2.0f;
    }
}
