/*
 * Draws a square minimap of nearby teammates, vehicles, armories and fading marks around a player,
 * and labels spectated players' names over their heads. Start collects armories, cars and jets by
 * tag once, one second in. FixedUpdate ages the marks and picks the team tint, and an outside
 * OnGUI caller then runs DrawMainGUI and DrawSpectatorName. Every world position passes through
 * ConvertToNavPosition, which needs player to be set, and DrawMainGUI turns the whole map with the
 * player's yaw.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class RadarSystem : MonoBehaviour
{
    /// <summary>
    /// Transforms whose names DrawSpectatorName shows; ClearAllPoints empties this list.
    /// </summary>
    public List<Transform> spectators;

    /// <summary>
    /// Refreshed every FixedUpdate from os.rmm.teamName and compared against "BlueTeam", "RedTeam"
    /// and "Spectator" to choose colors and what gets drawn.
    /// </summary>
    private string team;
    public Texture navtexture;
    public Texture armory;
    public Texture Wheeler;
    public Texture Jet;
    public Texture2D NavCompass;
    public Texture NavBG;
    /// <summary>
    /// Top-left pixel of the map in GUI coordinates; the map spans Size pixels from here.
    /// </summary>
    public Vector2 inposition;
    [HideInInspector]
    public Transform player;
    public float Size = 200;
    /// <summary>
    /// World radius, times Scale, beyond which positions are pinned to the map edge.
    /// </summary>
    public float Distance = 100;
    /// <summary>
    /// FixedUpdate keeps this above zero, since ConvertToNavPosition divides by it.
    /// </summary>
    public float Scale = 1.0f;
    private bool MapRotation = true;
    private int iconSize = 12;

    [HideInInspector]
    public Color nameColor = ColorHelper.SelrilioBlue;
    private GameObject[] armorys;
    private OptionsSetting os;
    private ObjectPooling op;
    private RoomMultiplayerMenu rmm;
    private string playerName;
    private Color drawColor;
    private List<HummerSync> wheelers = new List<HummerSync>();
    private List<HummerSync> jets = new List<HummerSync>();
    [HideInInspector]
    public List<HummerSync> vehicles = new List<HummerSync>();
    [Serializable]
    public class MarkPoints
    {
        public MarkPoints(float fade, Vector3 pos)
        {
            fadeValue = fade;
            position = pos;
        }

        public float fadeValue { get; set; }

        public Vector3 position { get; set; }
    }

    private List<MarkPoints> mp = new List<MarkPoints>();

    private float offset;

    /// <summary>
    /// Runs as a coroutine: components are fetched at once, but the tag lookups wait one second, so
    /// objects tagged after that pass are never added. wheelers and jets are cleared first, while
    /// vehicles is not cleared and gathers both kinds.
    /// </summary>
    IEnumerator Start()
    {
        rmm = this.gameObject.GetComponent<RoomMultiplayerMenu>();
        os = this.gameObject.GetComponent<OptionsSetting>();
        op = GameObject.FindWithTag("xxx8").GetComponent<ObjectPooling>();
        yield return new WaitForSeconds(1);

       
        armorys = GameObject.FindGameObjectsWithTag("Armory");

    

        GameObject[] tempWheelers = GameObject.FindGameObjectsWithTag("Car");
        wheelers.Clear();

        foreach (GameObject wl in tempWheelers)
        {
            if(wl.GetComponent<HummerSync>() != null)
            {
                wheelers.Add(wl.GetComponent<HummerSync>());
                vehicles.Add(wl.GetComponent<HummerSync>());
            }
        }

        GameObject[] tempJets = GameObject.FindGameObjectsWithTag("Jet");
        jets.Clear();

        foreach (GameObject jt in tempJets)
        {
            if (jt.GetComponent<HummerSync>() != null)
            {
                jets.Add(jt.GetComponent<HummerSync>());
                vehicles.Add(jt.GetComponent<HummerSync>());
            }
        }
    }

    /// <summary>
    /// Adds a mark lasting two seconds, with alpha starting at 2/2 = 1, only while rmm.Player is
    /// set. Past 35 marks the oldest is dropped, so the list holds at most 35.
    /// </summary>
    public void AddNewMark(Vector3 playerPosition)
    {
        if(rmm.Player)
        {
            mp.Add(new MarkPoints(2, playerPosition));

            if (mp.Count > 35)
            {
                mp.RemoveAt(0);
            }
        }
    }

    public void ClearAllPoints()
    {
        spectators.Clear();
        mp.Clear();
    }

    void FixedUpdate()
    {
        if(!os)
            return;
        if(Scale<=0)
            Scale = 1;

        if(mp.Count > 0)
        {
            for (int i = 0; i < mp.Count; i++)
            {
                mp[i].fadeValue -= Time.deltaTime;

                if (mp[i].fadeValue < 0)
                {
                    mp.Remove(mp[i]);
                    // Stepping i back after a removal keeps the element that slid into slot i from
                    // being skipped.
                    i--;
                }
            }
        }


        team = os.rmm.teamName;

        // Any other team name leaves drawColor as it was.
        switch (team)
        {
            case "BlueTeam":
                drawColor = ColorHelper.SelrilioBlue;
                break;
            case "RedTeam":
                drawColor = ColorHelper.SelrilioRed;
                break;
            case "Spectator":
                drawColor = Color.white;
                break;
        }
    }

    /// <summary>
    /// Offsets pos from the player, clamps that offset to Distance*Scale, then maps world x to the
    /// right and world z upward into map pixels. Example: Size 200, Scale 1, inposition (10,10) and
    /// offset (30,_,40) give (10+130, 10+60) = (140,70); offset (300,_,0) clamps to 100 and lands
    /// at x 210, the right edge.
    /// </summary>
    Vector2 ConvertToNavPosition(Vector3 pos)
    {
        Vector2 npos;
        Vector3 s = Vector3.ClampMagnitude( pos-player.position , (Distance * Scale) );

        npos.x = inposition.x + (((s.x + (((Size * Scale) / 2))) / Scale));
        npos.y = inposition.y + (((s.z * -1) + (((Size * Scale) / 2))) / Scale);
        return npos;
    }

    public void DrawMainGUI()
    {
        // GUI calls only work during OnGUI. Turning the map by minus the player's yaw around its
        // center keeps the player's heading pointing up.
        if (MapRotation)
        {
            GUIUtility.RotateAroundPivot(-player.eulerAngles.y, (inposition + new Vector2(Size / 2, Size / 2)));
        }

        DrawNav();
        
        GUI.color = Color.white;
        GUI.DrawTexture(new Rect(inposition.x, inposition.y, Size, Size), NavBG);

        // Rotating back by the same yaw cancels the first turn when MapRotation is on, so the
        // compass image is drawn upright; with MapRotation off, this would be the only turn.
        GUIUtility.RotateAroundPivot(player.eulerAngles.y, (inposition + new Vector2(Size / 2, Size / 2)));
        GUI.DrawTexture(new Rect(inposition.x + Size / 2 - NavCompass.width / 2f, inposition.y + Size / 2 - NavCompass.height / 2f, NavCompass.width, NavCompass.height), NavCompass);
    }

    void DrawNav()
    {
        if(op.remotePlayers.Length>0)
        {
            for (int i = 0; i < op.remotePlayers.Length; i++)
            {
                // Only remote players on the local team are shown, tinted with drawColor.
                if (op.remotePlayers[i].playerTeam == team)
                {
                    Vector2 npos = ConvertToNavPosition(op.remotePlayers[i].spectatePoint.position);
                    GUI.color = drawColor;
                    GUI.DrawTexture(new Rect(npos.x - iconSize / 2, npos.y - iconSize / 2, iconSize, iconSize), navtexture);
                }
            }
        }

        if(jets.Count>0)
        {
            for (int i = 0; i < jets.Count; i++)
            {
                // Only vehicles whose CoM x is below 2950 are drawn.
                if (jets[i].CoM.position.x < 2950)
                {
                    Vector2 npos = ConvertToNavPosition(jets[i].CoM.position);
                    GUI.color = Color.white;
                    GUI.DrawTexture(new Rect(npos.x - iconSize / 2, npos.y - iconSize / 2, iconSize, iconSize), Jet);
                }
            }
        }

        if (wheelers.Count > 0)
        {
            for (int i = 0; i < wheelers.Count; i++)
            {
                if(wheelers[i].CoM.position.x<2950)
                {
                    Vector2 npos = ConvertToNavPosition(wheelers[i].CoM.position);
                    GUI.color = Color.white;
                    GUI.DrawTexture(new Rect(npos.x - iconSize / 2, npos.y - iconSize / 2, iconSize, iconSize), Wheeler);
                }
            }
        }

        if(armorys.Length > 0)
        {
            for (int i = 0; i < armorys.Length; i++)
            {
                Vector2 npos = ConvertToNavPosition(armorys[i].transform.position);
                GUI.color = Color.white;
                GUI.DrawTexture(new Rect(npos.x - iconSize / 2, npos.y - iconSize / 2, iconSize, iconSize), armory);
            }
        }

        if(team != "Spectator" && mp.Count > 0)
        {
            if(mp.Count > 0)
            {
                for (int i = 0; i<mp.Count; i++)
                {
                    if (mp[i] != null)
                    {
                        Vector2 npos = ConvertToNavPosition(mp[i].position);

                        // Marks take the opposing team's color, with alpha fadeValue/2 falling
                        // from 1 toward 0; for any other team, GUI.color stays as it was last set.
                        if(team == "BlueTeam")
                        {
                            GUI.color = new Color(ColorHelper.SelrilioRed.r, ColorHelper.SelrilioRed.g, ColorHelper.SelrilioRed.b, (mp[i].fadeValue / 2));
                        }

                        if(team == "RedTeam")
                        {
                            GUI.color = new Color(ColorHelper.SelrilioBlue.r, ColorHelper.SelrilioBlue.g, ColorHelper.SelrilioBlue.b, (mp[i].fadeValue / 2));
                        }
                        
                        GUI.DrawTexture(new Rect(npos.x - iconSize / 2, npos.y - iconSize / 2, iconSize, iconSize), navtexture);
                    }
                }
            }
        }     
    }

    public void DrawSpectatorName()
    {
        if(team == "Spectator")
        {
            GUI.depth = 5;
            if(spectators.Count > 0)
            {
                for (int i = 0; i<spectators.Count; i++)
                {
                    if (spectators[i] != null && Camera.main)
                    {
                        // The head point is the transform's localPosition raised 1.2488 on y,
                        // converted to screen pixels with z as the depth.
                        var headPos = Camera.main.WorldToScreenPoint(new Vector3(spectators[i].localPosition.x, spectators[i].localPosition.y + 1.2488f, spectators[i].localPosition.z));

                        // The offset grows with depth and caps at 50: depth 10 gives 30 and depth
                        // 20 gives 50, lifting the label further above the head.
                        if (headPos.z * 3 < 50)
                        {
                            offset = headPos.z * 3;
                        }
                        else
                        {
                            offset = 50;
                        }

                        // Positive depth means the point is in front of the camera. GUI y runs
                        // downward, so screen y is flipped against Screen.height, and the 200-wide
                        // label is centered on x.
                        if (headPos.z > 0)
                        {
                            GUI.color = Color.white;
                            GUI.Label(new Rect(headPos.x - 100, Screen.height - headPos.y - 5 - offset, 200, 30), spectators[i].name);
                        }
                    }
                }
            }
        }        
    }


}
