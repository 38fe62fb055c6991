/*
 * Fires a car-mounted gun from two barrels in turn. Each LateUpdate it eases the grab point into
 * place. For the local player it takes both fire points from the CarMiniGunVars on the car's root
 * while the player is parented under a "Car"-tagged transform, sets spread and crosshair from the
 * aimed flag, and fires while input is held. Game object names act as shared flags: isAimed and
 * fireReference are read or written as "True"/"False", and the local copy writes fireReference
 * each frame so the third-person copy can fire from it. At Awake the fire rate may be replaced by
 * a "CarMiniGunFireRate" entry.
 */
using System;
using UnityEngine;

[Serializable]
public class CarMiniGun : MonoBehaviour
{
    public bool thirdPerson;

    public GameObject isAimed;

    public VariableHolder vh;

    public GameObject bulletPrefab;

    public GameObject muzzleFlash;

    public GameObject ammo;

    public GameObject reserveAmmo;

    public GameObject fireReference;

    public AudioClip fireAudio;

    public float fireRate;

    public Transform lookTarget;

    public Transform player;

    public GunSelector wc;

    public TPSMouseLook ml;

    public Transform gunGrab;

    public Vector3 gunGrabPos;

    public BulletCaseGenerator shellEject1;

    public BulletCaseGenerator shellEject2;

    [HideInInspector]
    public Transform firePoint1;

    [HideInInspector]
    public Transform firePoint2;

    /// <summary>
    /// Time the next shot is due; DoubleGunFire advances it by fireRate per shot, so more than one
    /// shot can fire in a single frame.
    /// </summary>
    private float nextFieTime;

    /// <summary>
    /// Barrel that fires next: 0 means firePoint1, any other value firePoint2.
    /// </summary>
    private int pointTurn;

    private GameObject newBullet;

    private xXx88 xx8;

    private GameObject enablerReferenceObject;

    private CarMiniGunVars tempVars;

    private float bulletSpread;

    private ArmoryMainMenu amm;

    /// <summary>
    /// Seconds between shots, because DoubleGunFire adds it to nextFieTime after each shot.
    /// </summary>
    public CarMiniGun() => fireRate = 0.63f;

    public virtual void Awake()
    {
        GameObject menuObject = GameObject.FindWithTag("xxx8");
        xx8 = menuObject.GetComponent<xXx88>();
        amm = menuObject.GetComponent<ArmoryMainMenu>();
        // Must run after xx8 is assigned, because it reads xx8.propFiles.
        xXX8();
        enablerReferenceObject = GameObject.FindWithTag("EnableHelper").gameObject;
    }

    public virtual void LateUpdate()
    {
        if (gunGrab)
        {
            if (gunGrab.localPosition != gunGrabPos)
                gunGrab.localPosition = Vector3.Lerp(gunGrab.localPosition, gunGrabPos, Time.deltaTime * 7f);
        }
        else
        {
            ammo.name = "-";
            reserveAmmo.name = "-";
        }

        if (!thirdPerson)
        {
            if (player.parent != null && player.parent.tag == "Car")
            {
                // Fetched again whenever the car's root component differs, so moving to another
                // car switches the fire points.
                if (!tempVars || tempVars != player.root.GetComponent<CarMiniGunVars>())
                    tempVars = player.root.GetComponent<CarMiniGunVars>();
                
                if (tempVars)
                    if (!firePoint1 || !firePoint2 || firePoint1 != tempVars.firePoint1 || firePoint2 != tempVars.firePoint2)
                    {
                        firePoint1 = tempVars.firePoint1;
                        firePoint2 = tempVars.firePoint2;
                    }
            }
            else if (firePoint1 || firePoint2)
            {
                // Leaving the car clears both points, which stops all firing below because both
                // must be set.
                firePoint1 = null;
                firePoint2 = null;
            }

            if (isAimed.name == "True")
            {
                vh.crosshairDistance = 15;
                bulletSpread = 0.1f;
            }
            else
            {
                vh.crosshairDistance = 25;
                bulletSpread = 0.6f;
            }
        }

        if (firePoint1 && firePoint2)
        {
            if (!thirdPerson)
            {
                // Fires only while the input is held, the EnableHelper object is active and
                // amm.blk is false; otherwise the flag is reset to "False".
                if (wc.im.isInput[0] && enablerReferenceObject && enablerReferenceObject.activeSelf && !amm.blk)
                {
                    DoubleGunFire();
                    fireReference.name = "True";
                }
                else
                    fireReference.name = "False";
            }
            else
            {
                // In third-person mode firing follows the fireReference name flag instead of
                // input.
                if (fireReference.name == "True")
                    DoubleGunFire();
            }
        }
    }

