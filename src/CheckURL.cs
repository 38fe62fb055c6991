/*
 * Restricts where the game may run in a browser. Start injects JavaScript that reports the page
 * URL back through SetMyURL and, when the page is inside a frame, reports FrameURL and sends the
 * top window to the game's site; three seconds later it checks the results. A passing check
 * destroys this object, except in the demo build, which keeps it to draw the lite badge on the
 * main menu. A failing check deactivates listed objects and the Network object, and OnGUI then
 * shows a blocking notice with a button to the official page.
 */
using UnityEngine;
using System.Collections;

public class CheckURL : MonoBehaviour 
{
    public GUISkin guiSkin;
    public Texture liteVersion;
    public bool demoVersion = false;

    bool wrongURL = false;
    bool IframeURLWrong = false;
    MainMenu mm;
    Color liteColor;

    public System.Collections.Generic.List<GameObject> objectsToDeactivate;

    /// <summary>
    /// Stays "Null" if the page never reports its URL, which makes the domain check fail.
    /// </summary>
    string pageURL = "Null";

    IEnumerator Start()
    {
        DontDestroyOnLoad(transform.gameObject);
        if (!demoVersion)
        {
            Application.ExternalEval(
                "GetUnity().SendMessage('CheckURL', 'SetMyURL', document.URL);" +
                "if(window != window.top){" +
                "GetUnity().SendMessage('CheckURL', 'FrameURL', 'wu');" +
                "window.open('http://selrilio.com/','_top');" +
                "}");
        }
        else
        {
            // The demo build sends the URL to a differently named object and does no frame check.
            Application.ExternalEval("GetUnity().SendMessage('Kongregate', 'SetMyURL', document.URL);");
        }

        // Gives the page time to call SetMyURL and FrameURL before the result is judged.
        yield return new WaitForSeconds(3.0f);

        if (Application.isEditor)
        {
            wrongURL = false;
            if (!demoVersion)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            // Passes only if both the reported page URL and the player's own URL contain the game
            // domain, the build is genuine, and no frame was reported.
            if (pageURL.ToLower().Contains("selrilio.com/") && Application.absoluteURL.ToLower().Contains("selrilio.com/") && Application.genuine && !IframeURLWrong)
            {
                wrongURL = false;
                if (!demoVersion)
                {
                    Destroy(gameObject);
                }
            }
            else
            {

                wrongURL = true;
                for (int i = 0; i < objectsToDeactivate.Count; i++)
                {
                    objectsToDeactivate[i].SetActive(false);
                }

                // Disabling the Network object also takes the main menu logic out of play.
                if (GameObject.FindWithTag("Network") != null)
                {
                    GameObject.FindWithTag("Network").SetActive(false);
                }
            }
        }
    }

    IEnumerator OnLevelWasLoaded()
    {
        // Delay lets the MainMenu scene objects exist before looking them up.
        yield return new WaitForSeconds(0.15f);

        if (demoVersion && Application.loadedLevelName == "MainMenu")
        {
            if (!mm && (GameObject.FindWithTag("Network") != null))
            {
                mm = GameObject.FindWithTag("Network").GetComponent<MainMenu>();
            }
        }
    }

    void SetMyURL(string url)
    {
        pageURL = url;
    }

    /// <summary>
    /// Called from page script when the game is framed; the argument is ignored.
    /// </summary>
    void FrameURL(string temp)
    {
        IframeURLWrong = true;
    }

    void OnGUI()
    {
        GUI.depth = -100;
        GUI.skin = guiSkin;
        GUI.color = Color.white;

        if (wrongURL)
        {
            GUI.Box(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 150, 400, 300), string.Empty, GUI.skin.GetStyle("Window"));
            GUI.Label(new Rect(Screen.width / 2 - 150, Screen.height / 2 - 130, 300, 200), "We are sorry, but this web-site have no permission \nto display game content. \nIn order to play Selrilio Red vs Blue \nplease visit official game page.");
            if (GUI.Button(new Rect(Screen.width / 2 - 125, Screen.height / 2 + 55, 250, 40), "PLAY SELRILIO"))
            {
                Application.ExternalEval("window.open('http://selrilio.com/','_top')");
            }
        }
        else
        {
            if (demoVersion && Application.loadedLevelName == "MainMenu")
            {
                // The lite badge shows only on the bare main menu, not over options, lobby, name,
                // armory or about screens.
                if (mm && !mm.options && !mm.lobby && !mm.displayName && !mm.armory && !mm.about)
                {
                    GUI.color = Color.white;
                    GUI.DrawTexture(new Rect(Screen.width / 2 + 165, Screen.height / 2 - 235, 128, 56), liteVersion);
                }
            }
        }
    }
}
