/*
 * Keeps a player's look in step with the TeamName stored in its owner's custom properties. Setup,
 * sent as a message, restarts a coroutine that waits until the view has an ID, an owner and a
 * team, then checks the team every 15 seconds and reparents the name label. A team change repaints
 * the body renderers and, for the local player, copies texture, shininess and specular colour into
 * the hand material. Every physics step on remote copies marks enemies that are firing and shows
 * the label only for teammates.
 */
using UnityEngine;
using System.Collections;

public class TeamSetup : Photon.MonoBehaviour
{
    // Set in Inspector
    public Renderer[] playerBody;
    public Material handMaterial;
    public Material labelMaterial;
    public Material bluePlayerMat;
    public Material redPlayerMat;

    [HideInInspector] public bool teamMate;

    // Set in inspector
    public NameLabel nl;

    // Local    
    private PlayerLocationSync pls;
    private float nextUpdateTime;
    private bool setupDone;
    private string previousTeamName = string.Empty;
    private float updateRate = 0.5f;

    private void Setup(bool setup)
    {
        // pls is fetched only when setup is false; DelayedSetup and FixedUpdate read it, so an
        // earlier call with false must have set it.
        if (!setup) {
            pls = gameObject.GetComponent<PlayerLocationSync>();
        }
        setupDone = false;
        previousTeamName = string.Empty;

        // Stopping old coroutines keeps a repeated Setup from running two waits that would each
        // start CheckTeam.
        StopAllCoroutines();
        StartCoroutine(DelayedSetup());
    }

    private IEnumerator DelayedSetup()
    {
        // Polls once per frame; while anything is missing, setupDone stays false and CheckTeam
        // does nothing.
        while (photonView.viewID < 1 || photonView.owner == null || photonView.owner.customProperties["TeamName"] == null) {            
            yield return null;
        }
        
        setupDone = true;
        // The first check runs at once, then every 15 s until OnDisable cancels it.
        InvokeRepeating("CheckTeam", 0f, 15);
        // Setup namelabel
        yield return new WaitForEndOfFrame();
        nl.transform.parent = pls.tmpXX8.transform;
        nl.transform.position = Vector3.zero;
        nl.transform.rotation = Quaternion.identity;
        nl.rootChild.SetActive(false);
    }

    private void OnDisable()
    {
        CancelInvoke("CheckTeam");
    }

    private void CheckTeam()
    {
        // Because Setup clears previousTeamName, the first check after a respawn always repaints.
        if (setupDone && photonView != null && photonView.owner != null && previousTeamName != (string)photonView.owner.customProperties["TeamName"]) 
        {
            previousTeamName = (string)photonView.owner.customProperties["TeamName"];
            if (photonView.isMine) 
            {
                // A team name other than BlueTeam or RedTeam changes no materials but is still
                // copied to playerTeam.
                if (previousTeamName == "BlueTeam") {
                    handMaterial.mainTexture = bluePlayerMat.mainTexture;
                    handMaterial.SetFloat("_Shininess", bluePlayerMat.GetFloat("_Shininess"));
                    handMaterial.SetColor("_SpecColor", bluePlayerMat.GetColor("_SpecColor"));                    
                }
                if (previousTeamName == "RedTeam") {
                    handMaterial.mainTexture = redPlayerMat.mainTexture;
                    handMaterial.SetFloat("_Shininess", redPlayerMat.GetFloat("_Shininess"));
                    handMaterial.SetColor("_SpecColor", redPlayerMat.GetColor("_SpecColor"));                    
                }
            }
            
            if (previousTeamName == "BlueTeam") {
                for (int i=0; i<playerBody.Length; i++) {
                    playerBody[i].material = bluePlayerMat;
                }
            }
            if (previousTeamName == "RedTeam") {
                for (int i=0; i<playerBody.Length; i++) {
                    playerBody[i].material = redPlayerMat;
                }
            }            
            pls.vh.playerTeam = previousTeamName;
        }
    }

    private void FixedUpdate()
    {
        // Enemies get marked while they fire their weapon
        if (!photonView.isMine)
        {    
            if (pls.vh.controlObjects.fireReference && !teamMate)
            {            
                // Marks are limited to one per updateRate (0.5 s). If the timer lags by more than
                // a period, it is reset to just before now, so one mark is added instead of a
                // burst. For example, at time 10.0 with next 8.0 it resets to about 9.98, and the
                // loop adds one mark and moves next to 10.48.
                if (Time.time - updateRate > nextUpdateTime)
                {
                    nextUpdateTime = Time.time - Time.deltaTime;
                }
                while(nextUpdateTime < Time.time)
                {
                    nextUpdateTime += updateRate;
                    pls.rs.AddNewMark(transform.position);
                }
            }
            
            // Enable nl if teams are equal
            if (pls.rmm.teamName == previousTeamName)
            {
                if (!pls.pd.fjji338s) {
                    pls.pd.fjji338s = true;
                }
                // Setting teamMate here stops enemy marking for this copy on later steps.
                teamMate = true;
                if (!nl.rootChild.activeSelf)
                {
                    nl.rootChild.SetActive(true);
                }
                if (pls.rmm.teamName == "BlueTeam" && labelMaterial.GetColor("_Color") != ColorHelper.SelrilioBlue) {
                    labelMaterial.SetColor("_Color", ColorHelper.SelrilioBlue);
                }
                if (pls.rmm.teamName == "RedTeam" && labelMaterial.GetColor("_Color") != ColorHelper.SelrilioRed) {
                    labelMaterial.SetColor("_Color", ColorHelper.SelrilioRed);
                }
            } 
            else 
            {
                // Outside Play, enemies get the same fjji338s value as teammates; it is cleared
                // only during Play.
                if (pls.rmm.gameStatus == "Play") {
                    if (pls.pd.fjji338s) {
                        pls.pd.fjji338s = false;
                    }
                } else {
                    if (!pls.pd.fjji338s) {
                        pls.pd.fjji338s = true;
                    }
                }
                teamMate = false;
                if (nl.rootChild.activeSelf)
                {
                    nl.rootChild.SetActive(false);
                }
            }
        }
    }
}
