/*
 * Sets up the shield when it is taken in: the first first-person call finds this object's index in
 * the armory menu's miniWeaponList by name, then writes it and weapon type 1 to the
 * VariableHolder, plays the sound and, in first person, resets crosshair and ammo fields before
 * animating.
 */
using UnityEngine;

public class PortableShield : MonoBehaviour
{
    public VariableHolder vh;

    public AnimationClip takeInAnimation;

    public AudioClip takeInSound;
    public AudioSource takeInAudioSource;

    private ArmoryMainMenu amm;
    private bool setupDone;
    private int wp = 0;

    private void Initialize(bool thirdPerson)
    {
        if (!thirdPerson && !setupDone)
        {
            setupDone = true;
            amm = GameObject.FindWithTag("xxx8").GetComponent<ArmoryMainMenu>();

            // If several entries share this object's name the last one wins; with no match, or if
            // only third-person calls happen, wp stays 0.
            for (int v = 0; v < amm.miniWeaponList.Count; v++)
            {
                if (amm.miniWeaponList[v].name == gameObject.name)
                {
                    wp = v;
                }
            }
        }

        vh.wp = wp;
        vh.weaponType = 1;
        if (takeInSound)
        {
            takeInAudioSource.clip = takeInSound;
            takeInAudioSource.Play();
        }
        if (!thirdPerson)
        {
            vh.showCrosshair = false;

            vh.controlObjects.isReload = false;
            vh.controlObjects.ammoCounter = 0;
            vh.controlObjects.reserveAmmo = -375;

            animation.Play(takeInAnimation.name);
        }               
    }

}
