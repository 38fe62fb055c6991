/*
 * Only exposes one assignable MonoBehaviour field and runs no code itself.
 */
using UnityEngine;

public class WelcomeCamera : MonoBehaviour {

    public MonoBehaviour mouseOrbit;

}
