/*
 * Runs a networked weapon pickup that can be taken 0.25 s after it starts. It removes itself for
 * everyone when a Player-tagged collider touches it, or when its owner's 20 s timer ends. If the
 * master client sees the player stored in ourPlayerID leave, it asks all clients to run
 * EnableForEveryone.
 */
using UnityEngine;
using System.Collections;

public class WeaponPickUp : Photon.MonoBehaviour 
{
    [HideInInspector] public int ourPlayerID;

    // Local vals
    private bool canTake;
    private string[] sendKeys;
    private BuyMenu bm;

    private IEnumerator Start() 
    {
        canTake = false;
		bm = GameObject.FindWithTag("Network").GetComponent<BuyMenu>();
        StartCoroutine(CanTake());
        yield return new WaitForSeconds(20f);
        if (photonView.isMine) {
            photonView.RPC("DestroyWeapon", PhotonTargets.All);
        }
    }

    void OnTriggerEnter(Collider other) 
    {
        // If a player touches the pickup once it can be taken
        if (other.tag == "Player" && canTake) 
        {
           // bm.AD runs only on the client that detected the touch; then the destroy is sent to
           // everyone.
           bm.AD();
           photonView.RPC("DestroyWeapon", PhotonTargets.All);
        }
    }

    [RPC]
    void DestroyWeapon() {
        Destroy(gameObject);
    }

    IEnumerator CanTake() 
    {
        yield return new WaitForSeconds(0.25f);
        canTake = true;
    }

    void AssignOurPlayer(int pl) 
    {
        ourPlayerID = pl;
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) 
    {
		if (PhotonNetwork.isMasterClient && otherPlayer.ID == ourPlayerID) {
			photonView.RPC("EnableForEveryone", PhotonTargets.All);
		}
    }
}
