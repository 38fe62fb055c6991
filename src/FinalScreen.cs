/*
 * Draws the end-of-round results window and a shrinking banner text through Unity's immediate-mode
 * GUI, each behind its own flag. ShowFinalText turns on the banner and restarts its fade, while
 * ShowFInalScreen swaps to the results window; both re-enable the component so OnGUI runs. The
 * window reads the outcome, personal stats and round leaders from rmm and its wkw fields every
 * frame. It draws only once mc's fadeValue is above 0.999.
 */
using UnityEngine;

public class FinalScreen : MonoBehaviour
{

    public Texture white;

    public Texture bluePlayerSide;

    public Texture redPlayerSide;

    public GUIStyle finalTextStyle;

    /// <summary>
    /// Direction of the banner fade: each frame fadeValue moves by fadeDir × 2 × deltaTime, so 1
    /// grows it from 0 to 1 in half a second and -1 shrinks it back.
    /// </summary>
    [HideInInspector]
    public int fadeDir;

    [HideInInspector]
    public bool showFinalScreen;

    [HideInInspector]
    public bool showFinalText;

    /// <summary>
    /// Banner progress, clamped to 0..1; it drives the font size, not the alpha.
    /// </summary>
    private float fadeValue;

    [HideInInspector]
    public string finalText = string.Empty;

    public MultiplayerChat mc;

    public RoomMultiplayerMenu rmm;

