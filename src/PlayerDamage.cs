/*
 * Tracks a networked player's health and death over Photon RPCs. TotalDamage broadcasts
 * ExecuteDamage to every client, and each client plays hit feedback; the owner also gets
 * directional screen fades, a push and a camera shake. Only the master client subtracts damage
 * from the owner's "PlayerData" property, and when that drops below zero it broadcasts DonePlayer.
 * DonePlayer spawns the ragdoll everywhere; on the owner it handles respawn delay, death stats, an
 * optional coin and removal through DestroyPlayer and DestroyIt. Setup restarts DelayedSetup,
 * which waits for the view, owner and team before adding HitBox components and finding the vehicle
 * weapon indices. The shared weKilled flag stops further damage once death is reported.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PlayerDamage : Photon.MonoBehaviour {

    [HideInInspector]
    public RagdollController bodyRagdoll;
    public AudioSource audioLocation;
    public Transform cameraShaker;
    public Transform cam;
    public GameObject coin;
    [HideInInspector]
    public float eeddf;
    float currentData;
    private Vector3 camRot, camDefaultRotation;
    float timer, smooth1;
    [HideInInspector]
    public float fadeValueB = 0, upFade = 0, downFade = 0, leftFade = 0, rightFade = 0;
    [HideInInspector]
    public bool fjji338s;
    [HideInInspector]
    public bool Headshot, Grenade, CarImpact;
    /// <summary>
    /// disableXP starts true, so CheckIfPlayerActive reports inactive until DisableXP clears it 2.5
    /// seconds after Setup.
    /// </summary>
    bool inactive, weKilled, disableXP = true;
    Vector3 shakeAngles, hitPos;

    private VariableHolder vh;
    private PlayerLocationSync pls;
    private Vector3 cameraRelative, pushDirection;

    [HideInInspector]
    public float explosivesDamage;

    /// <summary>
    /// With setup false this also caches components, stores the shaker's resting rotation, and
    /// reparents and deactivates the ragdoll; with true it only resets the fades and restarts the
    /// coroutines.
    /// </summary>
    private void Setup(bool setup)
    {
        if (setup == false)
        {
            weKilled = false;
            pls = gameObject.GetComponent<PlayerLocationSync>();
            vh = gameObject.GetComponent<VariableHolder>();

            if (cameraShaker)
            {
                camDefaultRotation = cameraShaker.localEulerAngles;
            }

            bodyRagdoll = GetComponentInChildren<RagdollController>();
            if (bodyRagdoll)
            {
                // pls is read here, so PlayerLocationSync must sit on the same GameObject as this
                // component.
                bodyRagdoll.rmm = pls.rmm;
                bodyRagdoll.transform.parent = pls.tmpXX8.transform;
                bodyRagdoll.Deactivate();
            }
        }

        fadeValueB = 0f;
        upFade = 0f;
        downFade = 0f;
        leftFade = 0f;
        rightFade = 0f;

        // Cancels any running shake, fade, force or earlier setup coroutine, so only one
        // DelayedSetup runs at a time.
        StopAllCoroutines();
        StartCoroutine(DelayedSetup());
        StartCoroutine(DisableXP());
    }

    private IEnumerator DelayedSetup()
    {
        // Polled once per frame until the view has a real ID, an owner and a TeamName property,
        // because the work below reads all three.
        while (photonView.viewID < 1 || photonView.owner == null || photonView.owner.customProperties["TeamName"] == null)
        {
            yield return null;
        }

        damageDealt = false;
        weKilled = false;

        // Hit boxes are added only on remote copies, so the local player's own colliders get no
        // HitBox. doneSettingHitBoxes keeps later setups from adding duplicate components.
        if (doneSettingHitBoxes == false && !photonView.isMine)
        {
            // The indices 1, 2 and 3 are the body-part values GetDMG reads for head, torso and
            // limbs.
            for (int i = 0; i < vh.headBoxes.Length; i++)
            {
                AssignHitBoxProperties(vh.headBoxes[i], "Head", 1);
            }
            for (int i = 0; i < vh.torsoBoxes.Length; i++)
            {
                AssignHitBoxProperties(vh.torsoBoxes[i], "Torso", 2);
            }
            for (int i = 0; i < vh.limbsBoxes.Length; i++)
            {
                AssignHitBoxProperties(vh.limbsBoxes[i], "Limbs", 3);
            }
            doneSettingHitBoxes = true;
        }

        // The master client alone resets the owner's health to 100 for the new life.
        if (PhotonNetwork.isMasterClient)
        {
            while (photonView.owner == null)
            {
                yield return null;
            }

            Hashtable setPlayerData = new Hashtable();
            setPlayerData.Add("PlayerData", 100f);
            photonView.owner.SetCustomProperties(setPlayerData);
        }

        if (photonView.isMine)
        {
            pls.wkw.ResetKillstreak();
        }

        // If no weapon entry matches a name, that ID keeps its old value, which is 0 before the
        // first match; when names repeat, the last match wins.
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < pls.amm.miniWeaponList.Count; i++)
        {
            if (pls.amm.miniWeaponList[i].name == vehicleCollisonName)
            {
                vehColID = i;
            }
            if (pls.amm.miniWeaponList[i].name == vehicleExplosionName)
            {
                vehEXPLID = i;
            }
        }
    }

    private IEnumerator DisableXP()
    {
        disableXP = true;

        yield return new WaitForSeconds(2.5f);

        disableXP = false;
    }

    private void AssignHitBoxProperties (Collider hitBox, string tag, int index)
    {
        HitBox hitBoxScripting = hitBox.gameObject.AddComponent<HitBox>();

        hitBoxScripting.playerDamage = this;
        hitBoxScripting.hitBoxIndex = index;

        hitBox.tag = tag;
        hitBox.gameObject.layer = 10;
    }

    private string vehicleCollisonName = "VehicleCollision";
    private string vehicleExplosionName = "ExplodedVehicle";

    private int vehColID;
    private int vehEXPLID;

    bool doneSettingHitBoxes;

    #region RPC Damage

    private Vector3 direction;
    private RaycastHit hit;
    private float force = 750;
    private int layerMask = -512;

    private void FlameThrowerDamage(float[] info)
    {
        TotalDamage(info);
    }

    public void ExplosionDamage(float[] info)
    {
        TotalDamage(info);
    }

    /// <summary>
    /// A null killer means the owner is credited. A killer on the local player's team, or a missing
    /// team on either side, moves the credit to the local player. This path writes -1 health and
    /// calls DonePlayer directly, with no ExecuteDamage and no master-client check.
    /// </summary>
    public void VehicleExplosionDamage(PhotonPlayer killer) 
    {
        if (killer == null)
        {
            killer = photonView.owner;
        }

        PhotonPlayer playerWhoKilled = killer;

        if (killer != PhotonNetwork.player)
        {
            if(PhotonNetwork.player.customProperties["TeamName"] != null && killer.customProperties["TeamName"] != null)
            {
                if ((string)PhotonNetwork.player.customProperties["TeamName"] == (string)killer.customProperties["TeamName"])
                {
                    playerWhoKilled = PhotonNetwork.player;
                }
            }
            else
            {
                playerWhoKilled = PhotonNetwork.player;
            }
        }

        // Only the weapon index is filled. DonePlayer then sees zero x and z for both points, so
        // SpawnRagdoll leaves the character controller size unchanged.
        float[] info = new float[6] { vehEXPLID, 0f, 0f, 0f, 0f, 0f };

        Hashtable setPlayerData = new Hashtable();
        setPlayerData.Add("PlayerData", -1f);
        photonView.owner.SetCustomProperties(setPlayerData);

        photonView.RPC("DonePlayer", PhotonTargets.All, new object[] { info, playerWhoKilled, explosivesDamage });

        print("Vehicle exploded message received");
    }

    /// <summary>
    /// xyz is the push vector and w goes into the body-part slot, which GetDMG reads according to
    /// the vehicle-collision weapon's damage settings.
    /// </summary>
    public void VehiclePushDamage(Vector4 data)
    {
        Vector3 pushData = new Vector3(data.x, data.y, data.z);

        float[] info = new float[6] { vehColID, data.w, 0f, 0f, 0f, 0f };

        TotalDamage(info);

        photonView.RPC("AssignPushDirection", PhotonTargets.All, pushData);
    }

    [RPC]
    private void AssignPushDirection(Vector3 pushData)
    {
        // The push is broadcast to everyone but stored only by the owner, who moves the player.
        if(photonView.isMine == true)
        {
            vh.pushPlayerByVehicle = pushData;
        }
    }

    /// <summary>
    /// Weapon index -2 makes GetDMG return info[1] unchanged, so damage 25 removes 25 health. The
    /// int cast in GetDMG drops fractions, so 12.7 removes 12.
    /// </summary>
    private void FallDamage(float damage)
    {
        if (photonView.isMine == false)
        {
            return;
        }

        float[] info = new float[6] { -2, damage, pls.player.position.x, pls.player.position.z, 0f, 0f };
        TotalDamage(info);
    }

    public void SwapTeams()
    {
        photonView.RPC("swapTeams", PhotonTargets.All);
    }

    [RPC]
    private void swapTeams()
    {
        // Zero points mean no controller shrinking and no ragdoll force. Every client shows the
        // ragdoll, but only the owner removes the player.
        SpawnRagdoll(0f, Vector3.zero, Vector3.zero);
        if (photonView.isMine)
        {
            DestroyPlayer();
        }
    }

    /// <summary>
    /// info layout: [0] weapon index, [1] body part or raw damage, [2] and [3] hit x and z, [4] and
    /// [5] player x and z as DonePlayer reads them.
    /// </summary>
    public void TotalDamage(float[] info)
    {
        // Nothing is sent once this copy has recorded death, while the owner is unknown, or while
        // fjji338s is set. The hit marker shows only when hitting someone else.
        if (weKilled == false && photonView.owner != null && !fjji338s)
        {
            photonView.RPC("ExecuteDamage",
                           PhotonTargets.All,
                           info,
                           PhotonNetwork.player); //Calling an RPC function on everyone

            if (photonView.isMine == false)
            {
                pls.pg.Hitmark();
            }
        }
    }

    bool damageDealt = false;

    [RPC]
    private void ExecuteDamage(float[] info, PhotonPlayer killer)
    {
        // Malformed info is dropped, and so is any hit whose sender ChkIt rejects, on every client
        // alike.
        if (info == null || info.Length < 6 || killer == null || ChkIt(killer))
        {
            return;
        }

        // Only the attacker's client shows the damage popup and marks damageDealt, which
        // DonePlayer later uses for assist XP.
        if (PhotonNetwork.player == killer && !photonView.isMine)
        {
            damageDealt = true;
            if (photonView.owner != null)
            {
                pls.wkw.xpd.Add(new WhoKilledWho.XPDisplay(((int)GetDMG((int)info[0], (int)info[1])).ToString() + " damage to " + photonView.owner.name, 15f, 0f));
                pls.wkw.infoTimestamp += Time.time;
            }
        }

        // Only x and z travel in info, so the hit point is flattened to y = 0 before being made
        // player-relative.
        hitPos = new Vector3(info[2], 0f, info[3]);
        if (photonView.isMine == true)
        {
            cameraRelative = pls.player.InverseTransformPoint(hitPos);
            pushDirection = new Vector3();

            // Positive local z is in front. An x between -0.14 and 0.14 counts as centre, and a
            // side hit pushes away from that side. For example, local (0.5, 0, 2) gives rightFade
            // 3 and a push along -right. An x of exactly ±0.14 matches no branch, leaving a zero
            // push and only fadeValueB set.
            if (cameraRelative.z > 0f)
            {
                if (cameraRelative.x > -0.14f && cameraRelative.x < 0.14f)
                {
                    upFade = 3f;
                    pushDirection = -pls.player.forward;
                }
                else if (cameraRelative.x < -0.14f)
                {
                    leftFade = 3f;
                    pushDirection = pls.player.right;
                }
                else if (cameraRelative.x > 0.14f)
                {
                    rightFade = 3f;
                    pushDirection = -pls.player.right;
                }
            }
            else
            {
                if (cameraRelative.x > -0.14f && cameraRelative.x < 0.14f)
                {
                    downFade = 3f;
                    pushDirection = pls.player.forward;
                }
                else if (cameraRelative.x < -0.14f)
                {
                    leftFade = 3f;
                    pushDirection = pls.player.right;
                }
                else if (cameraRelative.x > 0.14f)
                {
                    rightFade = 3f;
                    pushDirection = -pls.player.right;
                }
            }

            fadeValueB = 2f;

            vh.AddImpact(pushDirection, GetDMG((int)info[0], (int)info[1]));

            // Both are started by name so that StopCoroutine by name can cancel the previous run
            // before the timers restart.
            StopCoroutine("doCameraShake");
            StartCoroutine("doCameraShake");
            StopCoroutine("FadeFPSDamage");
            StartCoroutine("FadeFPSDamage");
        }

        // The hit sound restarts on every client, not just the owner's.
        audioLocation.Stop();
        audioLocation.Play();


        // DONE BY THE MASTER CLIENT ONLY
        // And ONLY if they are not yet dead
        if (PhotonNetwork.isMasterClient == true && photonView.viewID > 0 && photonView.owner != null && weKilled == false) //Only if WE are THE MASTER CLIENT and NOT dead already
        {
            // A missing PlayerData counts as 100. GetDMG also updates explosivesDamage here,
            // before DonePlayer sends it. Example: 100 - 35 leaves 65. Exactly 0 survives, because
            // death needs a value below 0.
            currentData = photonView.owner.customProperties["PlayerData"] != null ? (float)(photonView.owner.customProperties["PlayerData"]) : 100f;

            currentData -= GetDMG((int)info[0], (int)info[1]);

            Hashtable setPlayerData = new Hashtable();

            setPlayerData.Add("PlayerData", currentData);
            if (currentData < 0) //lower than 0, we are dead
            {
                // If Master Client also reports that we are dead, we will:
                photonView.RPC("DonePlayer", 
                               PhotonTargets.All, 
                               info, 
                               killer, 
                               explosivesDamage);

                // After this the master skips subtraction for later hits on this life. The y
                // component of KillsDeaths is the death count.
                weKilled = true;
                setPlayerData.Add("KillsDeaths", (Vector2)(photonView.owner.customProperties["KillsDeaths"]) + new Vector2(0f, 1f));
            }
           

            // The new health is written even when negative, which ChkIt later reads as a dead
            // attacker.
            photonView.owner.SetCustomProperties(setPlayerData);
        }
    }

    #endregion

    [RPC]
    private void DonePlayer(float[] info, PhotonPlayer killer, float explDamage)
    {
        // Runs on every client. Only the first call per life acts, because weKilled is set at the
        // end either way.
        if (info == null || info.Length < 6 || killer == null)
        {
            return;
        }

        if (!weKilled)
        {
            // playerPoint comes from info[4] and [5], and hitPoint from [2] and [3], both at the
            // controller's centre height.
            SpawnRagdoll(explDamage, new Vector3(info[4], pls.controller.bounds.center.y, info[5]), new Vector3(info[2], pls.controller.bounds.center.y, info[3]));
            if (photonView.isMine)
            {
                if (pls.rmm.GameMode == "TDM") //Respawn delay if we are on TDM
                {
                    pls.rmm.RespawnDelay((string)PhotonNetwork.player.customProperties["TeamName"], 5, true);
                }
                pls.wkw.AddDeath();
                if (pls.rmm.GameMode == "Elimination")
                {
                    pls.rmm.RespawnDelay((string)PhotonNetwork.player.customProperties["TeamName"], 3, false);
                }

                // When the killer is a remote player with a team, the ragdoll camera turns to that
                // player's spectate point.
                if (killer != PhotonNetwork.player)
                {
                    for (int i = 0; i < pls.op.remotePlayers.Length; i++)
                    {
                        if (pls.op.remotePlayers[i].name == killer.name)
                        {
                            if (pls.op.remotePlayers[i].playerTeam != string.Empty)
                            {
                                bodyRagdoll.cc.pointToLookAt = pls.op.remotePlayers[i].spectatePoint;
                            }
                        }
                    }
                    // The coin drops only when info[1] is 1, the head index, and it is spawned
                    // from the victim owner's client.
                    if (coin && info[1] == 1f)
                    {
                        SpawnCoin(killer.ID);
                    }
                }
                else // We commited suicide
                {
                    bodyRagdoll.cc.pointToLookAt = bodyRagdoll.defaultCamTarget;
                    pls.wkw.Suicide(PhotonNetwork.player.name);
                }

                DestroyPlayer();
            }
            else if (PhotonNetwork.player == killer && killer != photonView.owner)
            {
                pls.wkw.inactive = inactive.ToString();
                pls.wkw.AddKillNotification(gameObject.name, new Vector2(info[0], info[1]));
            }
            else if(damageDealt == true)
            {
                pls.wkw.AddXPRemote(new Vector2(-3f, 0f));
            }

            // Every client drops a weapon item at the spawn point, tagged with the selected weapon
            // and a string built from info values.
            pls.opcs.GetWeaponItem().Initialize(vh.weaponSpawnPoint.position,
                                                vh.weaponSpawnPoint.rotation,
                                                vh.controlObjects.selectedWeapon + "§0§0§" + (info[0] + info[3]).ToString());
        }
        weKilled = true;
    }

    void SpawnRagdoll(float explDamage, Vector3 playerPoint, Vector3 hitPoint)
    {
        // The player model is hidden only if its first local object is still active, so repeated
        // calls don't hide it twice.
        if (vh.localObjectsDeactivate[0].activeSelf == true)
        {
            vh.HidePlayer(true);
        }

        // The controller is shrunk and lifted only when a real player position was sent.
        if (playerPoint.x != 0f || playerPoint.z != 0f)
        {
            pls.controller.radius = 0f;
            pls.controller.height = 0f;
            pls.controller.center = new Vector3(0f, 5f, 0f);
        }

        bodyRagdoll.AssignMaterial(vh.playerBody.material, vh.nanocompressors[0].enabled);
        bodyRagdoll.Initialize(pls.player.position, pls.player.rotation, photonView.isMine);

        if (hitPoint != Vector3.zero)
        {
            StartCoroutine(ApplyForceToRagdoll(playerPoint, hitPoint));
        }
    }

    IEnumerator ApplyForceToRagdoll(Vector3 playerPoint, Vector3 hitPoint)
    {
        // The short wait gives the ragdoll time to initialize before it is pushed.
        yield return new WaitForSeconds(0.035f);

        direction = hitPoint - playerPoint;
        // Casts up to 300 units from the player point toward the hit point, then gives the first
        // rigidbody hit an impulse of 750 along that direction.
        if (Physics.Raycast(playerPoint, direction, out hit, 300f, layerMask))
        {
            if (hit.rigidbody)
            {
                hit.rigidbody.AddForce(force * direction.normalized, ForceMode.Impulse);
            }
        }
    } 

    private void SpawnCoin (int killerID)
    {
        // The view ID is allocated here and sent to everyone, so each client's coin instance
        // shares the same PhotonView ID.
        int randomID = PhotonNetwork.AllocateViewID();
        PhotonView photonView = PhotonView.Get(this);
        // The coin goes on the ground below the player, or at the player's position if nothing is
        // below.
        if (Physics.Raycast(pls.player.position, -Vector3.up, out hit))
        {
            photonView.RPC("SpawnOnNetwork", PhotonTargets.All, hit.point, Quaternion.identity, randomID, vh.controlObjects.ammoCounter.ToString(), killerID);
        }
        else
        {
            photonView.RPC("SpawnOnNetwork", PhotonTargets.All, pls.player.position, Quaternion.identity, randomID, vh.controlObjects.ammoCounter.ToString(), killerID);
        }
    }

    [RPC]
    private void SpawnOnNetwork(Vector3 pos, Quaternion rot, int viewID, string ammo, int killerID)
    {
        var hold = (GameObject)Instantiate(coin, pos, rot);
        PhotonView photonView = hold.GetComponent<PhotonView>();
        photonView.viewID = viewID;

        hold.SendMessage("AssignOurPlayer", killerID);

        // The integer Range excludes its upper bound, so the suffix is 111 to 998.
        hold.name = "Coin " + UnityEngine.Random.Range(111, 999).ToString();
    }

    /// <summary>
    /// Only sets targets: x and y are random integers from -10 to 9 with fast smoothing 20 for 0.15
    /// s, then back to rest with smoothing 8. FadeFPSDamage does the actual turning.
    /// </summary>
    IEnumerator doCameraShake()
    {
        camRot = new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-10, 10), camDefaultRotation.z);
        smooth1 = 20;
        yield return new WaitForSeconds(0.15f);
        camRot = camDefaultRotation;
        smooth1 = 8;
        yield return new WaitForSeconds(2.0f);
    }

    /// <summary>
    /// Returns true to reject a hit. The sender is rejected if they have no PlayerData, a
    /// PlayerData outside 0 to 101, a count above 3 under the key of ID plus name, or the Spectator
    /// team. A sender on the owner's team is rejected unless they are the owner. Otherwise a
    /// FiringStamp more than 30 behind pls.lastPhotonTime rejects.
    /// </summary>
    private bool ChkIt(PhotonPlayer pl)
    {
        string yu = pl.ID.ToString() + pl.name;

        if (pl.customProperties["PlayerData"] == null || (float)pl.customProperties["PlayerData"] < 0f || (float)pl.customProperties["PlayerData"] > 101f || pl.customProperties[yu] != null && (int)pl.customProperties[yu] > 3 || (string)pl.customProperties["TeamName"] == "Spectator" || pl != photonView.owner && (string)pl.customProperties["TeamName"] == (string)photonView.owner.customProperties["TeamName"])
        {
            return true;
        }

        return pl.customProperties["FiringStamp"] != null && pls.lastPhotonTime - (float)(pl.customProperties["FiringStamp"]) > 30f;
    }

    /// <summary>
    /// Weapons with limb damage above 0 use a fixed value per body part and clear explosivesDamage.
    /// Otherwise bdyPart works as a distance scaled against torso, applied to head, and the result
    /// is kept in explosivesDamage. For example, 0 gives full head damage and a value equal to
    /// torso gives 0. Index -2 returns bdyPart raw, and anything else returns 0.
    /// </summary>
    private float GetDMG(int wp, int bdyPart)
    {
        float damageDone = 0;

        if (wp >= 0 && wp < pls.amm.miniWeaponList.Count)
        {
            if (pls.amm.miniWeaponList[wp].damage.limbs > 0) //Can we use headshots / multipliers (unlike other amss)
            {
                if (bdyPart == 1)
                {
                    damageDone = pls.amm.miniWeaponList[wp].damage.head;
                }
                if (bdyPart == 2)
                {
                    damageDone = pls.amm.miniWeaponList[wp].damage.torso;
                }
                if (bdyPart == 3)
                {
                    damageDone = pls.amm.miniWeaponList[wp].damage.limbs;
                }
                explosivesDamage = 0;
            }
            else if (pls.amm.miniWeaponList[wp].damage.torso >= bdyPart)
            {
                float falloffDamage = 1f;
                if (bdyPart > 0 && pls.amm.miniWeaponList[wp].damage.torso > 0f)
                {
                    falloffDamage -= Mathf.Clamp01(bdyPart / pls.amm.miniWeaponList[wp].damage.torso);
                }
                falloffDamage = falloffDamage * pls.amm.miniWeaponList[wp].damage.head;
                damageDone = falloffDamage;
                explosivesDamage = damageDone;
            }
        }
        else if (wp == -2)
        {
            damageDone = bdyPart;
        }
        return damageDone;
    }

    /// <summary>
    /// Each frame every fade keeps about 1 - 2·deltaTime of its value, roughly 96.7% at 60 fps. The
    /// loop continues while the shake angles sit above their target and ends by zeroing the fades.
    /// </summary>
    private IEnumerator FadeFPSDamage()
    {
        while (fadeValueB > 0.001f || upFade > 0.001f || downFade > 0.001f || leftFade > 0.001f || rightFade > 0.001f || shakeAngles.x > camRot.x + 0.001f || shakeAngles.y > camRot.y + 0.001f)
        {
            fadeValueB = Mathf.Lerp(fadeValueB, 0f, Time.deltaTime * 2);
            upFade = Mathf.Lerp(upFade, 0f, Time.deltaTime * 2);
            downFade = Mathf.Lerp(downFade, 0f, Time.deltaTime * 2);
            leftFade = Mathf.Lerp(leftFade, 0f, Time.deltaTime * 2);
            rightFade = Mathf.Lerp(rightFade, 0f, Time.deltaTime * 2);
            shakeAngles.x = Mathf.LerpAngle(shakeAngles.x, camRot.x, Time.deltaTime * smooth1);
            shakeAngles.y = Mathf.LerpAngle(shakeAngles.y, camRot.y, Time.deltaTime * smooth1);
            cameraShaker.localEulerAngles = shakeAngles;
            yield return null;
        }
        upFade = 0f;
        downFade = 0f;
        leftFade = 0f;
        rightFade = 0f;
        fadeValueB = 0f;
        yield break;
    }

    /// <summary>
    /// The timer drops by deltaTime on each call, so when called every frame a player is inactive
    /// after 40 s without moving or firing. Because timer starts at 0, an idle player counts as
    /// inactive as soon as the 2.5 s window ends.
    /// </summary>
    public void CheckIfPlayerActive()
    {
        if (disableXP == true)
        {
            inactive = true;
            return;
        }

        if (!vh.controlObjects.isMoving && !vh.controlObjects.fireReference)
        {
            if (timer > 0f)
            {
                timer -= Time.deltaTime;
                inactive = false;
                return;
            }

            inactive = true;
            return;
        }
        timer = 40f;
        inactive = false;
    }

    /// <summary>
    /// The local player's buffered RPCs are cleared first, so late joiners don't replay them, and
    /// then every client is told to remove this player.
    /// </summary>
    private void DestroyPlayer()
    {
        PhotonNetwork.RemoveRPCs(PhotonNetwork.player);
        photonView.RPC("DestroyIt", PhotonTargets.All); //First destroy it locally
    }
	
	[RPC]
	public void DestroyIt()
	{
        // The manager's player reference is cleared only on the owner, and only if it still points
        // at this object.
        if (photonView.isMine == true && pls.rmm.Player == gameObject)
        {
            pls.rmm.Player = null;
        }

        vh.DeactivatePlayer();
        // Any spectator camera watching this player loses its target, so it doesn't follow a
        // deactivated object.
        if (pls.rmm.playerCurrentlySpectating == transform)
        {
            pls.rmm.welcCam.mouseOrbit.SendMessage("ClearTarget", SendMessageOptions.DontRequireReceiver);
            pls.rmm.playerCurrentlySpectating = null;
        }
    }
}
