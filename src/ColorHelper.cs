/*
 * Holds shared public static colours, as Unity Color values and matching hex strings, plus a few
 * numeric values and a default field of view for other classes to read or change.
 */
using UnityEngine;

public class ColorHelper
{
    /// <summary>
    /// Channels are written as byte over 255 to fit Unity's 0 to 1 range, so 79/255 is about 0.31.
    /// </summary>
    public static Color SelrilioBlue = new Color(79f / 255f, 96f / 255f, 225f / 255f, 1);
    public static Color SelrilioRed = new Color(255f / 255f, 63f / 255f, 63f / 255f, 1);
    public static string SelrilioBlueHexColor = "#4f60e1";
    public static string SelrilioRedHexColor = "#ff3f3f";
    public static string SelrilioYellowHexColor = "#ffea04";
    /// <summary>
    /// Same RGB as the opaque versions above, with alpha lowered to 0.85.
    /// </summary>
    public static Color SelrilioBlueOther = new Color(79f / 255f, 96f / 255f, 225f / 255f, 0.85f);
    public static Color SelrilioRedOther = new Color(255f / 255f, 63f / 255f, 63f / 255f, 0.85f);
    public static Color SelrilioGreen = new Color(0.254f, 1f, 0.395f, 1.0f);
    public static Color SelrilioYellow = new Color(1.0f, 0.92f, 0.016f, 0.9f);
    public static Color SelrilioOrange = new Color(1.0f, 0.52f, 0.2f, 1.0f);
    //
    public static int cnst = 8486;
    public static float contrlConst = 38751F;
    public static float vcnst = 9046f;
    public static float defaultFOV = 66.5f;
}
