/*
 * Prepares a networked object for its owner or for remote copies, and syncs its pose and a typing
 * flag over Photon. Start first disables the camera and the listed components and tags the object
 * Body. After a short wait the owner gets them back, along with its original tag, and registers as
 * the room menu's spectator. Remote copies become kinematic, show their shape and lose the camera.
 * Each frame, remote copies then ease toward the last received pose and mirror the sender's chat
 * indicator.
 */
using UnityEngine;
using System.Collections;

public class SimplePosSync : Photon.MonoBehaviour 
{
    // Set in inspector
    public GameObject mcamera;
    public MonoBehaviour[] components;
    public GameObject shape;
    public isChatting ic;

    // Local variables
    private bool isTyping;
    private string tempTag;
    private Vector3 newPos = Vector3.zero;
    private Vector3 displayPos;
    private Quaternion newRot = Quaternion.identity;
    private bool setupDone;

    private IEnumerator Start()
    {
        photonView.synchronization = ViewSynchronization.Unreliable;
        mcamera.SetActive(false);
        tempTag = gameObject.tag;
        gameObject.tag = "Body";
        for (int i=0; i<components.Length; i++) 
        {
            components[i].enabled = false;
        }
        mcamera.camera.fieldOfView = ColorHelper.defaultFOV;
        // Update skips remote smoothing until setupDone is set at the end of this coroutine.
        yield return new WaitForSeconds(0.008f);
		GameObject ntwrk = GameObject.FindWithTag("Network");
        if (!photonView.isMine) {
            rigidbody.isKinematic = true;
            shape.SetActive(true);
            ic.enabled = false;
            Destroy(mcamera.gameObject);
        } else {
            mcamera.SetActive(true);
            gameObject.tag = tempTag;
			ntwrk.GetComponent<RoomMultiplayerMenu>().Spectator = gameObject;
            shape.SetActive(false);            
            for (int i=0; i<components.Length; i++) {
                components[i].enabled = true;
            }
        }
        setupDone = true;
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting) {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(ic.renderer.enabled);
        }
        else {
            // Reads must follow the order of the writes above: position, rotation, then the typing
            // flag.
            newPos = (Vector3)stream.ReceiveNext();
            newRot = (Quaternion)stream.ReceiveNext();
            isTyping = (bool)stream.ReceiveNext();
        }
    }
   
    private void Update()
    {
        if (!photonView.isMine && setupDone) 
        {
            // A zero position with identity rotation means no data has arrived yet, so the copy
            // stays put instead of sliding to the origin.
            if (newPos != Vector3.zero || newRot != Quaternion.identity) 
            {
                // Each frame moves a 6*deltaTime share of the remaining gap, about a tenth at 60
                // fps, which gives a smooth ease-out.
                transform.position = Vector3.Lerp(transform.position, newPos, Time.deltaTime * 6f);
        		transform.rotation = Quaternion.Lerp(transform.rotation, newRot, Time.deltaTime * 6f);
            }
            ic.renderer.enabled = isTyping;
            // A copy whose owner is gone removes itself.
            if (photonView.owner == null) {
                Destroy(gameObject);
            }
        }
    }

    void DestroyPlayer()
    {
        PhotonNetwork.RemoveRPCs(PhotonNetwork.player);         
        // This player's buffered RPCs are cleared first, so players who join later do not replay
        // old calls before the destroy.
        photonView.RPC("DestroyIt", PhotonTargets.All);
    }

    [RPC]
    void DestroyIt() {
        Destroy(gameObject);
    }
}
