/*
 * Serializable data holder for one player's control state: current and secondary weapon names,
 * magazine and reserve ammo counts, camera and aim objects, a surface index that starts at -1, and
 * movement and action flags; it has no behavior.
 */
using UnityEngine;

[System.Serializable]
public class ControlObjects {

    public string selectedWeapon = string.Empty;
    public string secondaryWeapon = string.Empty;
    public int ammoCounter;
    public int reserveAmmo;
    public GameObject playerCamera;
    public GameObject AimObject;
    public GameObject CameraShaker;
    public int surfaceTag = -1;
    public bool fireReference;
    public bool Crouch;
    public bool isReload;
    public bool InvisibleRadar;
    public bool Scope;
    public bool Run;
    public bool isGrounded;
    public bool InsideCar;
    public bool jetFire;
    public bool isMoving;
    public bool onLadder;
}