    public virtual void DoubleGunFire()
    {
        // With a zero rate nextFieTime would never advance and the loop below would not end.
        if (fireRate == 0)
            return;

        // After an idle gap longer than one interval, the schedule restarts one frame back so
        // exactly one shot fires now instead of a burst for the missed time. With fireRate 0.63,
        // Time.time 10 and nextFieTime 5, it becomes about 9.983 and then 10.613 after the shot.
        if (Time.time - fireRate > nextFieTime)
            nextFieTime = Time.time - Time.deltaTime;

        // Fires every shot that is due; at 0.63 s and 60 fps that is one shot about every 38
        // frames.
        while (nextFieTime < Time.time)
        {
            DoubleFire();
            nextFieTime += fireRate;
        }
    }

    public virtual void DoubleFire()
    {
        if (fireAudio)
            audio.clip = fireAudio;

        audio.Play();

        // Both points aim at lookTarget first, so the random spread is applied around the aim
        // direction: up to 0.6 degrees per axis unaimed and 0.1 aimed.
        firePoint1.LookAt(lookTarget);
        firePoint2.LookAt(lookTarget);
        GameObject newMuzzleFlash = null;

        if (pointTurn == 0)
        {
            firePoint1.rotation = Quaternion.Euler(UnityEngine.Random.insideUnitSphere * bulletSpread) * firePoint1.rotation;
            newBullet = Instantiate(bulletPrefab, firePoint1.position, firePoint1.rotation) as GameObject;
            newMuzzleFlash = Instantiate(muzzleFlash, firePoint1.position, firePoint1.rotation) as GameObject;
            newMuzzleFlash.transform.parent = firePoint1;
            // Places the flash at a fixed offset in the fire point's local space.
            newMuzzleFlash.transform.localPosition = new Vector3(-0.003f, 0f, 0.93f);

            if (shellEject1)
            {
                // The ejector gets the current fire rate before every shot.
                shellEject1.rate = fireRate;
                shellEject1.Fire();
            }

            pointTurn = 1;    
        }
        else
        {
            firePoint2.rotation = Quaternion.Euler(UnityEngine.Random.insideUnitSphere * bulletSpread) * firePoint2.rotation;
            newBullet = Instantiate(bulletPrefab, firePoint2.position, firePoint2.rotation) as GameObject;
            newMuzzleFlash = Instantiate(muzzleFlash, firePoint2.position, firePoint2.rotation) as GameObject;
            newMuzzleFlash.transform.parent = firePoint2;
            newMuzzleFlash.transform.localPosition = new Vector3(-0.003f, 0f, 0.93f);

            if (shellEject2)
            {
                shellEject2.rate = fireRate;
                shellEject2.Fire();
            }

            pointTurn = 0;    
        }

        // Bullets from the third-person copy are marked remote.
        if (newBullet.GetComponent<BulletTrace>() != null)
        {
            BulletTrace bulletTrace = newBullet.GetComponent<BulletTrace>();
            bulletTrace.isRemote = thirdPerson;
        }

        if (ml)
            ml.Recoil(0.209f);
    }

    public virtual void xXX8()
    {
        // Every entry is checked, so if the name appears more than once the last one wins.
        // Invariant culture means a dot decimal separator parses in every locale, and a malformed
        // value makes float.Parse throw.
        for (int variablesIter = 0; variablesIter < xx8.propFiles.Count; variablesIter++) 
            if (xx8.propFiles[variablesIter].name == "CarMiniGunFireRate")
                fireRate = float.Parse(xx8.propFiles[variablesIter].variable, System.Globalization.CultureInfo.InvariantCulture);
    }

    public virtual void AssignVariablesRemote(Transform[] data)
    {
        // Needs at least two transforms: the first becomes firePoint1 and the second firePoint2.
        firePoint1 = data[0];
        firePoint2 = data[1];
    }

    public virtual void Main()
    {
    }
}