    private void OnGUI()
    {
        GUI.skin = rmm.guiSkin;
        GUI.depth = -35;

        if (showFinalScreen && mc.fadeValue > 0.999f)
        {
            GUILayout.BeginArea(new Rect(Screen.width / 2 - 275, Screen.height / 2 - 200, 550, 400), string.Empty, GUI.skin.GetStyle("window"));

            // A title is drawn only when gameStatus is exactly BlueWin, RedWin or Draw; any other
            // value draws the window with no title.
            if(rmm.gameStatus == "BlueWin"){
                GUI.color = ColorHelper.SelrilioBlue;
                SpaceDScript.DoWindowTitle("BLUE TEAM WON", new Rect(Screen.width / 2 - 275, Screen.height / 2 - 200, 550, 400));
            }

            if (rmm.gameStatus == "RedWin") {
                GUI.color = ColorHelper.SelrilioRed;
                SpaceDScript.DoWindowTitle("RED TEAM WON", new Rect(Screen.width / 2 - 275, Screen.height / 2 - 200, 550, 400));
            }

            if (rmm.gameStatus == "Draw") {
                GUI.color = ColorHelper.SelrilioGreen;
                SpaceDScript.DoWindowTitle("DRAW", new Rect(Screen.width / 2 - 275, Screen.height / 2 - 200, 550, 400));
            }

            GUILayout.Space(60);

            GUI.color = ColorHelper.SelrilioGreen;
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label("₪   Your Performance   ₪");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUI.color = Color.white;
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            GUILayout.Label("XP: ");
            GUILayout.FlexibleSpace();

            // Total XP shows only when rmm has an am whose rankData is non-empty; otherwise the
            // row reads as unregistered in red, and the colour is reset to white for the rows
            // after it.
            if (rmm.am && rmm.am.usrData.rankData != string.Empty)
            {
                GUILayout.Label(rmm.wkw.totalXP.ToString());

            }
            else
            {
                GUI.color = ColorHelper.SelrilioRed;
                GUILayout.Label("You are not registered");
                GUI.color = Color.white;

            }
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            GUILayout.Label("Killstreak: ");
            GUILayout.FlexibleSpace();
            GUILayout.Label(rmm.wkw.highestKillstreak.ToString());
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            GUILayout.Label("Multikill: ");
            GUILayout.FlexibleSpace();
            GUILayout.Label(rmm.wkw.highestMultikill.ToString());
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUI.color = ColorHelper.SelrilioGreen;
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label("₪   Round Stats   ₪");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUI.color = Color.white;
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            // Each overall array holds three strings: [1] is the name on the left, tinted by the
            // team name in [2], and [0] is the value pushed to the right by the flexible space.
            GUI.color = GetTeamColor(rmm.wkw.overallXP[2]);
            GUILayout.Label(rmm.wkw.overallXP[1]);
            GUI.color = Color.white;
            GUILayout.Label(" gained most XP");
            GUILayout.FlexibleSpace();
            GUILayout.Label(rmm.wkw.overallXP[0]);
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            GUI.color = GetTeamColor(rmm.wkw.overallKillstreak[2]);
            GUILayout.Label(rmm.wkw.overallKillstreak[1]);
            GUI.color = Color.white;
            GUILayout.Label(" did highest Killstreak");
            GUILayout.FlexibleSpace();
            GUILayout.Label(rmm.wkw.overallKillstreak[0]);
            GUILayout.Space(10);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            GUI.color = GetTeamColor(rmm.wkw.overallMultiKIll[2]);
            GUILayout.Label(rmm.wkw.overallMultiKIll[1]);
            GUI.color = Color.white;
            GUILayout.Label(" did highest MultiKill");
            GUILayout.FlexibleSpace();
            GUILayout.Label(rmm.wkw.overallMultiKIll[0]);
            GUILayout.Space(10);
            GUILayout.EndHorizontal();
            GUILayout.EndArea();

            GUI.color = Color.grey;
            GUI.Box(new Rect(Screen.width / 2 - 200, Screen.height / 2 + 75, 400, 30), string.Empty);
            GUI.color = new Color(1, 0.52f, 0.016f, 0.9f);
            // The bar starts 2 px inside the 400 px grey box and grows 26.4 px per unit of
            // intervalTime, so at 15 it is 396 px wide and leaves 2 px on each side.
            GUI.DrawTexture(new Rect(Screen.width / 2 - 198, Screen.height / 2 + 77, rmm.intervalTime * 26.4f, 26), white);
        }

        if (showFinalText) {
            fadeValue += (float)fadeDir * 2 * Time.deltaTime;
            fadeValue = Mathf.Clamp01(fadeValue);

            // The font shrinks from 150 at fadeValue 0 to 50 at 1; after a quarter second with
            // fadeDir 1, fadeValue is 0.5 and the size is 100.
            finalTextStyle.fontSize = (int)(150 - fadeValue * 100);
            // The black copy sits 1 px right of and below the green one, so it shows as a drop
            // shadow.
            GUI.color = Color.black;
            GUI.Label(new Rect(Screen.width / 2 - 249, Screen.height / 2 - 49, 500, 100), finalText, finalTextStyle);
            GUI.color = ColorHelper.SelrilioGreen;
            GUI.Label(new Rect(Screen.width / 2 - 250, Screen.height / 2 - 50, 500, 100), finalText, finalTextStyle);
        }
    }

    /// <summary>
    /// Only the exact strings BlueTeam and RedTeam get team colours; any other name returns yellow.
    /// </summary>
    private Color GetTeamColor(string teamName) {
        if (teamName == "BlueTeam" || teamName == "RedTeam") {
            if (teamName == "BlueTeam") {
                return ColorHelper.SelrilioBlue;
            } else {
                return ColorHelper.SelrilioRed;
            }
        } else {
            return Color.yellow;
        }
    }

    /// <summary>
    /// Resetting fadeValue and fadeDir makes every call restart the banner at full size and shrink
    /// it, and the results window is hidden meanwhile.
    /// </summary>
    public void ShowFinalText() {
        enabled = true;
        showFinalText = true;
        showFinalScreen = false;
        fadeValue = 0;
        fadeDir = 1;
    }

    /// <summary>
    /// Leaves fadeValue and fadeDir as they are; the results still wait for mc's fade before
    /// drawing.
    /// </summary>
    public void ShowFInalScreen()
    {
        enabled = true;
        showFinalText = false;
        showFinalScreen = true;
    }

}
