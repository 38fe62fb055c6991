/*
 * Holds a player's shared state and runs its lifecycle across spawns. SetupPlayer prepares a new
 * player once and tags it "Remote" or leaves it local, SpawnPlayer brings it into play at each
 * respawn, DeactivatePlayer takes it out at death, and QuickReset parks it out of view. The
 * "Remote" tag set in SetupPlayer is what SpawnPlayer and DeactivatePlayer branch on. setupDone
 * tells receivers of "Setup" whether this is the first spawn since setup. Many hidden public
 * fields are not written here at all.
 */
using System;
using UnityEngine;

[Serializable]
public class VariableHolder : MonoBehaviour
{
    public Camera playerCamera;
    public Renderer playerBody;
    public GameObject gunSelector;
    public GameObject thirdPersonGunSelector;
    public GameObject cameraMouseLook;
    public CharacterController controller;
    public Transform spectatePoint;
    public ControlObjects controlObjects;

    public MeshRenderer[] nanocompressors;

    [HideInInspector] public bool aup;

    [HideInInspector] public Vector3 impact = Vector3.zero;
    [HideInInspector] public bool showCrosshair;
    [HideInInspector] public float crosshairDistance;
    [HideInInspector] public float playerSpeed;
    [HideInInspector] public Vector3 gravityGunPush = Vector3.zero;

    [HideInInspector] public bool mcour;
    [HideInInspector] public bool canCheckFR;
    [HideInInspector] public int wrnings;
    [HideInInspector] public int previousWrnings;
    [HideInInspector] public float localRate, remoteRate;
    [HideInInspector] public float totalFeTime, previousFireRate;
    [HideInInspector] public int tn;
    [HideInInspector] public int previousTn;
    [HideInInspector] public float charging;
    [HideInInspector] public int wp;
    [HideInInspector] public float energy;
    [HideInInspector] public int specialIteams;
    [HideInInspector] public Texture additionalWeaponIcon;
    [HideInInspector] public float weaponSpeed;
    [HideInInspector] public bool sniperScope;
    [HideInInspector] public bool nullPickItem;

    public Transform weaponSpawnPoint;
    [HideInInspector] public bool enterVehicle;
    public GameObject playerCameraActivator;
    [HideInInspector] public bool disableRemoteWeapons;
    [HideInInspector] public bool areWeDriver;

    [HideInInspector] public int vehicleSpeed, vehicleHP;
    [HideInInspector] public Texture vehicleIcon;
    [HideInInspector] public Vector3 pushPlayerByVehicle;
    [HideInInspector] public Texture currentSniperScope;

    public AudioSource spawnAudio;
    public MonoBehaviour grenadeThrower;
    public MonoBehaviour[] sharedScripts;
    public MonoBehaviour[] localScripts;
    public GameObject[] localObjectsDeactivate;
    public ParticleSystem[] flameParticles;

    [HideInInspector] public bool setupDone;
    [HideInInspector] public int resetAmmo;
    [HideInInspector] public string playerTeam = String.Empty;
    [HideInInspector] public float playReload;
    [HideInInspector] public int weaponType;
    [HideInInspector] public int fireState;
    public MonoBehaviour soldierAnimation;
    public Collider[] headBoxes;
    public Collider[] torsoBoxes;
    public Collider[] limbsBoxes;

    public virtual void AddImpact(Vector3 dir, float force)
    {
        // Force only picks one of two magnitudes: below 20 it gives 3.95, otherwise 7.5. For dir
        // (0, -1, 1) at force 10, the unit vector (0, -0.71, 0.71) has its y flipped to 0.71, so
        // impact is about (0, 2.8, 2.8). A zero dir stays zero.
        float baseForce = 0;
        if (force < 20)
            baseForce = 3.95f;
        else
            baseForce = 7.5f;
        dir.Normalize();
        if (dir.y < 0) dir.y = -dir.y; // reflect down force on the ground
        impact = (dir.normalized) * baseForce;
    }

    public virtual void AddGravityGunPush(Vector3 dir, float force)
    {
        // dir is used as a world point, so the push runs from the player toward it, and a force of
        // 0.5 gives a length of 50.
        float baseForce = force * 100;
        Vector3 direction = dir - transform.position;
        gravityGunPush = direction.normalized * baseForce;
    }

    public virtual void AddAmmo()
    {
        // DontRequireReceiver keeps this silent if nothing on gunSelector handles AddAmmo.
        gunSelector.SendMessage("AddAmmo", SendMessageOptions.DontRequireReceiver);
    }

    public virtual void SetupPlayer(bool remote)
    {
        // Keeps the player object alive across scene loads.
        DontDestroyOnLoad(gameObject);
        //Componets (give them true at spawn)
        for (int i = 0; i < sharedScripts.Length; i++)
            sharedScripts[i].enabled = false;
        grenadeThrower.enabled = false;
        HidePlayer(true);
        // Remote copies lose their local-only components outright, and the camera activator is
        // destroyed so a vehicle cannot hand them the camera; local players only have these
        // disabled until SpawnPlayer.
        if (remote)
        {
            gameObject.tag = "Remote";
            for (int i = 0; i < localScripts.Length; i++)
                Destroy(localScripts[i]);
            Destroy(playerCameraActivator); //Prevent vehicle camera assign
        }
        else
        {
            for (int i = 0; i < localScripts.Length; i++)
                localScripts[i].enabled = false;
            playerCameraActivator.SendMessage("Deactivate");
        }
        // Clearing setupDone makes the next SpawnPlayer pass false to every Setup receiver.
        playerTeam = String.Empty;
        setupDone = false;
        audio.enabled = true;
    }

