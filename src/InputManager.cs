/*
 * Maps a fixed list of named actions to rebindable keys and turns them into per-frame held,
 * pressed and released flags. Awake builds the action names and default keys, then loads saved
 * bindings from PlayerPrefs, or writes the defaults when the saved count or key string doesn't
 * match. Update refreshes isInput, isInputDown and isInputUp every frame, and they read false
 * while menuOn or block is set. drawButtons uses GUILayout, so it must run during GUI drawing. It
 * draws one row per action; clicking a row waits for the next key or mouse press, stores it, saves
 * every binding and clears other actions bound to the same key unless allowDuplicates is set.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public enum Keys { FULLSCREEN = 10 } // index of "Fullscreen" in DescriptionString
    public AudioClip clickSound;
    public Vector2 controlPosition;
    public GameObject enableHelper;
    [HideInInspector]
    public bool menuOn;
    [HideInInspector]
    public bool block;
    [HideInInspector]
    public bool waitingForKey;
    //
    public string[] DescriptionString;
    public KeyCode[] inputKey;
    KeyCode[] default_inputKeys;

    [HideInInspector]
    public bool allowDuplicates;
    /// <summary>
    /// One flag per action, true for the row that is waiting in drawButtons for a new key.
    /// </summary>
    private bool[] inputBool;
    /// <summary>
    /// Display names of the bound keys, saved to PlayerPrefs alongside the key codes.
    /// </summary>
    private string[] inputString;
    /// <summary>
    /// Indexed like DescriptionString. For example, isInputDown[(int)Keys.FULLSCREEN] is true only
    /// in the frame the Fullscreen key goes down.
    /// </summary>
    [HideInInspector]
    public bool[] isInput;
    [HideInInspector]
    public bool[] isInputDown;
    [HideInInspector]
    public bool[] isInputUp;
    //
    string tempkeyPressed;
    Vector2 scrollView;
    //
    [HideInInspector]
    public GUISkin OurSkin;
    //
    [HideInInspector]
    public float analogFeel_up, analogFeel_down, analogFeel_left, analogFeel_right, analogFeel_jump;
    //
    private int savedKeyCount = 0;

    void Awake()
    {
        // Overwrites whatever x value was set in the Inspector.
        controlPosition.x = 30;
        DescriptionString = new string[] { "Fire", "Aim", "Up", "Down", "Left", "Right", "Crouch", "Jump/Brakes", "Sprint",
                                    "Upgrade Menu", "Fullscreen", "Chat", "Team Chat", "Grenade", "Use/Pick", "Reload", "Switch Weapons",
                                    "Special Items", "Spawn Menu"};
        // Must stay in the same order and length as DescriptionString; index k of both refers to
        // the same action.
        default_inputKeys = new KeyCode[] { KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.C,
                                      KeyCode.Space, KeyCode.LeftShift, KeyCode.G, KeyCode.P, KeyCode.T, KeyCode.Y, KeyCode.V, KeyCode.F,
                                      KeyCode.R, KeyCode.Alpha2, KeyCode.Alpha1, KeyCode.J };
        // Every per-action array is sized from DescriptionString, so any inputKey array set in the
        // Inspector is replaced here.
        inputBool = new bool[DescriptionString.Length];
        inputString = new string[DescriptionString.Length];
        inputKey = new KeyCode[DescriptionString.Length];
        isInput = new bool[DescriptionString.Length];
        isInputDown = new bool[DescriptionString.Length];
        isInputUp = new bool[DescriptionString.Length];
        //
        if (PlayerPrefs.HasKey("KeyLength4"))
        {
            // KeyLength4 stores the action count at the time of the last save. If it differs from
            // the current 19 actions, the saved bindings are dropped in favour of the defaults.
            savedKeyCount = PlayerPrefs.GetInt("KeyLength4");
            if (PlayerPrefs.HasKey("KeyCodes"))
            {
                if (savedKeyCount == DescriptionString.Length)
                {
                    loadConfig();
                }
                else
                {
                    reset2defaults();
                }
            }
            else
            {
                reset2defaults();
            }
        }
        else
        {
            reset2defaults();
        }
        //
        for(int k = 0; k < DescriptionString.Length; k++)
        {
            isInput[k] = false;
            isInputDown[k] = false;
            isInputUp[k] = false;
        }
    }

    void Update()
    {
        if (!menuOn)
        {
            // Flags are recomputed from scratch every frame, so a down or up flag lasts exactly
            // one frame.
            inputSetBools();
        }
        else
        {
            // While a menu is open every action reads released.
            for (int k = 0; k < DescriptionString.Length; k++)
            {
                isInput[k] = isInputDown[k] = isInputUp[k] = false;
            }
        }
    }

    void inputSetBools()
    {
        for (int k = 0; k < DescriptionString.Length; k++)
        {
            //------------
            if (Input.GetKey(inputKey[k]) && !block)
            {
                // While block is set all three state arrays read false, so held keys appear
                // released.
                isInput[k] = true;
            }
            else
            {
                isInput[k] = false;
            }
            //------------
            if (Input.GetKeyDown(inputKey[k]) && !block)
            {
                isInputDown[k] = true;
            }
            else
            {
                isInputDown[k] = false;
            }
            //------------
            if (Input.GetKeyUp(inputKey[k]) && !block)
            {
                isInputUp[k] = true;
            }
            else
            {
                isInputUp[k] = false;
            }
        }
    }

    /// <summary>
    /// Builds both strings back to front so every entry ends with '*'. For example, Mouse0 (323)
    /// and W (119) give "323*119*". The trailing '*' leaves an empty last element when split, which
    /// loadConfig allows for.
    /// </summary>
    public void saveInputs()
    {
        string K = string.Empty;
        string N = string.Empty;
        //---
        for(int k = DescriptionString.Length-1; k > -1 ; k--)
        {
            K = ((int)inputKey[k])+"*" + K;
            N = inputString[k] + "*" + N;
        }
        //---KeyCode datatype
        PlayerPrefs.SetString("KeyCodes", K);
        //---String datatype
        PlayerPrefs.SetString("Names_input", N);
        //---
        PlayerPrefs.SetInt("KeyLength4", DescriptionString.Length);
    }

    /// <summary>
    /// Writes the defaults to PlayerPrefs as well as to memory, so a reset also holds on the next
    /// launch. The stored names are the KeyCode enum names, such as "Mouse0".
    /// </summary>
    void reset2defaults()
    {
        string K = string.Empty;
        string N = string.Empty;
        //---
        for (int k = DescriptionString.Length - 1; k > -1; k--)
        {
            K = ((int)default_inputKeys[k]) + "*" + K;
            N = default_inputKeys[k].ToString()  + "*" + N;
        }
        //---
        PlayerPrefs.SetString("KeyCodes", K);
        PlayerPrefs.SetString("Names_input", N);
        PlayerPrefs.SetInt("KeyLength4", DescriptionString.Length);
        //---
        for (int k = 0; k < default_inputKeys.Length; k++)
        {
            inputString[k] = default_inputKeys[k].ToString();
            inputKey[k] = default_inputKeys[k];
        }
    }

    /// <summary>
    /// Key codes are read by position from KeyCodes. inputString is replaced by the whole
    /// Names_input split, which carries one extra empty entry at the end. An entry that fails to
    /// parse becomes 0, which is KeyCode.None.
    /// </summary>
    void loadConfig()
    {
        string K = PlayerPrefs.GetString("KeyCodes");
        string N = PlayerPrefs.GetString("Names_input");
        //---
        string[] KC = K.Split(new char[] { '*' });
        inputString = N.Split(new char[] { '*' });
        //---KeyCode datatype
        if (KC.Length - 1 == DescriptionString.Length)
        {
            for (int k = 0; k < DescriptionString.Length; k++)
            {
                int h;
                int.TryParse(KC[k], out h);
                inputKey[k] = (KeyCode)h;
            }
        }
        else
        {
            reset2defaults();
        }
    }

    public void drawButtons()
    {
       if (GUILayout.Button("Reset Controls", GUILayout.Height(25)))
       {
           // Restores the defaults and cancels any row that is waiting for a key.
           reset2defaults();
           this.audio.PlayOneShot(clickSound);
           for (int k = 0; k < DescriptionString.Length; k++)
           {
               inputBool[k] = false;
           }
       }
       
       GUILayout.Space(5);

       for (int k = 0; k < DescriptionString.Length; k++)
       {
           GUILayout.BeginHorizontal();
           //---
           GUILayout.BeginVertical();
           GUILayout.Box(DescriptionString[k], GUILayout.Width(185), GUILayout.Height(30));
           GUILayout.EndVertical();
           //--
           GUILayout.BeginVertical(GUILayout.Height(30));
           if (!inputBool[k])
           {
               GUILayout.Space(9);
               if (GUILayout.Button(inputString[k], GUILayout.Width(185), GUILayout.Height(20)))
               {
                   waitingForKey = true;
                   inputBool[k] = true;
                   this.audio.PlayOneShot(clickSound);
               }
           }
           else
           {
               GUILayout.Space(5);
               GUILayout.Label("Press any key", GUILayout.Height(20));
               GUILayout.Space(9);
           }
           GUILayout.EndVertical();
           //----
           GUILayout.EndHorizontal();

           // Runs inside OnGUI for every row, so the one row waiting for input takes the key;
           // Escape and Tab cannot be bound.
           if (Event.current.type == EventType.KeyDown || Event.current.type == EventType.MouseDown)
           {
               if (inputBool[k] && Event.current.keyCode != KeyCode.Escape && Event.current.keyCode != KeyCode.Tab)
               {
                   if (Event.current.type == EventType.KeyDown)
                   {
                       inputKey[k] = Event.current.keyCode;
                   }
                   // Mouse events carry a button index instead of a keyCode. A button beyond 2
                   // leaves the binding unchanged, but it still ends the wait and saves again.
                   if (Event.current.type == EventType.MouseDown)
                   {
                       if (Event.current.button == 0) { inputKey[k] = KeyCode.Mouse0; }
                       if (Event.current.button == 1) { inputKey[k] = KeyCode.Mouse1; }
                       if (Event.current.button == 2) { inputKey[k] = KeyCode.Mouse2; }
                   }
                   inputBool[k] = false;
                   inputString[k] = inputKey[k].ToString();
                   waitingForKey = false;
                   // Saved before the duplicate check, which then saves again for every binding it
                   // clears.
                   saveInputs();
                   //
                   checDoubles(inputKey[k], k, 1);

               }
           }
       }
    }

    /// <summary>
    /// For example, binding Reload (index 15) to G, which Upgrade Menu (index 9) already uses, sets
    /// index 9 to None with the label "None", while Reload keeps G.
    /// </summary>
    void checDoubles(KeyCode testkey, int boundIndex, int mode)
    {
        if (!allowDuplicates)
        {
            for (int k = 0; k < DescriptionString.Length; k++)
            {
                if (testkey == inputKey[k])
                {
                    // mode 1 keeps the just-bound slot boundIndex and clears other slots with the same
                    // key; mode 2 clears every match including boundIndex.
                    if (k != boundIndex || mode == 2)
                    {
                        inputKey[k] = KeyCode.None; //0
                        inputBool[k] = false;
                        inputString[k] = inputKey[k].ToString();
                        saveInputs();
                    }
                }
            }
        }
    }

    void checDoubleAxis(string testAxisString, int boundIndex, int mode)
    {
        if (!allowDuplicates)
        {
            for (int k = 0; k < DescriptionString.Length; k++)
            {
                // Unlike checDoubles this never compares keys, so it clears every slot except
                // boundIndex (or all when mode is 2).
                if (k != boundIndex || mode == 2)
                {
                    // Each cleared slot is saved straight away, so PlayerPrefs is written once per
                    // cleared slot.
                    inputKey[k] = KeyCode.None; //0
                    inputBool[k] = false;
                    inputString[k] = inputKey[k].ToString();
                    saveInputs();
                }
            }
        }
    }
}
