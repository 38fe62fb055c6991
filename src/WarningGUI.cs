/*
 * Draws a centred ATTENTION window showing the message text, using the GUI skin of the
 * RoomMultiplayerMenu on the same object, which must be present when Start runs. Depth -999 places
 * it above GUIs with higher depth but below the armory window.
 */
using UnityEngine;

public class WarningGUI : MonoBehaviour 
{
    GUISkin guiSkin;
    [HideInInspector] public string message = string.Empty;
    RoomMultiplayerMenu rmm;

    void Start()
    {
        rmm = gameObject.GetComponent<RoomMultiplayerMenu>();
        guiSkin = rmm.guiSkin;
    }

    void OnGUI()
    {
        GUI.depth = -999;
        GUI.skin = guiSkin;

        GUILayout.BeginArea(new Rect(Screen.width / 2 - 250, Screen.height / 2 - 100, 500, 200), string.Empty, GUI.skin.GetStyle("window"));

        GUI.color = ColorHelper.SelrilioRed;
        SpaceDScript.DoWindowTitle("ATTENTION", new Rect(Screen.width / 2 - 250, Screen.height / 2 - 200, 500, 200));

        GUI.color = ColorHelper.SelrilioYellow;

        GUILayout.Space(60);

        GUI.color = ColorHelper.SelrilioGreen;
        GUILayout.Label(message);
        GUILayout.EndArea();
    }
}
