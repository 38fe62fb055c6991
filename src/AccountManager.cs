/*
 * Keeps the player's account state alive across scene loads and keeps it in step with the game
 * server. Outside the editor, Start waits for CookieCutter to load, reads a login hash cookie and
 * runs Login, which posts the hash, parses the reply into usrData, then waits for the MainMenu
 * scene and hands owned items to ArmoryMainMenu and itself to MainMenu. Scene reloads into
 * MainMenu start Login again only when loginProcessFinished shows no login is running. While
 * logged in, FixedUpdate checks WhoKilledWho about every three seconds and posts any new score
 * through SubmitStats, with coroutineDone allowing only one post in flight at a time.
 */
using UnityEngine;
using System.Collections;

public class AccountManager : MonoBehaviour 
{
    [System.Serializable]
    public class UsrData
    {
       public bool loggedIn;
       public string userName = string.Empty;
       public string password = string.Empty;

       public string xp = string.Empty;
       public string kills = string.Empty;
       public string deaths = string.Empty;
       public string killstreak = string.Empty;
       public string rank = string.Empty;
       public string rankData = string.Empty;

       public string memberType = string.Empty;

       public string cash = string.Empty;
       public int cashInt;

       public string owndItems = string.Empty;
       public string rentedNanocomp = string.Empty;

       public System.Collections.Generic.List<string> clans = new System.Collections.Generic.List<string>();
    }

    public UsrData usrData;

    /// <summary>
    /// Raw body of the last login reply.
    /// </summary>
    string formText;
    /// <summary>
    /// Fields of the first reply line, split on '§'.
    /// </summary>
    private string[] playerData;
    WWW w;
    WWW mapW;

    [HideInInspector] public bool done;
    [HideInInspector] public WhoKilledWho wkw;
    /// <summary>
    /// Login token read from the browser cookie; the literal string "Null" means there is no token,
    /// and Login then logs out instead of posting.
    /// </summary>
    [HideInInspector] public string hash;
    [HideInInspector] public int selectedClan;

    /// <summary>
    /// Time of the next score check in FixedUpdate, advanced in steps of updateRate seconds.
    /// </summary>
    float nextUpdateTime;
    float updateRate = 3.0f;
    /// <summary>
    /// False while a SubmitStats request is running, so FixedUpdate never starts a second one.
    /// </summary>
    bool coroutineDone = true;

    CookieCutter cc;
    ArmoryMainMenu amm;
    MainMenu mm;
    /// <summary>
    /// False from the start of Login until it has configured the armory, which stops
    /// OnLevelWasLoaded from starting an overlapping Login.
    /// </summary>
    [HideInInspector] public bool loginProcessFinished = true;

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        cc = gameObject.GetComponent<CookieCutter>();

        coroutineDone = true;
        loginProcessFinished = true;
        
        usrData.loggedIn = false;
        hash = "Null";

        usrData.rankData = string.Empty;
        usrData.memberType = string.Empty;

