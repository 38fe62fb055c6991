/*
 * Shows a loading screen with a logo and progress bar until gm reports done, then fades a white
 * overlay in, loads MainMenu behind it and fades it out before destroying itself. Start is a
 * coroutine that orders these steps by setting fadeValue and fadeDir, while OnGUI advances the
 * fade and draws.
 */
using UnityEngine;
using System.Collections;

public class InitialScreen : MonoBehaviour
{
    public GUISkin guiSkin;

    public Texture cyvorioLogo;

    public Texture blackScreen;

    public Texture white;

    private float fadeValue;

    public GameMenu gm;

    public AccountManager am;

    private int fadeDir = 1;

    private IEnumerator Start()
    {
        Application.runInBackground = true;

        if (Application.absoluteURL.StartsWith("file://"))
        {
            yield return null;
        }

        DontDestroyOnLoad(transform.gameObject);
        // A value at or below -1 stops OnGUI from advancing the fade, so the overlay stays off
        // until Start sets it to 0 after gm is done.
        fadeValue = -1177;

        while (!gm.done)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.25f);

        fadeValue = 0;
        fadeDir = 1;

        // At 2 per second the white overlay reaches full opacity after this half second, so the
        // scene switch happens behind it.
        yield return new WaitForSeconds(0.5f);

        Application.LoadLevel("MainMenu");

        yield return new WaitForSeconds(0.3f);

        while (Application.loadedLevelName != "MainMenu")
        {
            yield return null;
        }

        fadeDir = -1;
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }

    private void OnGUI()
    {
        GUI.depth = -300;
        GUI.skin = guiSkin;

        // Stepping only on Repaint advances the fade once per frame, since OnGUI also runs for
        // layout and input events.
        if (fadeValue > -1 && Event.current.type == EventType.Repaint)
        {
            fadeValue += (float)fadeDir * 2 * Time.deltaTime;
            fadeValue = Mathf.Clamp01(fadeValue);
        }

        if (Application.loadedLevelName != "MainMenu")
        {
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackScreen);
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(Screen.width / 2 - 128, Screen.height / 2 + 15, 256, 1), white);
            GUI.DrawTexture(new Rect(Screen.width/2-128, Screen.height/2+15, gm.progress * 256, 4), white);
            GUI.DrawTexture(new Rect(Screen.width / 2 - 128, Screen.height / 2 - 42, 256, 42), cyvorioLogo, ScaleMode.ScaleToFit);
        }

        GUI.color = new Color(1, 1, 1, fadeValue);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), white);
    }
}
