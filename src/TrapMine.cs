/*
 * Runs a pooled, networked mine. Initialize shows it, takes its team from the object name and
 * blinks that team's flare each second; the owner raycasts down to settle it on the ground, while
 * other clients lerp to the streamed pose. It arms 1 s after placing. On the owner, an enemy
 * remote player entering the trigger, or TrapMineHP, calls DODetonation, which sends Detonate to
 * all clients; the owner then sends Explode 0.43 s later, spawning the explosion and calling
 * Deactivate, which resets the mine and clears its slot in the thrower's list.
 */
using UnityEngine;
using System.Collections;

public class TrapMine : Photon.MonoBehaviour
{
    public MeshRenderer mineBody;
    public MeshRenderer flareBlue;
    public MeshRenderer flareRed;
    public ExplosionDamage explosionPrefab;

    public AudioClip plantSound;
    public AudioClip triggerSound;

    [HideInInspector]
    public VariableHolder playerInstance;

    [HideInInspector]
    public GrenadeThrower gt;

    private float distance;
    [HideInInspector]
    public bool detonated;
    private Vector3 detonatePosition;
    private bool destroy;

    [HideInInspector]
    public float hp = 5f;

    public TrapMineHP mineHP;
    [HideInInspector]
    public int spawnIndex = -1;

    private RaycastHit hit;

    private Vector3 finalPosition = Vector3.zero;
    private Quaternion finalRotation = Quaternion.identity;

    private string teamName = string.Empty;

    private bool enteredTrigger;

    private bool locked = true;

    private float explosionRadius;

    private int wp;

    /// <summary>
    /// Every layer except 2 and 8; layer 2 is Unity's Ignore Raycast layer.
    /// </summary>
    private LayerMask layerMask = ~((1 << 2) | (1 << 8));

    public void Deactivate()
    {
        destroy = false;
        detonated = false;
        enteredTrigger = false;
        hp = 5f;

        mineBody.enabled = false;
        flareBlue.enabled = false;
        flareRed.enabled = false;

        finalPosition = Vector3.zero;
        finalRotation = Quaternion.identity;

        CancelInvoke();
        // Stopping by name works because TriggerDetonation is started by name in OnTriggerEnter.
        StopCoroutine("TriggerDetonation");

        Destroy(photonView);

        if (gt && spawnIndex > -1)
        {
            // Clears this mine's entry in the thrower's spawnedMines record.
            gt.spawnedMines[spawnIndex] = Vector4.zero;
        }

        gt = null;
        spawnIndex = -1;

        enabled = false;
        // Parks the inactive mine far outside the play area.
        transform.position = new Vector3(-3000, -3000, -3000);
    }

    public void Initialize(Vector3 pos, Quaternion rot)
    {
        transform.position = pos;
        transform.rotation = rot;
        photonView.ObservedComponents = new System.Collections.Generic.List<Component> { this };
        photonView.synchronization = ViewSynchronization.Unreliable;

        mineBody.enabled = true;
        flareBlue.enabled = false;
        flareRed.enabled = false;
        hp = 5f;

        destroy = false;
        detonated = false;
        locked = true;

        enteredTrigger = false;

        audio.clip = plantSound;
        audio.Play();

        // A name with both tags ends up BlueTeam; with neither, teamName stays as it was, so no
        // flare blinks.
        if (gameObject.name.Contains("RedTeam"))
        {
            teamName = "RedTeam";
        }

        if (gameObject.name.Contains("BlueTeam"))
        {
            teamName = "BlueTeam";
        }

        InvokeRepeating("FlareBlink", 0f, 1f);

        if (photonView.isMine)
        {
            mineHP.enabled = true;
            if (Physics.Raycast(transform.position, -Vector3.up, out hit, 500, layerMask))
            {
                finalRotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
                finalPosition = hit.point;
            }
            else
            {
                // With no ground within 500 units the mine sinks 100 units below where it was
                // placed.
                finalPosition = new Vector3(transform.position.x, transform.position.y - 100, transform.position.z);
            }
        }
        else
        {
            mineHP.enabled = false;
        }

        StartCoroutine(Unlock());
    }

