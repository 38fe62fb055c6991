/*
 * Draws the in-room pause screen and the spawn loadout menu with Unity's immediate-mode GUI,
 * reading and writing state kept on the RoomMultiplayerMenu reference and its armory object. The
 * pause panel combines team and mode buttons, a scoreboard of the blue, red and spectator lists
 * built from Photon player custom properties, and a room summary. The spawn menu uses one hover
 * value, howerIndex on the armory, for both drawing and clicking. DrawWeaponUnit records which
 * card is under the pointer during Repaint, and a later mouse press in OnGUI turns that value into
 * a slot choice or a weapon selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Scoreboard : Photon.MonoBehaviour
{
    /// <summary>
    /// Every method here reads this menu state, and OnGUI dereferences it before any other check,
    /// so it must be assigned.
    /// </summary>
    public RoomMultiplayerMenu rmm;

    /// <summary>
    /// Each of these four scroll offsets persists between GUI passes; GUILayout returns the new
    /// offset and it is stored back on every call.
    /// </summary>
    private Vector2 weaponsScroll = Vector2.zero;

    private Vector2 teamsScroll = Vector2.zero;

    private Vector2 spectatorsScroll = Vector2.zero;

    private Vector2 slotsScroll = Vector2.zero;

    /// <summary>
    /// Keeps the last resolved region name, starting empty; it keeps its previous value when the
    /// preferred region is none of the three mapped codes.
    /// </summary>
    private string tempRegion = string.Empty;

    public Scoreboard()
    {
    }

    /// <summary>
    /// Runs for every GUI event, so layout and repaint passes rebuild the same controls. The pause
    /// panel and the spawn menu are separate checks and can both draw in one pass.
    /// </summary>
    public void OnGUI()
    {
        if (!this.rmm.weConnected)
        {
            return;
        }
        // A negative depth draws this GUI above GUI scripts that have a higher depth value.
        GUI.depth = -90;
        GUI.skin = this.rmm.guiSkin;
        if (this.rmm.isPaused)
        {
            GUI.color = Color.white;
            this.MenuButtons();
            this.ShowRoomInformation();
        }
        if (this.rmm.spawnMenu)
        {
            GUI.color = Color.white;
            // The 760 by 475 window is centred on screen; on 1920 by 1080 its top-left corner is
            // at 580, 303.
            GUILayout.BeginArea(new Rect((float)(Screen.width / 2 - 380), (float)(Screen.height / 2 - 237), 760f, 475f), string.Empty, "window");
            SpaceDScript.DoWindowTitle("SPAWN MENU", new Rect((float)(Screen.width / 2 - 380), (float)(Screen.height / 2 - 200), 760f, 400f));
            GUILayout.Space(65f);
            // Rebuilt on every pass from the purchased weapons of the slot being edited; hover
            // indices of 0 or more are positions in this filtered list, not in the armory's full
            // lists.
            List<ArmoryMainMenu.Weapon> weapons = new List<ArmoryMainMenu.Weapon>();
            GUILayout.BeginHorizontal(new GUILayoutOption[0]);
            slotsScroll = GUILayout.BeginScrollView(slotsScroll, new GUILayoutOption[] { GUILayout.Width(210f), GUILayout.Height(170f) });
            GUILayout.BeginVertical(new GUILayoutOption[0]);
            // The three slot cards use hover values -2, -3 and -4, so they never collide with list
            // positions, which start at 0; -1 means nothing is hovered.
            this.DrawWeaponUnit("Primary", -2, ArmoryMainMenu.WeaponType.Primary, this.rmm.amm.selectedPrimary.icon, false);
            this.DrawWeaponUnit("Secondary", -3, ArmoryMainMenu.WeaponType.Secondary, this.rmm.amm.selectedSecondary.icon, false);
            this.DrawWeaponUnit("Additional", -4, ArmoryMainMenu.WeaponType.Additional, this.rmm.amm.selectedAdditional.icon, false);
            GUILayout.EndVertical();
            // GetLastRect only returns the real rect during Repaint; a slot hover is cleared once
            // the pointer leaves the slot column and no mouse button is held.
            if (Event.current.type == EventType.Repaint)
            {
                Rect rect = GUILayoutUtility.GetLastRect();
                if (!rect.Contains(Event.current.mousePosition) && !Input.GetMouseButton(0) && this.rmm.amm.howerIndex < -1)
                {
                    this.rmm.amm.howerIndex = -1;
                }
            }
            GUILayout.EndScrollView();
            // The shield toggle appears only when validTillString is non-empty and differs from
            // the zero-duration text.
            if (this.rmm.amm.validTillString != string.Empty && this.rmm.amm.validTillString != "0 days 0 hours 0 minutes")
            {
                this.rmm.amm.enableShield = SpaceDScript.DoToggle(new Vector2(45f, 300f), this.rmm.amm.enableShield, "Enable Shield");
            }
            GUILayout.Space(20f);
            this.weaponsScroll = GUILayout.BeginScrollView(this.weaponsScroll, true, true, new GUILayoutOption[] { GUILayout.Width(440f), GUILayout.Height(245f) });
            // At most one of these three filters matches the current type; each copies purchased
            // entries in their stored order.
            if (this.rmm.amm.type == ArmoryMainMenu.WeaponType.Primary)
            {
                for (int i = 0; i < this.rmm.amm.primaryWeapons.Count; i++)
                {
                    if (this.rmm.amm.primaryWeapons[i].purcahsed)
                    {
                        weapons.Add(this.rmm.amm.primaryWeapons[i]);
                    }
                }
            }
            if (this.rmm.amm.type == ArmoryMainMenu.WeaponType.Secondary)
            {
                for (int i = 0; i < this.rmm.amm.secondaryWeapons.Count; i++)
                {
                    if (this.rmm.amm.secondaryWeapons[i].purcahsed)
                    {
                        weapons.Add(this.rmm.amm.secondaryWeapons[i]);
                    }
                }
            }
            if (this.rmm.amm.type == ArmoryMainMenu.WeaponType.Additional)
            {
                for (int i = 0; i < this.rmm.amm.additionalWeapons.Count; i++)
                {
                    if (this.rmm.amm.additionalWeapons[i].purcahsed)
                    {
                        weapons.Add(this.rmm.amm.additionalWeapons[i]);
                    }
                }
            }
            GUILayout.BeginVertical(new GUILayoutOption[0]);
            // Cards are laid out two per row; with 5 weapons the rows hold indices 0 and 1, 2 and
            // 3, then 4 alone, because 5 fails the i + j check.
            for (int i = 0; i < weapons.Count; i += 2)
            {
                GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                for (int j = 0; j < 2; j++)
                {
                    if (i + j < weapons.Count)
                    {
                        // With selection true the type argument has no effect on the card, whose
                        // label is always the weapon name in green.
                        this.DrawWeaponUnit(weapons[i + j].name, i + j, ArmoryMainMenu.WeaponType.Additional, weapons[i + j].icon, true);
                    }
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            // With at most three entries, the weapon hover is cleared when the pointer leaves the
            // drawn grid and no button is held.
            if (weapons.Count < 4 && Event.current.type == EventType.Repaint)
            {
                Rect rect = GUILayoutUtility.GetLastRect();
                if (!rect.Contains(Event.current.mousePosition) && !Input.GetMouseButton(0) && this.rmm.amm.howerIndex > -1)
                {
                    this.rmm.amm.howerIndex = -1;
                }
            }
            GUILayout.EndScrollView();
            // With four or more entries, the scroll view's own rect is tested instead, and the
            // hover is cleared whether or not a button is held.
            if (weapons.Count > 3 && Event.current.type == EventType.Repaint)
            {
                Rect rect = GUILayoutUtility.GetLastRect();
                if (!rect.Contains(Event.current.mousePosition) && this.rmm.amm.howerIndex > -1)
                {
                    this.rmm.amm.howerIndex = -1;
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(10f);
            GUILayout.BeginHorizontal("box", new GUILayoutOption[] { GUILayout.Height(30f) });
            GUILayout.Label("Select weapons you want to spawn with and save", new GUILayoutOption[] { GUILayout.Height(30f) });
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical(new GUILayoutOption[0]);
            GUILayout.Space(3f);
            // SAVE only closes the spawn menu; selections were already written to the armory as
            // cards were clicked.
            if (GUILayout.Button("SAVE", new GUILayoutOption[] { GUILayout.Width(170f), GUILayout.Height(23f) }))
            {
                this.rmm.spawnMenu = false;
                audio.PlayOneShot(this.rmm.clickSound);
            }
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            // Acts on the hover value from the last Repaint: -2 to -4 switch the slot being
            // edited, and 0 or more store that entry of the filtered list into the current slot.
            // Example: clicking the second card while editing Secondary stores weapons[1] into
            // selectedSecondary.
            if (Input.GetMouseButtonDown(0))
            {
                if (this.rmm.amm.howerIndex < -1)
                {
                    if (this.rmm.amm.howerIndex == -2)
                    {
                        this.rmm.amm.type = ArmoryMainMenu.WeaponType.Primary;
                    }
                    if (this.rmm.amm.howerIndex == -3)
                    {
                        this.rmm.amm.type = ArmoryMainMenu.WeaponType.Secondary;
                    }
                    if (this.rmm.amm.howerIndex == -4)
                    {
                        this.rmm.amm.type = ArmoryMainMenu.WeaponType.Additional;
                    }
                }
                if (this.rmm.amm.howerIndex > -1)
                {
                    if (this.rmm.amm.type == ArmoryMainMenu.WeaponType.Primary)
                    {
                        this.rmm.amm.selectedPrimary = weapons[this.rmm.amm.howerIndex];
                    }
                    if (this.rmm.amm.type == ArmoryMainMenu.WeaponType.Secondary)
                    {
                        this.rmm.amm.selectedSecondary = weapons[this.rmm.amm.howerIndex];
                    }
                    if (this.rmm.amm.type == ArmoryMainMenu.WeaponType.Additional)
                    {
                        this.rmm.amm.selectedAdditional = weapons[this.rmm.amm.howerIndex];
                    }
                }
            }
            GUILayout.EndArea();
        }
    }

    private void MenuButtons()
    {
        // The 1000 by 600 pause window is centred; the buttons below use coordinates relative to
        // this area.
        GUILayout.BeginArea(new Rect((float)(Screen.width / 2 - 500), (float)(Screen.height / 2 - 300), 1000f, 600f), string.Empty, "window");
        if (PhotonNetwork.room != null)
        {
            SpaceDScript.DoWindowTitle(PhotonNetwork.room.name, new Rect((float)(Screen.width / 2 - 500), (float)(Screen.height / 2 - 300), 1000f, 600f));
        }
        if (SpaceDScript.DoButton(new Rect(45f, 275f, 170f, 55f), "OPTIONS"))
        {
            this.rmm.options = !this.rmm.options;
            audio.PlayOneShot(this.rmm.clickSound, this.rmm.os.audioListenerVolume);
        }
        if (SpaceDScript.DoButton(new Rect(45f, 320f, 170f, 55f), "LEAVE SERVER"))
        {
            audio.PlayOneShot(this.rmm.clickSound, this.rmm.os.audioListenerVolume);
            this.rmm.LeaveRoom();
        }
        // Team buttons exist only in TDM and Elimination; each is disabled during spawn delay,
        // while that side is flagged unbalanced, or when the player is already on it.
        if (this.rmm.GameMode == "TDM" || this.rmm.GameMode == "Elimination")
        {
            if (this.rmm.spawnDelay || this.rmm.unbalancedBlue || this.rmm.teamName == "BlueTeam")
            {
                GUI.enabled = false;
            }
            else
            {
                GUI.enabled = true;
            }
            if (SpaceDScript.DoButton(new Rect(45f, 95f, 170f, 55f), "BLUE TEAM"))
            {
                this.SelectTeamButtonPressed("BlueTeam", this.rmm.blueTeam.Count);
            }
            if (this.rmm.spawnDelay || this.rmm.unbalancedRed || this.rmm.teamName == "RedTeam")
            {
                GUI.enabled = false;
            }
            else
            {
                GUI.enabled = true;
            }
            if (SpaceDScript.DoButton(new Rect(45f, 140f, 170f, 55f), "RED TEAM"))
            {
                this.SelectTeamButtonPressed("RedTeam", this.rmm.redTeam.Count);
            }
        }
        // FLY MODE is disabled during spawn delay or while the Spectator flag is set, and joins
        // through the team routine as "Spectator" with a count of 0.
        if (this.rmm.spawnDelay || this.rmm.Spectator)
        {
            GUI.enabled = false;
        }
        else
        {
            GUI.enabled = true;
        }
        if (SpaceDScript.DoButton(new Rect(45f, 230f, 170f, 55f), "FLY MODE"))
        {
            audio.PlayOneShot(this.rmm.clickSound);
            this.SelectTeamButtonPressed("Spectator", 0);
        }
        // GUI.enabled is global GUI state, so it is reset before each button's own condition and
        // again before the scoreboard, which keeps later controls from being left disabled.
        GUI.enabled = true;
        if (this.rmm.spawnDelay || this.rmm.spectatePlayer)
        {
            GUI.enabled = false;
        }
        else
        {
            GUI.enabled = true;
        }
        // SPECTATOR is disabled during spawn delay or while the player is already spectating
        // someone.
        if (SpaceDScript.DoButton(new Rect(45f, 185f, 170f, 55f), "SPECTATOR"))
        {
            audio.PlayOneShot(this.rmm.clickSound);
            this.rmm.isPaused = false;
            this.rmm.SwapTeam("Spectator");
            // During play the player watches from the spectator start pose through the welcome
            // camera; otherwise any existing player object is destroyed.
            if (this.rmm.gameStatus == "Play")
            {
                this.rmm.ActivateWellcomeCamera(this.rmm.spectatorInitialPos.position, this.rmm.spectatorInitialPos.eulerAngles, true);
                this.rmm.spectatePlayer = true;
            }
            else
            {
                this.rmm.DestroyPlayerIfExist();
            }
            this.rmm.wkw.SwappedTeams("Spectators");
        }
        GUI.enabled = true;
        this.ScoreboardWindow();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Closes the pause menu and moves the local player to team_name. In TDM the player always
    /// respawns through RespawnDelay with 5, and the spawn menu opens unless joining as Spectator.
    /// Elimination does the same only when the target team is empty. When that team already has
    /// players, the player joins and watches from the spectator start pose instead of spawning. In
    /// every game mode the team name is then passed to wkw.SwappedTeams.
    /// </summary>
    private void SelectTeamButtonPressed(string team_name, int teamPlayerCount)
    {
        this.audio.PlayOneShot(this.rmm.clickSound);
        this.rmm.isPaused = false;
        if (this.rmm.GameMode == "TDM")
        {
            // The existing player object, if there is one, is told to swap teams before the
            // respawn is scheduled.
            if (this.rmm.Player != null)
            {
                this.rmm.Player.GetComponent<PlayerDamage>().SwapTeams();
            }
            this.rmm.RespawnDelay(team_name, 5, true);
            this.rmm.spawnMenu = (team_name != "Spectator");
        }
        if (this.rmm.GameMode == "Elimination")
        {
            // FLY MODE passes 0 here, so in Elimination a spectator always takes the respawn
            // branch.
            if (teamPlayerCount > 0)
            {
                if (this.rmm.teamName != team_name)
                {
                    this.rmm.SwapTeam(team_name);
                }
                this.rmm.ActivateWellcomeCamera(this.rmm.spectatorInitialPos.position, this.rmm.spectatorInitialPos.eulerAngles, true);
            }
            else
            {
                if (this.rmm.Player != null)
                {
                    this.rmm.Player.GetComponent<PlayerDamage>().SwapTeams();
                }
                this.rmm.RespawnDelay(team_name, 5, true);
                this.rmm.spawnMenu = (team_name != "Spectator");
            }
        }
        this.rmm.wkw.SwappedTeams(team_name);
    }

    /// <summary>
    /// The headers are drawn at fixed positions inside the pause area with SpaceDScript. The player
    /// rows are laid out with GUILayout, and the 80 and 185 pixel spaces place them below those
    /// headers and to the right of the button column.
    /// </summary>
    private void ScoreboardWindow()
    {
        GUI.color = ColorHelper.SelrilioBlue;
        SpaceDScript.DoLabel(new Rect(238f, 87f, 290f, 45f), "Blue Team (" + this.rmm.blueTeamAlive + "/" + this.rmm.blueTeamToTal + ")");
        GUI.color = Color.white;
        SpaceDScript.DoLabel(new Rect(437f, 87f, 290f, 45f), "Kills");
        SpaceDScript.DoLabel(new Rect(482f, 87f, 290f, 45f), "Deaths");
        SpaceDScript.DoLabel(new Rect(535f, 87f, 290f, 45f), "Ping");
        GUI.color = ColorHelper.SelrilioRed;
        SpaceDScript.DoLabel(new Rect(588f, 87f, 290f, 45f), "Red Team (" + this.rmm.redTeamAlive + "/" + this.rmm.redTeamTotal + ")");
        GUI.color = Color.white;
        SpaceDScript.DoLabel(new Rect(785f, 87f, 290f, 45f), "Kills");
        SpaceDScript.DoLabel(new Rect(830f, 87f, 290f, 45f), "Deaths");
        SpaceDScript.DoLabel(new Rect(883f, 87f, 290f, 45f), "Ping");
        GUI.color = Color.white;
        SpaceDScript.DoLabel(new Rect(238f, 427f, 290f, 45f), "Spectators (" + this.rmm.spectatorsTotal + ")");
        GUI.color = Color.white;
        SpaceDScript.DoLabel(new Rect(437f, 427f, 290f, 45f), "Kills");
        SpaceDScript.DoLabel(new Rect(482f, 427f, 290f, 45f), "Deaths");
        SpaceDScript.DoLabel(new Rect(535f, 427f, 290f, 45f), "Ping");
        GUILayout.Space(80f);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space(185f);
        // Blue and red columns share one scroll view, so they scroll together.
        this.teamsScroll = GUILayout.BeginScrollView(this.teamsScroll, true, true, new GUILayoutOption[] { GUILayout.Width(725f), GUILayout.Height(300f) });
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        this.DrawPlayersOnScoreBoard(this.rmm.blueTeam, ColorHelper.SelrilioBlue);
        GUILayout.EndVertical();
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        this.DrawPlayersOnScoreBoard(this.rmm.redTeam, ColorHelper.SelrilioRed);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        GUILayout.EndHorizontal();
        GUILayout.Space(40f);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space(186f);
        // All spectators are drawn into a single horizontal row inside a 70-pixel-high scroll
        // view.
        this.spectatorsScroll = GUILayout.BeginScrollView(this.spectatorsScroll, true, true, new GUILayoutOption[] { GUILayout.Width(725f), GUILayout.Height(70f) });
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        this.DrawPlayersOnScoreBoard(this.rmm.spectators, Color.white);
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Draws one boxed row per player, or a single "Empty..." box for an empty list. Only the local
    /// player's box is at full opacity; other players' boxes use 45% alpha, while the icons, name
    /// and numbers set their own colour.
    /// </summary>
    private void DrawPlayersOnScoreBoard(List<PhotonPlayer> players, Color nameColor)
    {
        GUI.color = Color.white;
        if (players.Count > 0)
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (PhotonNetwork.player == players[i])
                {
                    GUI.color = Color.white;
                }
                else
                {
                    GUI.color = new Color(1f, 1f, 1f, 0.45f);
                }
                GUILayout.BeginVertical("box", new GUILayoutOption[] { GUILayout.Width(340f), GUILayout.Height(40f) });
                GUILayout.BeginHorizontal(new GUILayoutOption[] { GUILayout.Width(190f) });
                // PlayerStatus is read as a Vector2: x equal to zero marks the player dead, and y
                // is printed under the Ping header. A missing property counts as zero, which also
                // shows the dead icon.
                Vector2 status = players[i].customProperties["PlayerStatus"] != null ? (Vector2)players[i].customProperties["PlayerStatus"] : Vector2.zero;
                if (status.x == 0f)
                {
                    GUI.color = Color.white;
                    GUILayout.Label(this.rmm.deadIcon, new GUILayoutOption[] { GUILayout.Width(15f), GUILayout.Height(15f) });
                }
                if (players[i].customProperties["Logged"] != null)
                {
                    GUI.color = Color.white;
                    // The sign is ignored. Example: -150 becomes 150, which is above 100, so
                    // loggedIcon shows; 1 shows firstIcon, 2 to 100 show topIcon, and 0 shows no
                    // icon.
                    int memberType = Mathf.Abs((int)players[i].customProperties["Logged"]);
                    if (memberType > 0)
                    {
                        if (memberType == 1)
                        {
                            GUILayout.Label(this.rmm.firstIcon, new GUILayoutOption[] { GUILayout.Width(15f), GUILayout.Height(15f) });
                        }
                        else
                        {
                            if (memberType > 100)
                            {
                                GUILayout.Label(this.rmm.loggedIcon, new GUILayoutOption[] { GUILayout.Width(15f), GUILayout.Height(15f) });
                            }
                            else
                            {
                                GUILayout.Label(this.rmm.topIcon, new GUILayoutOption[] { GUILayout.Width(15f), GUILayout.Height(15f) });
                            }
                        }
                    }
                }
                GUI.color = nameColor;
                GUILayout.Label(players[i].name, new GUILayoutOption[] { GUILayout.Width(200f) });
                GUILayout.EndHorizontal();
                GUI.color = Color.white;
                GUILayout.BeginHorizontal(new GUILayoutOption[0]);
                GUILayout.Space(200f);
                // Kills and deaths are truncated to integers; without this property the whole
                // numbers row, ping included, stays empty.
                if (players[i].customProperties["KillsDeaths"] != null)
                {
                    Vector3 kd = (Vector2)players[i].customProperties["KillsDeaths"];
                    GUILayout.Label(((int)kd.x).ToString(), new GUILayoutOption[] { GUILayout.Width(40f) });
                    GUILayout.Label(((int)kd.y).ToString(), new GUILayoutOption[] { GUILayout.Width(45f) });
                    GUILayout.Label(((int)status.y).ToString(), new GUILayoutOption[0]);
                }
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }
        }
        else
        {
            GUI.color = new Color(1f, 1f, 1f, 0.45f);
            GUILayout.BeginHorizontal("box", new GUILayoutOption[] { GUILayout.Width(340f), GUILayout.Height(40f) });
            GUI.color = Color.white;
            GUILayout.Label("Empty...", new GUILayoutOption[0]);
            GUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Draws one card and records hover. Slot cards (selection false) are 50 high and list cards
    /// 75. The hovered card gets a translucent yellow box. While the left button is held, its image
    /// shrinks to 90% and is padded to stay centred: a 100-pixel preview becomes 90 wide after 5
    /// pixels of space. The slot card for the type being edited reads "Select Any Weapon" in
    /// orange; other slot cards show their name in cyan.
    /// </summary>
    private void DrawWeaponUnit(string name, int index, ArmoryMainMenu.WeaponType type, Texture preview, bool selection)
    {
        int height = 75;
        float scale = 1f;
        float max_width = (float)preview.width;
        if (!selection)
        {
            height = 50;
        }
        if (this.rmm.amm.howerIndex == index)
        {
            GUI.color = new Color(1f, 1f, 0f, 0.35f);
            if (Input.GetMouseButton(0))
            {
                scale = 0.9f;
            }
        }
        else
        {
            GUI.color = Color.white;
        }
        GUILayout.BeginVertical("box", new GUILayoutOption[] { GUILayout.Width(200f), GUILayout.Height((float)height) });
        GUI.color = Color.white;
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Space((max_width - max_width * scale) / 2f);
        GUILayout.Label(preview, new GUILayoutOption[] { GUILayout.Width(max_width * scale), GUILayout.Height((float)preview.height * scale) });
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        if (this.rmm.amm.type != type || selection)
        {
            if (!selection)
            {
                GUI.color = Color.cyan;
            }
            else
            {
                GUI.color = ColorHelper.SelrilioGreen;
            }
            GUILayout.Label(name, new GUILayoutOption[0]);
            GUI.color = Color.white;
        }
        else
        {
            GUI.color = ColorHelper.SelrilioOrange;
            GUILayout.Label("Select Any Weapon", new GUILayoutOption[0]);
            GUI.color = Color.white;
        }
        GUILayout.EndVertical();
        // Hover is set only during Repaint, when GetLastRect holds this card's real rect; OnGUI
        // reads the value on the next mouse press.
        if (Event.current.type == EventType.Repaint && GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
        {
            this.rmm.amm.howerIndex = index;
        }
    }

    /// <summary>
    /// Drawn only while in a room, at fixed offsets from the screen centre.
    /// </summary>
    private void ShowRoomInformation()
    {
        if (PhotonNetwork.room != null)
        {
            // Only the eu, us and jp region codes are mapped to names.
            if (PhotonNetwork.PhotonServerSettings.PreferredRegion == CloudRegionCode.eu)
            {
                this.tempRegion = "Europe";
            }
            if (PhotonNetwork.PhotonServerSettings.PreferredRegion == CloudRegionCode.us)
            {
                this.tempRegion = "USA";
            }
            if (PhotonNetwork.PhotonServerSettings.PreferredRegion == CloudRegionCode.jp)
            {
                this.tempRegion = "Asia";
            }
            GUI.color = ColorHelper.SelrilioGreen;
            SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 75), 165f, 30f), PhotonNetwork.room.name);
            GUI.color = Color.white;
            SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 95), 180f, 30f), "By: " + (string)PhotonNetwork.room.customProperties["Creator"]);
            SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 115), 180f, 30f), "Players: " + PhotonNetwork.room.playerCount + " / " + PhotonNetwork.room.maxPlayers);
            SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 135), 180f, 30f), "Map: " + (string)PhotonNetwork.room.customProperties["MapName"]);
            string gm = this.rmm.GameMode;
            // "NUKE" is prefixed only when both nextNukeTime and nukeDelay are positive.
            if (this.rmm.nextNukeTime > 0f && this.rmm.nukeDelay > 0f)
            {
                gm = "NUKE " + this.rmm.GameMode;
            }
            SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 155), 180f, 30f), "Game Mode: " + gm);
            SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 175), 180f, 30f), "Region: " + this.tempRegion);
            // An empty Password property marks the room public; any other value shows it as
            // private.
            if ((string)PhotonNetwork.room.customProperties["Password"] == string.Empty)
            {
                GUI.color = ColorHelper.SelrilioGreen;
                SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 195), 180f, 30f), "This server is Public");
            }
            else
            {
                GUI.color = ColorHelper.SelrilioYellow;
                SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 195), 180f, 30f), "This server is Private");
            }
            // RegisteredOnly is stored as a string, so only the exact text "True" shows the
            // notice.
            if ((string)PhotonNetwork.room.customProperties["RegisteredOnly"] == "True")
            {
                GUI.color = ColorHelper.SelrilioYellow;
                SpaceDScript.DoLabel(new Rect((float)(Screen.width / 2 - 450), (float)(Screen.height / 2 + 215), 180f, 30f), "Only for registered users");
            }
        }
    }
}
