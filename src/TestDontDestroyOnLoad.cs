/*
 * Keeps this object alive across scene loads from its first Awake.
 */
using UnityEngine;

public class TestDontDestroyOnLoad : MonoBehaviour {

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
