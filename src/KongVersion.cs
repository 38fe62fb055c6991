/*
 * Runs a one-time host check four seconds after start and, if the page is not allowed, deactivates
 * the listed objects and shows a blocking notice with a link to the official site. Start asks the
 * page for its URL through GetURL, SetMyURL stores the reply in pageURL, and Start compares it
 * with absoluteURL after the wait. FixedUpdate finds the main menu component so OnGUI can add its
 * website button only while no menu panel is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KongVersion : MonoBehaviour
{
    //This script checks if it's Kongregate version and hides information
    public GUISkin guiSkin;

    private MainMenu mm;

    private bool wrongURL;

    /// <summary>
    /// Stays Null if no URL is stored, which fails the official-host check below.
    /// </summary>
    private string pageURL = "Null";

    public List<GameObject> objectsToDeactivate;

    private IEnumerator Start()
    {
        DontDestroyOnLoad(gameObject);

        GetURL();
        yield return new WaitForSeconds(4);

        // In the editor, and in builds that are not genuine, wrongURL stays false and nothing is
        // hidden.
        if (!Application.isEditor)
        {
            if (Application.genuine)
            {
                if (Application.absoluteURL.ToLower().Contains("kongregate.com/") ||
                    Application.absoluteURL.ToLower().Contains("game-portal.example/"))
                {
                    // On the portal host, the injected scripts open the official site in the top
                    // window when the page host differs from the single host the script allows, or
                    // when the frame's parent is not the top window.
                    if (Application.absoluteURL.ToLower().Contains("kongregate.com/"))
                    {
                        wrongURL = false;
                        Application.ExternalEval("if(document.location.host != 'a.kongregate.com') { window.open('http://game-portal.example/','_top'); }");
                        Application.ExternalEval("if (parent!=window.top)  {window.open('http://game-portal.example/','_top');}");
                    }
                    // Both checks can match the same URL; then this branch sets wrongURL last.
                    if (Application.absoluteURL.ToLower().Contains("game-portal.example/"))
                    {
                        // A copy on the official host is accepted only when the reported page URL
                        // also names that host.
                        if (pageURL.ToLower().Contains("game-portal.example/"))
                        {
                            wrongURL = false;
                        }
                        else
                        {
                            wrongURL = true;

                            for (int i = 0; i < objectsToDeactivate.Count; i++)
                            {
                                objectsToDeactivate[i].SetActive(false);
                            }
                        }
                    }
                }
                else
                {
                    wrongURL = true;

                    for (int i = 0; i < objectsToDeactivate.Count; i++) 
                    {
                        objectsToDeactivate[i].SetActive(false);
                    }
                        
                }
            }
            else
            {
                wrongURL = false;
            }
        }
    }

    private void GetURL()
    {
        Application.ExternalCall("GetURL");
    }

    private void SetMyURL(string url)
    {
        pageURL = url;
    }

    private void FixedUpdate()
    {
        if (Application.loadedLevelName == "MainMenu" &&
            !mm &&
            GameObject.FindWithTag("Network") != null)
        {
            // The lookup runs until mm is found, and again after the object it came from is
            // destroyed.
            mm = GameObject.FindWithTag("Network").GetComponent<MainMenu>();
        }
    }

    private void OnGUI()
    {
        GUI.depth = -10;
        GUI.skin = guiSkin;

        if (Application.loadedLevelName == "MainMenu")
        {
            if (!mm) { return; }
            if (mm.options || mm.lobby || mm.displayName || mm.armory) { return; }

            GUI.color = Color.white;
            if (GUI.Button(new Rect(Screen.width / 2 - 100, Screen.height / 2 + 100, 200, 35), "Official Website")) {
                Application.ExternalEval("window.open('http://game-portal.example/','_top')");
            }
        }

        if (wrongURL){
            
            GUI.Box(new Rect(Screen.width / 2 - 150, Screen.height / 2 - 100, 300, 200), string.Empty, GUI.skin.GetStyle("Window"));
            GUI.Label(new Rect(Screen.width / 2 - 150, Screen.height / 2 - 130, 300, 200), "We are sorry, but this web-site have no permission to display game content. In order to play Warmerise Red vs Blue please visit official game page.", GUI.skin.GetStyle("Text"));
            if (GUI.Button(new Rect(Screen.width / 2 - 145, Screen.height / 2 + 55, 290, 40), "Play Warmerise")) {
                Application.ExternalEval("window.open('http://game-portal.example/','_top')");
            }
        }
    }
}
