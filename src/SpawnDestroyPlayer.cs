/*
 * Spawns players over Photon by reusing objects pooled in op instead of instantiating networked
 * prefabs. SpawnPlayerHere broadcasts a buffered RPC that carries a newly allocated view ID. Each
 * client then instantiates a spectator, reattaches its own pooled player, or claims a free remote
 * slot for another player. A player missing from the room list is reported to the master client,
 * which clears its properties.
 */
using UnityEngine;
using System.Collections;

public class SpawnDestroyPlayer : Photon.MonoBehaviour {

    [HideInInspector] public RoomMultiplayerMenu rmm;
    
    // Public
    [HideInInspector] public GameObject spectator;

    // Hide
    [HideInInspector] public ObjectPooling op;

    // Local
    private int returnedInstance = -1;
    private IEnumerator activatePlayer;

    public void SpawnPlayerHere(Transform spawnPoint, bool isSpectator)
    {        
        PhotonNetwork.RemoveRPCs(PhotonNetwork.player); // Make certain that no rpc data from
        // the previous session is kept on the server
        photonView.RPC("SpawnOnNetwork", PhotonTargets.AllBuffered, spawnPoint.position, 
            spawnPoint.rotation, PhotonNetwork.AllocateViewID(), PhotonNetwork.player, isSpectator);
    }

    [RPC]
    void SpawnOnNetwork(Vector3 pos, Quaternion rot, int viewID, PhotonPlayer newPlayer, 
        bool isSpectator)
    {
        if (newPlayer != null) {            
            // An empty player list lets the spawn through; otherwise newPlayer must appear in the
            // list.
            bool allowInstantiate = true;
            PhotonPlayer[] pl = PhotonNetwork.playerList;
            if (pl.Length > 0) {
                allowInstantiate = false;
                for (int i=0; i<pl.Length; i++) {
                    if (pl[i] == newPlayer) {
                        allowInstantiate = true;
                    }
                }
            }
            if (allowInstantiate) {

                if (isSpectator) 
                {
                    // Spectators skip the pool: they are fresh instances that receive the shared
                    // view ID and the player's name.
                    GameObject p = Instantiate(spectator, pos, rot) as GameObject;
					p.GetComponent<PhotonView>().viewID = viewID;
                    p.name = newPlayer.name;
                    // The receiver is optional, so a spectator prefab without Setup still spawns.
                    p.SendMessage("Setup", false, SendMessageOptions.DontRequireReceiver);
                    return;
                }
                if (PhotonNetwork.player == newPlayer)
                {
                    // Deactivate the initial hidden player. Could use DestroyPlayerObjects but we
                    // need our object as a template for instantiation of the other remote players
                    if (op.ourPlayerInstance.gameObject.GetComponent<PhotonView>() != null) { 
                        op.ourPlayerInstance.DeactivatePlayer();
                    }
                    // Must start a new coroutine gracefully in order the fully deactivate the player
                    if (activatePlayer != null) StopCoroutine(activatePlayer);
                    // The stored enumerator lets a later spawn stop an activation that is still
                    // waiting before it starts its own.
                    StartCoroutine(activatePlayer = ActivatePlayer(op.ourPlayerInstance, newPlayer.name, viewID, pos, rot));
                } 
                else 
                {                
                    // Search for a cleared player instance
                    returnedInstance = -1;
                    for (int i=0; i<op.remotePlayers.Length; i++)
                    {
                        // A free slot has no team and no PhotonView. The loop keeps the last
                        // match, so if slots 1 and 3 are free, slot 3 is used.
                        if (op.remotePlayers[i].playerTeam == string.Empty && op.remotePlayers[i].GetComponent<PhotonView>() == null)
                        {
                            returnedInstance = i;
                        }
                    }
                    // Activate our object at the cleared remote player gameobject
                    if (returnedInstance > -1)
                    {
                        op.remotePlayers[returnedInstance].gameObject.AddComponent<PhotonView>().viewID = viewID;
                        op.remotePlayers[returnedInstance].name = newPlayer.name;
                        op.remotePlayers[returnedInstance].SpawnPlayer(pos, rot);
                    }
                    // And deactivate any other instance still owned by the same player.
                    for (int i=0; i<op.remotePlayers.Length; i++) {            
                        // Skipping returnedInstance spares the slot just claimed; when no slot was
                        // free it is -1, so every slot is checked.
                        if (i != returnedInstance && op.remotePlayers[i].playerTeam != string.Empty && op.remotePlayers[i].GetComponent<PhotonView>() != null) { 
                            PhotonView pv = op.remotePlayers[i].GetComponent<PhotonView>();
                            if (pv.owner != null && pv.owner == newPlayer) {
                                op.remotePlayers[i].DeactivatePlayer();
                            }
                        }
                    }
                }
            } else {
                // Sent only to the master client, which checks membership again itself.
                photonView.RPC("MasterRemovePlayerRPC", PhotonNetwork.masterClient, newPlayer);
            }
        }        
    }
    
    /// <summary>
    /// Three end-of-frame waits separate the earlier deactivation from adding the new PhotonView,
    /// renaming and spawning.
    /// </summary>
    IEnumerator ActivatePlayer(VariableHolder pl, string nm, int viewID, Vector3 pos, Quaternion rot)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        pl.gameObject.AddComponent<PhotonView>().viewID = viewID;
        pl.name = nm;
        pl.SpawnPlayer(pos, rot);
    }

    [RPC]
    void MasterRemovePlayerRPC(PhotonPlayer newPlayer)
    {
        // Only the master client acts; other clients that receive this ignore it.
        if (PhotonNetwork.isMasterClient)
        {
            bool allowCleanup = true;
            PhotonPlayer[] pl = PhotonNetwork.playerList;
            if (pl.Length > 0) {                
                allowCleanup = false;
                for (int i=0; i<pl.Length; i++) {
                    if (newPlayer != null && pl[i] == newPlayer) {
                        allowCleanup = true;
                    }
                }
            }
            // Cleanup happens only when the list is non-empty and does not contain the player; a
            // null player is also cleared in that case.
            if (!allowCleanup) {
                rmm.ClearPlayerProperties(newPlayer);
            }
        }
    }
}
