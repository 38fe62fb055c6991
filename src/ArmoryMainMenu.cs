/*
 * Holds the armory's weapon catalogue and the player's owned and rented items. On start, and again
 * whenever the MainMenu scene loads (unless EnableExternalControl was called first), LoadConfig
 * downloads a text config and writes its values into the weapon lists set up in the Inspector. It
 * then marks free weapons as owned, sorts the lists by XP and applies purchase data through
 * SetupPurchasedData. ReadWriteArmoryPublic posts a purchase action to a server script and sends
 * the reply through the same SetupPurchasedData, so both paths share the purchased flags,
 * upgradeRented, validTillString and enableShield. doneLoadingWeaponConfig is false while a load
 * is under way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// LoadConfig only fills in values for weapons already in the lists, matched by name; it never adds
/// or removes list entries.
/// </summary>
public class ArmoryMainMenu : MonoBehaviour 
{
    public enum WeaponType { Primary, Secondary, Additional, Upgrades }
    [HideInInspector]
    public WeaponType type;
    [HideInInspector]
    public Vector2 menuScroll;
    [HideInInspector]
    public Vector2 infoScroll;
    //
    [HideInInspector]
    public Weapon weaponToPreview;
    //
    [HideInInspector]
    public int howerIndex;
    //
    public List<Weapon> primaryWeapons;
    public List<Weapon> secondaryWeapons;
    public List<Weapon> additionalWeapons;
    public List<Weapon> specialItems;
    /// <summary>
    /// Collects every weapon from the four lists that LoadConfig walks. Contains keeps out
    /// duplicates, and nothing here ever clears it.
    /// </summary>
    public List<Weapon> miniWeaponList;
    //
    [HideInInspector]
    public List<plyrs> pls = new List<plyrs>();
    [HideInInspector]
    public plyrs tmp;

    [HideInInspector]
    public bool blk;
    //
    [HideInInspector]
    public bool doneLoadingWeaponConfig = true;
    //
    [HideInInspector]
    public string GameMode;
    [HideInInspector]
    public string OurTeam;
    //
    [HideInInspector]
    public Weapon selectedPrimary;
    [HideInInspector]
    public Weapon selectedSecondary;
    [HideInInspector]
    public Weapon selectedAdditional;
    //
    [HideInInspector]
    public bool purchasingItem;
    //
    [HideInInspector]
    public int daysToRent = 0;
    [HideInInspector]
    public bool enableShield;
    [HideInInspector]
    public bool paintballWeapon;
    //
    private bool externalControl = false;
    //
    //--PHP
    private string armoryDocPath = "https://game.example/Game/PHP/Public/ArmoryMenuActions.php";
    //
    private string outPutTextNEW;
    //
    [HideInInspector]
    public string upgradeRented = string.Empty;
    /// <summary>
    /// While an upgrade is rented this holds the server's rental text as given; otherwise it holds
    /// the zero-duration text.
    /// </summary>
    [HideInInspector]
    public string validTillString = "0 days 0 hours 0 minutes";
    [HideInInspector]
    public int rentCost = 1000;
    [HideInInspector]
    public string selectedSpecial = string.Empty;
    //
    private List<Weapon> tempPrimary = new List<Weapon>();

    /// <summary>
    /// purcahsed and weaponID are set at runtime. weaponID comes from the config's ID line, and
    /// purcahsed from EnableFreeWeapons and CheckWeapons.
    /// </summary>
    [System.Serializable]
    public class Weapon 
    {
        public string name = "Item Name Here";
        public int XPRequired;
        public string description = "Some Description";
        public Texture2D icon;
        /// <summary>
        /// LoadConfig writes into these nested objects in place rather than replacing them.
        /// </summary>
        public WeaponCharacteristics characteristics;
        public WeaponDamage damage;
        [HideInInspector]
        public bool purcahsed;
        [HideInInspector]
        public int weaponID;
    }
    [System.Serializable]
    public class WeaponDamage
    {
        public float head;
        public float torso;
        public float limbs;
    }
    [System.Serializable]
    public class WeaponCharacteristics 
    {
        public bool invisibleToRadar = false;
        public float bulletSpread;
        public float recoil;
        public float fireRate;
        public int ammo;
        public int reserveAmmo;
        public float playerSpeedMultiplier = 1f;
        public float aimFOV = 50f;
    }
    [System.Serializable]
    public class plyrs
    {
        public string di;
        public float dmg;
        public bool dn;
        public plyrs(string v1, float v2, bool v3)
        {
            di = v1;
            dmg = v2;
            dn = v3;
        }
    }

    /// <summary>
    /// Returns a negative, zero or positive value so List.Sort puts weapons in ascending XPRequired
    /// order. For example, A at 200 and B at 500 gives -300, so A comes first.
    /// </summary>
    private int SortItems(Weapon A, Weapon B)
    {
        return A.XPRequired-B.XPRequired;
    }
    /// <summary>
    /// Same subtraction as SortItems, ordering by ascending weaponID.
    /// </summary>
    private int SortMiniWeaponList(Weapon A, Weapon B)
    {
        return A.weaponID-B.weaponID;
    }

    /// <summary>
    /// Passes empty purchase data, so only free weapons end up owned and the rental state is
    /// cleared until a server reply arrives.
    /// </summary>
    void Start()
    {
        if (!externalControl) 
        {
            StartCoroutine(LoadConfig(string.Empty, string.Empty));
            purchasingItem = false;
        }
    }
    /// <summary>
    /// Resets each weapon's owned flag to exactly whether it is free. It must run before
    /// SetupPurchasedData adds purchased IDs, or those flags would be wiped.
    /// </summary>
    private void EnableFreeWeapons(List<Weapon> wpns)
    {
        foreach (Weapon wp in wpns)
        {
            if (wp.XPRequired == 0) { wp.purcahsed = true; }
            else { wp.purcahsed = false; }
        }
    }

    void OnLevelWasLoaded(int index)
    {
        if (!externalControl)
        {
            if (Application.loadedLevelName == "MainMenu")
            {
                // StopAllCoroutines cancels any load still waiting or retrying, so only the new
                // one runs.
                StopAllCoroutines();
                StartCoroutine(LoadConfig(string.Empty, string.Empty));
            }
        }
        // Saves the shield toggle on every scene load, whatever the scene and whatever
        // externalControl is. SetupPurchasedData reads it back when an upgrade is rented.
        PlayerPrefs.SetInt("EnableShieldxXx", enableShield == true ? 1 : 0);
    }

    /// <summary>
    /// purchasedWeapons is a comma-separated list of weapon IDs and nanocompData is the rental
    /// text. Both are held until parsing ends, passed to SetupPurchasedData, and carried into each
    /// retry.
    /// </summary>
    public IEnumerator LoadConfig(string purchasedWeapons, string nanocompData)
    {
        doneLoadingWeaponConfig = false;
        // The version query parameter is a random number so each request gets a fresh URL instead
        // of a cached copy of the config.
        WWW www = new WWW(GetDownloadLocation());
        yield return www;
        if (www.error == null)
        {
            //good
            string rawData = www.text;
            www.Dispose();
            //
            string[] chunks = rawData.Split(new[] { "§" }, System.StringSplitOptions.None);
            //
            foreach (string chunk in chunks)
            {
                // Chunks of 15 characters or fewer are skipped, so blank or stray separator pieces
                // between "§" blocks never match a weapon.
                if (chunk.Length > 15)
                {
                    // k selects the list: 0 primary, 1 secondary, 2 additional, 3 specialItems.
                    // The new List made on each pass is replaced straight away by one of these.
                    for (int k = 0; k < 4; k++)
                    {
                        List<Weapon> weaponsToCheck = new List<Weapon>();
                        if (k == 0) { weaponsToCheck = primaryWeapons; }
                        if (k == 1){ weaponsToCheck = secondaryWeapons; }
                        if (k == 2){ weaponsToCheck = additionalWeapons; }
                        if (k == 3){ weaponsToCheck = specialItems; }
                        //
                        foreach (Weapon wp in weaponsToCheck)
                        {
                            // Matching is a case-insensitive substring test, so a weapon whose
                            // name is contained in another weapon's chunk also takes that chunk's
                            // values; a later matching chunk overwrites earlier ones.
                            if (chunk.ToLower().Contains(wp.name.ToLower()))
                            {
                                //good
                                string[] lines = chunk.Split(new char[] { '\n' });
                                // For a line "BS: 0.5", the spaces are stripped to give "BS:0.5",
                                // which splits into "BS" and "0.5". bulletSpread then becomes 0.5,
                                // parsed with the invariant culture so '.' is always the decimal
                                // separator.
                                foreach (string st in lines)
                                {
                                    string[] sd;
                                    // Description lines keep their spaces; every other line has
                                    // all spaces removed before splitting on ':' so keys like "XP"
                                    // compare exactly.
                                    if (st.Contains("Description")) { sd = st.Split(new char[] { ':' }); }
                                    else { sd = st.Replace(" ", string.Empty).Split(new char[] { ':' }); }
                                    //good
                                    if (sd[0].Contains("Description")) { wp.description = st.Substring(st.IndexOf(':') + 1); }
                                    //
                                    if (sd[0] == "XP") { wp.XPRequired = int.Parse(sd[1]); }
                                    //
                                    if (sd[0] == "ITR") { wp.characteristics.invisibleToRadar = sd[1].Contains("True") ? true : false; }
                                    if (sd[0] == "BS") { wp.characteristics.bulletSpread = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    if (sd[0] == "R") { wp.characteristics.recoil = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    if (sd[0] == "FR") { wp.characteristics.fireRate = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    if (sd[0] == "PSM") { wp.characteristics.playerSpeedMultiplier = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    if (sd[0] == "FOV") { wp.characteristics.aimFOV = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    if (sd[0] == "DH") { wp.damage.head = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    if (sd[0] == "DT") { wp.damage.torso = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    if (sd[0] == "DL") { wp.damage.limbs = float.Parse(sd[1], System.Globalization.CultureInfo.InvariantCulture); }
                                    // weaponID is the value CheckWeapons compares purchased IDs
                                    // against.
                                    if (sd[0] == "ID") { wp.weaponID = int.Parse(sd[1]); }
                                    if (sd[0] == "A") { wp.characteristics.ammo = int.Parse(sd[1]); }
                                    if (sd[0] == "RA") { wp.characteristics.reserveAmmo = int.Parse(sd[1]); }
                                }
                            }
                            //
                            if (!miniWeaponList.Contains(wp))
                            {
                                //good
                                miniWeaponList.Add(wp);
                            }
                        }
                    }
                }
            }
            //good
            print("Weapon Config Loaded");
            // Set true before the sorting and purchase data are applied. Everything after it runs
            // in the same frame with no yield, so no other frame sees the lists half done.
            doneLoadingWeaponConfig = true;
            //
            EnableFreeWeapons(primaryWeapons);
            EnableFreeWeapons(secondaryWeapons);
            EnableFreeWeapons(additionalWeapons);
            //
            //---sort weapons
            tempPrimary.Clear();
            // Free primaries (XPRequired 0) are pulled out, the rest sorted by XP, then the free
            // ones put back at the front in their original order. For XP values 500, 0, 200, 0
            // this gives 0, 0, 200, 500 with the two free ones keeping their order.
            for (int k = 0; k < primaryWeapons.Count; k++) 
            {
                if (primaryWeapons[k].XPRequired == 0) 
                {
                    tempPrimary.Add(primaryWeapons[k]);
                }
            }
            //
            for (int k = 0; k < tempPrimary.Count; k++)
            {
                primaryWeapons.Remove(tempPrimary[k]);
            }
            // List.Sort is unstable, so weapons with equal XPRequired may change relative order
            // between loads.
            primaryWeapons.Sort(new System.Comparison<Weapon>(SortItems));
            //
            for (int k = 0; k < tempPrimary.Count; k++)
            {
                primaryWeapons.Insert(k,tempPrimary[k]);
            }

            //
            secondaryWeapons.Sort(new System.Comparison<Weapon>(SortItems));
            additionalWeapons.Sort(new System.Comparison<Weapon>(SortItems));
            //
            SetupPurchasedData(purchasedWeapons, nanocompData);
        }
        else
        {
            //bad
            print(www.error);
            www.Dispose();
            // On error the load restarts after a second, with no retry limit, and
            // doneLoadingWeaponConfig stays false until one attempt succeeds.
            yield return new WaitForSeconds(1f);
            StartCoroutine(LoadConfig(purchasedWeapons, nanocompData));
        }
    }
    /// <summary>
    /// In the editor this builds a local file URL under the project's __Bundles folder. Otherwise
    /// it picks the staging or production path depending on whether the page URL contains
    /// "Staging", a case-sensitive test. Each call appends a new random version, for example
    /// WepConf.txt?version=4821.
    /// </summary>
    string GetDownloadLocation()
    {
        if (!Application.isEditor)
        {
            if (Application.absoluteURL.Contains("Staging")) { return "https://files.game.example/Game/Staging/" + "WepConf" + ".txt?version=" + UnityEngine.Random.Range(1, 9999999); }
            else { return "https://files.game.example/Game/Production/" + "WepConf" + ".txt?version=" + UnityEngine.Random.Range(1, 9999999); }
        }
        else { return "file://" + Application.dataPath + "/__Bundles/" + "WepConf" + ".txt?version=" + UnityEngine.Random.Range(1, 9999999); }
    }

    public void ReadWriteArmoryPublic(string action, string hash, int item)
    {
        // Drops the request while another purchase is in flight; purchasingItem is reset only when
        // the request coroutine finishes.
        if (!purchasingItem)
        {
            StartCoroutine(ReadWriteArmory(action, hash, item));
        }
    }
    /// <summary>
    /// Posts "hash,item" as data together with action. It expects a reply of at least three
    /// '§'-separated fields: the cash amount, the purchased ID list and the rental text. For
    /// example, "500§3,7§" gives cash 500, IDs 3 and 7, and an empty rental text, which clears the
    /// upgrade.
    /// </summary>
    private IEnumerator ReadWriteArmory(string action, string hash, int item)
    {
        purchasingItem = true;
        //---
        string submitData = ("" + hash + "," + item);
        //
        WWWForm form = new WWWForm();
        form.AddField("data", submitData);
        form.AddField("action", action);
        WWW www = new WWW(armoryDocPath, form);
        yield return www;
        if (www.error == null)
        {
            //good
            string[] outPut = www.text.Trim().Split(new[] { "§" }, System.StringSplitOptions.None);
            //
            if (outPut[0] != string.Empty && outPut.Length > 2)
            {
                SetupPurchasedData(outPut[1], outPut[2]);
                // The rental day count goes back to zero after each accepted reply.
                daysToRent = 0;
                //
                if (GameObject.FindWithTag("AccountManager") != null)
                {
                    // The first field must parse as an int or this throws before purchasingItem is
                    // cleared, blocking later purchases.
                    GameObject.FindWithTag("AccountManager").SendMessage("TakeCash", int.Parse(outPut[0]), SendMessageOptions.DontRequireReceiver);
                }
            }
            //
            print("Armory Items Loaded");
        }
        else
        {
            //bad
            print(www.error);
            // A failed request clears the rented upgrade and shield locally until the next
            // successful load.
            enableShield = false;
            upgradeRented = string.Empty;
            validTillString = "0 days 0 hours 0 minutes";
        }
        // Reached on both branches, so ReadWriteArmoryPublic accepts a new request once this one
        // ends.
        purchasingItem = false;
    }

    /// <summary>
    /// Marks purchased weapons in the primary, secondary and additional lists (specialItems is not
    /// checked), then sets the rental state from nanocompData.
    /// </summary>
    private void SetupPurchasedData(string purchasedWeapons, string nanocompData)
    {
        // An empty list leaves purchase flags as they are; IDs are only ever added, never removed,
        // here.
        if (purchasedWeapons != string.Empty)
        {
            CheckWeapons(primaryWeapons, purchasedWeapons);
            CheckWeapons(secondaryWeapons, purchasedWeapons);
            CheckWeapons(additionalWeapons, purchasedWeapons);
        }
        //---
        if (nanocompData == string.Empty)
        {
            upgradeRented = string.Empty;
            validTillString = "0 days 0 hours 0 minutes";
            enableShield = false;            
        }
        else
        {
            // upgradeRented is set to the same value that CanShield and AdvancedU compare against,
            // so any non-empty rental text passes both checks.
            upgradeRented = WM.UserScore.ConvertFromIntToString(275);
            //
            validTillString = nanocompData;
            // The shield defaults to on while rented, but a saved EnableShieldxXx value overrides
            // it: 1 means on, anything else off.
            enableShield = true;
            //
            if (PlayerPrefs.HasKey("EnableShieldxXx"))
            {
                enableShield = PlayerPrefs.GetInt("EnableShieldxXx") == 1 ? true : false;
            }
        }
    }

    private void CheckWeapons(List<Weapon> wpns, string output)
    {
        // Empty entries from trailing or doubled commas are skipped; any other non-numeric entry
        // throws in int.Parse.
        string[] dataPurchased = output.Split(new char[] {','});
        foreach (string dt in dataPurchased)
        {
            if (dt != string.Empty)
            {
                foreach (Weapon wp in wpns)
                {
                    // Each entry is parsed once per weapon in the list. Every weapon carrying that
                    // ID is marked, so weapons that share an ID all become owned.
                    if (wp.weaponID == int.Parse(dt))
                    {
                        wp.purcahsed = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when the rental value matches and the shield is switched on; AdvancedU checks the
    /// rental value alone.
    /// </summary>
    public bool CanShield()
    {
        return (upgradeRented == WM.UserScore.ConvertFromIntToString(275) && enableShield) ? true : false;
    }
    public bool AdvancedU()
    {
        return (upgradeRented == WM.UserScore.ConvertFromIntToString(275)) ? true : false;
    }
    public void IsPaintballWeapon(bool isPaintball)
    {
        // Set on every local take-in (MachineGun.Setup): whether the gun now in hand is a paintball gun.
        paintballWeapon = isPaintball;
    }

    public void EnableExternalControl()
    {
        // Stops Start and OnLevelWasLoaded from loading the config themselves; loading must then
        // be started by the caller.
        externalControl = true;
        // Marks the config as not loaded, so anything checking doneLoadingWeaponConfig waits until
        // the caller's LoadConfig sets it true.
        doneLoadingWeaponConfig = false;
    }
}
