/*
 * Drives a pooled, networked thrown axe. Initialize places it; the owning client launches it at a
 * held speed of 50, while other clients keep a kinematic trigger that lerps toward streamed
 * positions. On the owner, a player hit or a third collision sticks the axe, sends HitTarget to
 * all clients and passes damage data to the hit player. Deactivate hides and resets it; it runs 7
 * s after a throw, 5 s after a hit, through QuickDestroyRPC when the owner's team changes, or when
 * no room is joined.
 */
using UnityEngine;

public class Tomahawk : Photon.MonoBehaviour
{
    public Transform axe;

    public AudioClip swoshAudio;
    public AudioClip hitAudio;

    public AudioSource audioSource;

    private bool impact = false;

    private Vector3 currentPos = Vector3.zero;

    private int wp = 0;

    private string currentPlayerTeam = string.Empty;

    private float sendRotation;

    public Transform collidedObject;
    public Vector3 contactPointDifference;
    private int collisions = 0;

    private float[] passInfo = new float[6];

    public void Deactivate()
    {
        impact = false;
        // Velocity is cleared while the body is non-kinematic, then it is made kinematic again.
        // The PhotonView component itself is destroyed here.
        rigidbody.isKinematic = false;
        rigidbody.velocity = Vector3.zero;
        rigidbody.isKinematic = true;
        axe.renderer.enabled = false;
        axe.localEulerAngles = new Vector3(0, -180, 0);

        if (photonView)
        {
            Destroy(photonView);
        }

        enabled = false;

        collider.isTrigger = true;

        currentPos = Vector3.zero;
        collisions = 0;

        CancelInvoke();
        audioSource.Stop();
    }

    public void Initialize(Vector3 pos, Quaternion rot)
    {
        transform.position = pos;
        transform.rotation = rot;
        currentPos = pos;
        // Only this component is observed, so the stream carries just the position written in
        // OnPhotonSerializeView.
        photonView.ObservedComponents = new System.Collections.Generic.List<Component> { this };
        photonView.synchronization = ViewSynchronization.Unreliable;

        axe.renderer.enabled = true;

        collisions = 0;
        if (!photonView.isMine)
        {
            rigidbody.isKinematic = true;
            collider.isTrigger = true;
        }
        else
        {
            rigidbody.isKinematic = false;
            collider.isTrigger = false;
            rigidbody.velocity = transform.forward * 50;
            // The team at throw time is kept; Update compares it each frame and removes the axe on
            // every client if it changes.
            currentPlayerTeam = (string)PhotonNetwork.player.customProperties["TeamName"];
        }

        Invoke("Deactivate", 7.0f);

        audioSource.volume = 0.55f;
        audioSource.clip = swoshAudio;
        // The swoosh restarts every 0.17 s until CancelInvoke in HitTarget or Deactivate stops it.
        InvokeRepeating("PlaySwoshSound", 0, 0.17f);
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(transform.position);
        }
        else
        {
            currentPos = (Vector3)stream.ReceiveNext();
        }
    }

    private void Update()
    {
        if (!impact)
        {
            axe.Rotate(-Vector3.right * Time.deltaTime * 775);
        }

        if (!photonView.isMine)
        {
            // A zero position is treated as nothing received yet.
            if (currentPos != Vector3.zero)
            {
                transform.position = Vector3.Lerp(transform.position, currentPos, Time.deltaTime * 18f);
            }
        }
        else
        {
            if (!rigidbody.isKinematic)
            {
                // Renormalising keeps the speed at 50 whatever collisions or drag did to it.
                rigidbody.velocity = 50 * rigidbody.velocity.normalized;
            }

            if (impact && collidedObject)
            {
                // After sticking, the axe follows the object it hit, keeping the offset taken at
                // impact.
                transform.position = collidedObject.position - contactPointDifference;
            }

            if (currentPlayerTeam != (string)PhotonNetwork.player.customProperties["TeamName"])
            {
                QuickDestroy();
            }
        }

        if (PhotonNetwork.room == null)
        {
            Deactivate();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (photonView.isMine)
        {
            collisions++;

            collidedObject = collision.collider.transform;
            PlayerDamage hitPlayer = null;
            if (collidedObject.GetComponent<PlayerDamage>() != null)
            {
                hitPlayer = collidedObject.GetComponent<PlayerDamage>();
                // A player hit sticks at once; other surfaces need a third collision, so the axe
                // can bounce off two.
                collisions = 3;
            }

            if (collisions > 2 && !impact)
            {
                impact = true;
                rigidbody.isKinematic = true;
                collider.isTrigger = true;

                contactPointDifference = collidedObject.position - transform.position;


                // The axe is pointed at the first contact; contacts below it flip the pitch by 180
                // before it is sent.
                axe.LookAt(collision.contacts[0].point);
                sendRotation = axe.localEulerAngles.x;
                if (collision.contacts[0].point.y < axe.position.y)
                {
                    sendRotation -= 180;
                }

                photonView.RPC("HitTarget", PhotonTargets.All, sendRotation);

                if (hitPlayer != null)
                {
                    // Layout: weapon index, zero, hit collider centre x and z, then axe x and z.
                    passInfo[0] = wp;
                    passInfo[1] = 0;
                    passInfo[2] = collision.collider.bounds.center.x;
                    passInfo[3] = collision.collider.bounds.center.z;
                    passInfo[4] = transform.position.x;
                    passInfo[5] = transform.position.z;
                    hitPlayer.ExplosionDamage(passInfo);
                }
            }
        }
    }

    [RPC]
    private void HitTarget(float xRotation)
    {
        impact = true;

        axe.localEulerAngles = new Vector3(xRotation, -180, 0);

        CancelInvoke();
        // Replaces the 7 s timer and swoosh repeat with a single 5 s deactivation.
        Invoke("Deactivate", 5f);

        audioSource.volume = 1.0f;
        audioSource.clip = hitAudio;
        audioSource.Play();
    }

    public void AssignPath(Vector2 path)
    {
        wp = (int)path.x;
    }

    private void PlaySwoshSound()
    {
        audioSource.Stop();
        audioSource.Play();
    }

    private void QuickDestroy()
    {
        photonView.RPC("QuickDestroyRPC", PhotonTargets.All);
    }

    [RPC]
    private void QuickDestroyRPC()
    {
        Deactivate();
    }
}