        // In the editor there is no page cookie, so the cookie read and login are skipped and done
        // is set at once.
        if (!Application.isEditor)
        {
            done = false;
            StartCoroutine(GetCookies());
        }
        else
        {
            done = true;
        }
    }

    void OnLevelWasLoaded()
    {
        // Login is restarted on every return to MainMenu so the account data and armory contents
        // are reloaded from the server.
        if (!Application.isEditor && Application.loadedLevelName == "MainMenu")
        {
            if (loginProcessFinished)
            {
                StartCoroutine(Login());
            }

            GetMainMenu();
        }
    }

    IEnumerator GetCookies()
    {
        // Polls once per frame until CookieCutter reports its cookies are available.
        while (!cc.loaded)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.07f);

        hash = cc.GetCookie("w1337");

        yield return new WaitForSeconds(0.03f);

        StartCoroutine(Login());
    }

    IEnumerator Login()
    {
        loginProcessFinished = false;

        // With no token, the account is cleared, but the code still goes on to configure the
        // armory below with the empty item strings.
        if (hash != "Null")
        {
            WWWForm form = new WWWForm();
            form.AddField("hash", hash);
            
            w = new WWW(WM.UserScore.loginURL, form);
            yield return w;
            // On a network error the connection is released and the account is cleared.
            if (w.error != null)
            {
                w.Dispose();
                done = true;
                LogOutUser();
            }
            else
            {
                //---------------------login user----------------------------
                print("User logged in");
                formText = w.text;

                if (formText != string.Empty)
                {
                    // The reply is line based: line one holds eleven '§'-separated account fields
                    // in the order read below, line two holds clan names.
                    string[] playerEntries = formText.Split('\n');
                    playerData = playerEntries[0].Split('§');

                    usrData.userName = playerData[0];
                    usrData.password = playerData[1];

                    usrData.xp = playerData[2];
                    usrData.kills = playerData[3];
                    usrData.deaths = playerData[4];
                    usrData.killstreak = playerData[5];
                    usrData.rank = playerData[6];

                    usrData.memberType = playerData[7];

                    usrData.cash = playerData[8];
                    // cash must be an integer string here, since int.Parse throws on anything
                    // else.
                    usrData.cashInt = int.Parse(usrData.cash);

                    usrData.owndItems = playerData[9];
                    usrData.rentedNanocomp = playerData[10];

                    string[] secondarySplit = playerEntries[1].Split('§');
                    usrData.clans.Clear();
                    // Empty entries are skipped, so "A§B§" splits into "A", "B", "" and yields two
                    // clans.
                    for (int i = 0; i < secondarySplit.Length; i++)
                    {
                        if (secondarySplit[i] != string.Empty)
                        {
                            usrData.clans.Add(secondarySplit[i]);
                        }
                    }

                    if (PlayerPrefs.HasKey("SelectedClan"))
                    {
                        // A saved clan index is used only if it falls inside the newly loaded clan
                        // list; otherwise selectedClan keeps its value.
                        if ((PlayerPrefs.GetInt("SelectedClan") > -1) && (PlayerPrefs.GetInt("SelectedClan") < usrData.clans.Count))
                        {
                            selectedClan = PlayerPrefs.GetInt("SelectedClan");
                        }
                    }
                }

                // Logged in only when name, xp, kills, deaths, killstreak and rank all came back
                // non-empty.
                if (usrData.userName != string.Empty && usrData.xp != string.Empty && usrData.kills != string.Empty &&
                     usrData.deaths != string.Empty && usrData.killstreak != string.Empty && usrData.rank != string.Empty)
                {
                    usrData.loggedIn = true;
                }
                else
                {
                    usrData.loggedIn = false;
                }

                w.Dispose();

                // rankData is derived from the integer rank; FixedUpdate submits stats only once
                // it is set.
                if (usrData.rank != string.Empty)
                {
                    usrData.rankData = WM.UserScore.ConvertFromIntToString(int.Parse(usrData.rank));
                }
            }
        }
        else
        {
            LogOutUser();
        }

        // The armory and main menu exist only in the MainMenu scene, so the rest waits for it,
        // plus a short delay for its objects to start.
        while (Application.loadedLevelName != "MainMenu")
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.1f);

        if (!amm)
        {
            amm = GameObject.FindWithTag("xxx8").GetComponent<ArmoryMainMenu>();
            amm.EnableExternalControl();
        }

        if (!mm)
        {
            GetMainMenu();
        }

        // Any running config load is stopped before a new one is started with the current item
        // strings.
        amm.StopCoroutine("LoadConfig");
        amm.StartCoroutine(amm.LoadConfig(usrData.owndItems, usrData.rentedNanocomp));

        loginProcessFinished = true;
    }

    void GetMainMenu()
    {
        // Links MainMenu back to this manager and copies the current login flag into it; later
        // changes to loggedIn are not pushed there by this method.
        mm = GameObject.FindWithTag("Network").GetComponent<MainMenu>();
        mm.am = this;
        mm.loggedIn = usrData.loggedIn;
    }

    /// <summary>
    /// Resets every account field to empty, cashInt to zero and loggedIn to false.
    /// </summary>
    public void LogOutUser()
    {
        usrData.loggedIn = false;
        usrData.userName = string.Empty;
        usrData.password = string.Empty;

        usrData.xp = string.Empty;
        usrData.kills = string.Empty;
        usrData.deaths = string.Empty;
        usrData.killstreak = string.Empty;
        usrData.rank = string.Empty;
        usrData.rankData = string.Empty;
        usrData.memberType = string.Empty;

        usrData.cash = string.Empty;
        usrData.cashInt = 0;

        usrData.owndItems = string.Empty;
        usrData.rentedNanocomp = string.Empty;
    }

    void FixedUpdate()
    {
        if (wkw && usrData.loggedIn && usrData.rankData != string.Empty)
        {
            // If the schedule fell more than one interval behind, it is reset to just before now,
            // so the loop below runs once instead of catching up. Example: Time.time 10,
            // nextUpdateTime 2, rate 3: 7 > 2, so it becomes 10 minus deltaTime and a single step
            // moves it to about 13.
            if (Time.time - updateRate > nextUpdateTime)
            {
                nextUpdateTime = Time.time - Time.deltaTime;
            }

            while (nextUpdateTime < Time.time)
            {
                nextUpdateTime += updateRate;

                // Submits only when WhoKilledWho recorded a new score since the last submission
                // and no request is pending.
                if (wkw.previousScoreTimestamp != wkw.scoreTimestamp && coroutineDone)
                {
                    // Payload: name§password§kills§xp§deaths§killstreak§, then per weapon
                    // id&kills&xp joined by '$', for example "...§a&3&40$b&1&10" for two weapons.
                    string temp = usrData.userName + "§" + usrData.password + "§" + wkw.killsToSubmit + "§" + wkw.xpToSubmit + "§" + wkw.deathsToSubmit + "§" + wkw.killstreakToSubmit + "§";
                    for (int i = 0; i < wkw.wepStats.Count; i++)
                    {
                        temp += WM.UserScore.ConvertFromIntToString(wkw.wepStats[i].wid) + "&" + wkw.wepStats[i].killData + "&" + wkw.wepStats[i].xpData;
                        if (i != wkw.wepStats.Count - 1)
                        {
                            temp += "$";
                        }
                    }

                    StartCoroutine(SubmitStats(temp));

                    // Pending totals are reset from the value returned by RefreshKillstreak and
                    // the weapon list is emptied right after the request is started.
                    wkw.killsToSubmit = WM.UserScore.RefreshKillstreak();
                    wkw.xpToSubmit = wkw.killsToSubmit;
                    wkw.deathsToSubmit = wkw.killsToSubmit;
                    wkw.wepStats.Clear();

                    wkw.previousScoreTimestamp = wkw.scoreTimestamp;
                }
            }
        }

        if (mm && usrData.userName != string.Empty)
        {
            mm.cm.playerName = usrData.userName;
            // The index is checked against the clan count; out of range gives an empty clan name.
            mm.clanName = selectedClan < usrData.clans.Count ? usrData.clans[selectedClan] : string.Empty;
        }
    }

    /// <summary>
    /// Posts the score payload; the outcome is only printed, and coroutineDone is restored on both
    /// paths.
    /// </summary>
    IEnumerator SubmitStats(string newData)
    {
        coroutineDone = false;
        WWWForm form = new WWWForm();
        form.AddField("data", newData);

        WWW w = new WWW(WM.UserScore.saveScoreURL, form);
        yield return w;
        if (w.error != null)
        {
            print(w.error);
            w.Dispose();
        }
        else
        {
            print("Stats were submitted");
            w.Dispose();
        }
        coroutineDone = true;
    }

    /// <summary>
    /// Sets cash to an absolute value, keeping the string and integer copies equal.
    /// </summary>
    void TakeCash(int val)
    {
        usrData.cash = val.ToString();
        usrData.cashInt = val;
    }
}