    private IEnumerator Unlock()
    {
        yield return new WaitForSeconds(1f);

        locked = false;
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
        }
        else
        {
            finalPosition = (Vector3)stream.ReceiveNext();
            finalRotation = (Quaternion)stream.ReceiveNext();
        }
    }

    private void Update()
    {
        if (photonView.isMine)
        {
            if (detonated)
            {
                transform.Rotate(Vector3.up * Time.deltaTime * 700, Space.Self);
                // Once detonated, the owner spins it at 700 degrees per second while it rises 1.5
                // units.
                transform.localPosition = Vector3.Lerp(transform.localPosition, detonatePosition, Time.deltaTime * 4.5f);
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, finalPosition, Time.deltaTime * 6.5f);
                transform.rotation = Quaternion.Lerp(transform.rotation, finalRotation, Time.deltaTime * 6.5f);
            }
        }
        else
        {
            // A zero position means no pose has been received yet, so the mine is left where it
            // was placed.
            if (finalPosition != Vector3.zero)
            {
                transform.position = Vector3.Lerp(transform.position, finalPosition, Time.deltaTime * 8f);
                transform.rotation = Quaternion.Lerp(transform.rotation, finalRotation, Time.deltaTime * 8f);
            }
        }

        if (!destroy && !detonated)
        {
            // The mine removes itself when its owner or player is gone or the player has no team;
            // destroy stops this repeating each frame.
            if (photonView.owner == null || playerInstance == null || playerInstance.playerTeam == string.Empty)
            {
                Deactivate();
                destroy = true;
            }
        }
    }

    private void FlareBlink()
    {
        StartCoroutine(FlareBlinkDo());
    }

    private IEnumerator FlareBlinkDo()
    {
        if (teamName == "RedTeam")
        {
            flareRed.enabled = true;
            yield return new WaitForSeconds(0.05f);
            flareRed.enabled = false;
        }
        if (teamName == "BlueTeam")
        {
            flareBlue.enabled = true;
            yield return new WaitForSeconds(0.05f);
            flareBlue.enabled = false;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (photonView != null)
        {
            if (!enteredTrigger && photonView.isMine)
            {
                // Only the owner checks, and only tag Remote colliders whose team differs from the
                // mine's count.
                if (other.CompareTag("Remote") && other.GetComponent<PlayerLocationSync>().teamName != teamName)
                {
                    StartCoroutine("TriggerDetonation");
                }
            }
        }
    }

    private IEnumerator TriggerDetonation()
    {
        enteredTrigger = true;

        // A mine placed less than 1 s ago waits for Unlock before going off.
        while (locked)
        {
            yield return null;
        }

        DODetonation();
    }

    public void DODetonation()
    {
        if (photonView.isMine)
        {
            detonatePosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 1.5f, transform.localPosition.z);
            photonView.RPC("Detonate", PhotonTargets.All);
            // Set on the owner only; it stops the ground lerp and keeps TrapMineHP from detonating
            // again.
            detonated = true;
        }
    }

    [RPC]
    private void Detonate()
    {
        if (photonView.isMine)
        {
            // Only the owner schedules Explode, so it is sent to all clients once.
            StartCoroutine(DetonateRemote());
        }

        audio.clip = triggerSound;
        audio.Play();
    }

    private IEnumerator DetonateRemote()
    {
        yield return new WaitForSeconds(0.43f);
        photonView.RPC("Explode", PhotonTargets.All);
    }

    [RPC]
    private void Explode()
    {
        // The block flag is true on every client except the owner.
        explosionPrefab.BlockDamage(!photonView.isMine, wp, explosionRadius);
        StartCoroutine(explosionPrefab.Initialize(transform.position, Quaternion.identity));
        Deactivate();
    }

    public void AssignPath(Vector2 path)
    {
        // x carries the weapon index and y the explosion radius.
        wp = (int)path.x;
        explosionRadius = path.y;
    }
}
