/*
 * Survives scene changes, downloads a JSON array of varname/value pairs into propFiles, and sets
 * done once it is parsed. The download runs again whenever MainMenu loads from a scene index other
 * than 0. Time is counted two ways: temp grows by frame time and realTime by changes in the
 * wall-clock second, with timeDrift as their truncated difference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class xXx88 : MonoBehaviour
{
    /// <summary>
    /// Serializable, so propFiles shows in the Inspector.
    /// </summary>
    [System.Serializable]
    public class PropFile
    {
        public string name;
        public string variable;
    }
    public List<PropFile> propFiles = new List<PropFile>();
    public float temp;
    public int realTime;
    private int previousTime = 0;
    [HideInInspector]
    public int timeDrift = 0;
    public float timeBeforeLoadVersion;
    //
    [HideInInspector]
    public bool done = false;
    //
    void Start()
    {
        DontDestroyOnLoad(this.gameObject);
        StartCoroutine(Load());
    }

    void OnLevelWasLoaded(int index)
    {
        if (Application.loadedLevelName == "MainMenu")
        {
            // StopAllCoroutines first ends any pending retry, so only one Load runs.
            if (index != 0) 
            {
                StopAllCoroutines();
                StartCoroutine(Load());
            }
        }
        //
        realTime = (int)temp;
    }

    IEnumerator Load()
    {
        done = false;
        WWW www = new WWW(GetDownloadLocation());
        yield return www;
        if (www.error == null)
        {
            string jsonString = www.text;
            JSONObject filesJson = new JSONObject(jsonString);
            // Cleared before filling, so a reload replaces the entries instead of adding copies.
            propFiles.Clear();
            foreach (JSONObject fileJson in filesJson)
            {
                PropFile propFile = new PropFile();
                propFile.name = fileJson["varname"].str;
                propFile.variable = fileJson["value"].str;
                propFiles.Add(propFile);
            }
            Debug.Log("xXx8 config loaded");
            done = true;
        }
        else
        {
            Debug.Log(www.error);
            // A failed request restarts at once with no delay, and done stays false until a
            // request succeeds.
            StartCoroutine(Load());
        }
    }

    void Awake()
    {
        previousTime = System.DateTime.Now.Second;
        temp = 1f;
    }

    void FixedUpdate()
    {
        // Only the seconds field is compared, so a gap longer than one second between calls still
        // adds just 1.
        if (previousTime != System.DateTime.Now.Second)
        {
            realTime += 1;
            previousTime = System.DateTime.Now.Second;
        }
        //
        temp += Time.deltaTime;
        //
        if (timeBeforeLoadVersion < 100) { timeBeforeLoadVersion += Time.deltaTime; }
        // For example, temp 12.7 and realTime 11 give a drift of 1.
        timeDrift = (int)temp - (int)realTime;
    }

    string GetDownloadLocation()
    {
        if (!Application.isEditor)
        {
            // The random version query makes each request URL different.
            if (Application.absoluteURL.Contains("Staging")) { return "https://files.game.example/Game/Staging/" + "xXx88" + ".json?version=" + UnityEngine.Random.Range(1, 9999999); }
            else { return "https://files.game.example/Game/Production/" + "xXx88" + ".json?version=" + UnityEngine.Random.Range(1, 9999999); }
        }
        else { return "file://" + Application.dataPath + "/__Bundles/" + "xXx88" + ".json?version=" + UnityEngine.Random.Range(1, 9999999); }
    }
}
