/*
 * A short-lived flame that checks a fixed ray against layer 8 only. For a flame that is not
 * remote, it sends each object tagged "Remote" that it hits a FlameThrowerDamage message with a
 * six-float payload, and in either case it then destroys itself. The ray is set once in Start from
 * the spawn pose, so later movement does not move the check.
 */
using System;
using UnityEngine;

[Serializable]
public class FlameDamage : MonoBehaviour
{
    public float life;

    [HideInInspector]
    public GameObject character;

    [HideInInspector]
    public Transform cameraT;

    [HideInInspector]
    public Transform aimObject;

    private Vector3 finalPos;

    [HideInInspector]
    public bool isRemote;

    public Ray ray;

    public RaycastHit hit;

    [HideInInspector]
    public Vector3 playerPos;

    [HideInInspector]
    public int wp;

    public FlameDamage() => life = 0.5f;

    public virtual void Start()
    {
        Destroy(gameObject, life);
        ray.origin = transform.position;
        ray.direction = transform.forward;
    }

    public virtual void FixedUpdate()
    {
        // Payload order: wp, the constant 3, hit x, hit z, then the player's x and z. The hit
        // slots stay 0 until a hit fills them.
        float[] data = new float[6] { wp, 3, 0, 0, playerPos.x, playerPos.z };
        int layerMask = 1 << 8;

        if (Physics.SphereCast(ray, 1f, out hit, 10f, layerMask) && hit.transform.tag == "Remote")
        {
            if (!isRemote)
            {
                data[2] = hit.point.x;
                data[3] = hit.point.z;
                hit.transform.SendMessageUpwards("FlameThrowerDamage", data, SendMessageOptions.DontRequireReceiver);
            }

            Destroy(gameObject);
        }
        else if (Physics.Raycast(ray, out hit, 10f, layerMask) && hit.transform.tag == "Remote" && hit.collider.isTrigger)
        {
            if (!isRemote)
            {
                data[2] = hit.point.x;
                data[3] = hit.point.z;
                hit.transform.SendMessageUpwards("FlameThrowerDamage", data, SendMessageOptions.DontRequireReceiver);
            }

            Destroy(gameObject);
        }
    }

    public virtual void Main()
    {
    }
}
