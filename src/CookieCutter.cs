using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Reads the page's cookies: asks the page to send document.cookie back to this object, the way
/// CheckURL asks for the page's URL, and keeps the pairs for GetCookie. loaded turns true once the
/// page has answered.
/// </summary>
public class CookieCutter : MonoBehaviour
{
    [HideInInspector]
    public bool loaded = false;

    Dictionary<string, string> cookies = new Dictionary<string, string>();

    void Start()
    {
        Application.ExternalEval("GetUnity().SendMessage('" + gameObject.name + "', 'SetCookies', document.cookie);");
    }

    // document.cookie comes as "a=b; c=d".
    void SetCookies(string cookieString)
    {
        cookies.Clear();
        foreach (string pair in cookieString.Split(';'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0)
            {
                cookies[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
        }
        loaded = true;
    }

    /// <summary>
    /// "Null" when the page has no such cookie, the same mark AccountManager uses for no hash.
    /// </summary>
    public string GetCookie(string name)
    {
        string value;
        if (cookies.TryGetValue(name, out value))
        {
            return value;
        }
        return "Null";
    }
}