    public virtual void SpawnPlayer(Vector3 pos, Quaternion rot)
    {
        playerTeam = "Picked";
        transform.position = pos;
        transform.rotation = rot;
        //Collider
        controller.enabled = true;
        // Restores the standing capsule that DeactivatePlayer collapses to zero size.
        controller.center = new Vector3(0, 1.1f, 0);
        controller.radius = 0.44f;
        controller.height = 2.2f;
        resetAmmo += 1;
        //Componets
        for (int i = 0; i < sharedScripts.Length; i++)
            sharedScripts[i].enabled = true;

        if (!gameObject.CompareTag("Remote"))
        {
            for (int i = 0; i < localScripts.Length; i++)
                localScripts[i].enabled = true;
            grenadeThrower.enabled = true;
            // RequireReceiver logs an error if no component handles the message.
            playerCameraActivator.SendMessage("SpawnActivate", setupDone, SendMessageOptions.RequireReceiver);
            cameraMouseLook.SendMessage("Setup", setupDone, SendMessageOptions.RequireReceiver);
        }
        else
        {
            HidePlayer(false);
            thirdPersonGunSelector.SendMessage("Setup", setupDone, SendMessageOptions.RequireReceiver);
        }
        // setupDone is sent before it is set true below, so receivers see false on the first spawn
        // after SetupPlayer or QuickReset and true on later spawns.
        gameObject.SendMessage("Setup", setupDone, SendMessageOptions.RequireReceiver);
        //Effects
        spawnAudio.Play(); // Also both character activate particles
        if (!setupDone)
            setupDone = true;
    }

    public virtual void DeactivatePlayer()
    {
        // When the player is parented, LeaveAllVehicles is sent before the parent is cleared
        // further down.
        if (transform.parent != null)
            gameObject.SendMessage("LeaveAllVehicles");
        //Componets (give them false at death)
        for (int i = 0; i < sharedScripts.Length; i++)
            sharedScripts[i].enabled = false;
        
        if (!gameObject.CompareTag("Remote"))
        {
            for (int i = 0; i < localScripts.Length; i++)
                localScripts[i].enabled = false;
            grenadeThrower.enabled = false;
            playerCameraActivator.SendMessage("Deactivate");
        }
        else
            HidePlayer(true); //Hide third person player
        //Collider
        controller.radius = 0;
        controller.height = 0;
        controller.center = new Vector3(0, 5, 0); // Since we don't have this much space outside and no one can see him
        //variables
        playerTeam = String.Empty;
        gameObject.name = "-Used-";
        // Clears the fire and jet flags on the shared ControlObjects, so a deactivated player
        // keeps neither set.
        controlObjects.fireReference = false;
        controlObjects.jetFire = false;
        transform.parent = null; //Detach child
        enterVehicle = false;
        areWeDriver = false;
        disableRemoteWeapons = false;
        impact = Vector3.zero;
        pushPlayerByVehicle = Vector3.zero;
        gravityGunPush = Vector3.zero;

        //fire rate control
        charging = -1;
        // Fire-rate tracking restarts from zero, while charging is set to -1 rather than zero.
        wrnings = 0;
        previousWrnings = 0;
        totalFeTime = 0;
        previousFireRate = 0;
    }
    //Used to hide untill someone respawn
    public virtual void QuickReset()
    {
        setupDone = false; //We don't want extra players to join game!
        transform.position = new Vector3(0, -3000, 0); // Since we don't have this much space outside and no one can see him
    }

    public virtual void HidePlayer(bool hide)
    {
        // Every toggle follows !hide, so HidePlayer(false) re-enables the body, the animation, the
        // listed objects and the hit colliders.
        playerBody.enabled = !hide;
        soldierAnimation.enabled = !hide; //Set as CheckAnimationState.as
        for (int i = 0; i < localObjectsDeactivate.Length; i++) //Nanocompressors, JetPacker, Laser lights...
            localObjectsDeactivate[i].SetActive(!hide);
        for (int i = 0; i < headBoxes.Length; i++) // Do not use GetChild as we then need to count all children in hierarchy
            headBoxes[i].enabled = !hide;
        for (int i = 0; i < torsoBoxes.Length; i++)
            torsoBoxes[i].enabled = !hide;
        for (int i = 0; i < limbsBoxes.Length; i++)
            limbsBoxes[i].enabled = !hide;
        // Flames are stopped both when hiding and when showing.
        StopFlames(); // Flames Off!
        //If we hide character we want also to hide all its effect to prevent loops sounds or other things
        //If we hide remote compressors and let them visible, player who sees this compressors will have to see no body silhuette-only compressor!
        if (hide)
        {
            // Nanocompressors are only ever disabled here, so showing the player leaves them as
            // they were.
            for (int i = 0; i < nanocompressors.Length; i++)
                nanocompressors[i].enabled = false;
        }
    }

    //StopFlames Function (Particle effects)
    public virtual void StopFlames()
    {
        // Stops each listed flame particle system; the array must be non-null for the loop to run.
        for (int i = 0; i < flameParticles.Length; i++)
            flameParticles[i].Stop();
    }
}
