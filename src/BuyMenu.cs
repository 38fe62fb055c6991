/*
 * Draws the in-match armory window with two paid actions, ammo restock and teleport, and two
 * locked slots. The coin balance is held indirectly: the spendable amount is ColorHelper.cnst
 * minus cc, so cc starts at cnst (balance zero), AD lowers cc by one per pickup, and a purchase
 * adds the price to cc. Prices are likewise cnst minus rar and cnst minus tp. A purchase closes
 * the menu through RoomMultiplayerMenu, sends a message to the player object and posts a notice to
 * WhoKilledWho.
 */
using UnityEngine;

public class BuyMenu : MonoBehaviour 
{
    public Texture ammoIcon;
    public Texture teleportIcon;
    public Texture coin;
    public AudioClip restockAmmo;
    public AudioClip coinPickUp;

    [HideInInspector] public bool blockDisplay;
    /// <summary>
    /// Coin counter stored so that cnst minus cc is the balance.
    /// </summary>
    [HideInInspector] public int cc;
    [HideInInspector] public RoomMultiplayerMenu rmm;

    /// <summary>
    /// Restock price is cnst minus this value.
    /// </summary>
    [HideInInspector] public int rar = 1;
    /// <summary>
    /// Teleport price is cnst minus this value.
    /// </summary>
    [HideInInspector] public int tp = 3;

    void Awake()
    {
        rmm = gameObject.GetComponent<RoomMultiplayerMenu>();
        cc = ColorHelper.cnst;
        blockDisplay = true;
    }

    public void OnGUI()
    {
        // The lowest depth here keeps this window drawn above the other GUIs in these files.
        GUI.depth = -1000;
        GUI.skin = rmm.guiSkin;
        GUI.color = Color.white;

        GUILayout.BeginArea(new Rect(Screen.width / 2 - 380, Screen.height / 2 - 200, 760, 400), string.Empty, "window");

        SpaceDScript.DoWindowTitle("ARMORY SPOT", new Rect(Screen.width / 2 - 380, Screen.height / 2 - 200, 760f, 400));
        GUILayout.Space(60);

        GUILayout.BeginHorizontal();

        GUILayout.BeginVertical("box", GUILayout.Width(165), GUILayout.Height(230));
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label(ammoIcon, GUILayout.Width(60), GUILayout.Height(60));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUI.color = ColorHelper.SelrilioGreen;
        GUILayout.Label("Restock Ammo");
        GUI.color = Color.white;
        GUILayout.Label("'Renew ammo \non every weapon'");
        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label(coin, GUILayout.Width(15), GUILayout.Height(15));
        GUI.color = ColorHelper.SelrilioYellow;
        GUILayout.Label(" " + (ColorHelper.cnst - rar).ToString());
        GUILayout.EndHorizontal();
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // Balance at least the price; for example a balance of 5 against a price of 4 passes, and
        // buying adds 4 to cc, leaving a balance of 1.
        if (ColorHelper.cnst - cc > ColorHelper.cnst - rar || ColorHelper.cnst - cc == ColorHelper.cnst - rar)
        {
            if (GUILayout.Button("USE IT", GUILayout.Width(100), GUILayout.Height(40)))
            {
                // Nothing is charged when there is no player object.
                if (rmm.Player)
                {
                    rmm.buyMenu = false;

                    cc = cc + (ColorHelper.cnst - rar);
                    // DontRequireReceiver means no error if the player has no AddAmmo handler.
                    rmm.Player.SendMessage("AddAmmo", SendMessageOptions.DontRequireReceiver);

                    audio.PlayOneShot(restockAmmo, rmm.os.audioListenerVolume);

                    // Shows the spent amount in the WhoKilledWho info feed.
                    rmm.wkw.xpd.Add(new WhoKilledWho.XPDisplay("Ammo Restock '- " + (ColorHelper.cnst - rar).ToString() + " Coin(s)'", 15f, 0f));
			        rmm.wkw.infoTimestamp = rmm.wkw.infoTimestamp + Time.time;
                }
            }
        }
        else
        {
            GUI.color = ColorHelper.SelrilioRed;
            GUILayout.Label("NOT ENOUGH COINS");
            GUI.color = Color.white;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();

        GUILayout.BeginVertical("box", GUILayout.Width(165), GUILayout.Height(230));
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label(teleportIcon, GUILayout.Width(60), GUILayout.Height(60));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUI.color = ColorHelper.SelrilioGreen;
        GUILayout.Label("Teleport");
        GUI.color = Color.white;
        GUILayout.Label("'Your player will be \nteleported to enemy base'");
        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label(coin, GUILayout.Width(15), GUILayout.Height(15));
        GUI.color = ColorHelper.SelrilioYellow;
        GUILayout.Label(" " + (ColorHelper.cnst - tp).ToString());
        GUILayout.EndHorizontal();
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // Same balance test as the restock slot, against the teleport price.
        if (ColorHelper.cnst - cc > ColorHelper.cnst - tp || ColorHelper.cnst - cc == ColorHelper.cnst - tp)
        {
            if (GUILayout.Button("USE IT", GUILayout.Width(100), GUILayout.Height(40)))
            {
                if (rmm.Player)
                {
                    rmm.buyMenu = false;

                    // Charges the teleport price before asking the player object to teleport.
                    cc = cc + (ColorHelper.cnst - tp);
                    rmm.Player.SendMessage("TP", SendMessageOptions.DontRequireReceiver);

                    rmm.wkw.xpd.Add(new WhoKilledWho.XPDisplay("Teleporter '- " + (ColorHelper.cnst - tp).ToString() + " Coin(s)'", 15f, 0f));
			        rmm.wkw.infoTimestamp = rmm.wkw.infoTimestamp + Time.time;
                }
            }
        }
        else
        {
            GUI.color = ColorHelper.SelrilioRed;
            GUILayout.Label("NOT ENOUGH COINS");
            GUI.color = Color.white;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();

        // The two remaining slots are placeholders with no action.
        GUILayout.BeginVertical("box", GUILayout.Width(165), GUILayout.Height(230));
        GUI.color = ColorHelper.SelrilioRed;
        GUILayout.Label("Locked");
        GUI.color = Color.white;
        GUILayout.EndVertical();

        GUILayout.BeginVertical("box", GUILayout.Width(165), GUILayout.Height(230));
        GUI.color = ColorHelper.SelrilioRed;
        GUILayout.Label("Locked");
        GUI.color = Color.white;
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
        GUILayout.EndArea();
        GUI.color = Color.white;
    }

    /// <summary>
    /// Called on coin pickup: lowering cc raises the balance by one.
    /// </summary>
    public void AD()
    {
        cc--;
        audio.PlayOneShot(coinPickUp, rmm.os.audioListenerVolume);
    }

    /// <summary>
    /// Reuses the restock sound and posts the given text to the info feed.
    /// </summary>
    public void WeJustPickedAWeapon(string message)
    {
        audio.PlayOneShot(restockAmmo, rmm.os.audioListenerVolume);
        rmm.wkw.xpd.Add(new WhoKilledWho.XPDisplay(message, 15f, 0f));
        rmm.wkw.infoTimestamp = rmm.wkw.infoTimestamp + Time.time;
    }
}
