/*
 * Orbit camera around target. LateUpdate turns mouse movement into yaw x and pitch y and scroll
 * into distance, eases rotation and distance, and places the transform dist behind target along
 * its rotation. FixedUpdate linecasts from target to the camera and stores how far the first child
 * must move forward to clear an obstruction, which LateUpdate then applies. With enableHelper set,
 * input is read only while it is active, the range narrows to 2.5–5 and the look point is raised
 * by 1. Sensitivity and inversion come from the names of the "MouseSensitivity"-tagged object and
 * its first child.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class TPSMouseOrbit : MonoBehaviour
{
    public Transform target;

    public float distance;

    public int xSpeed;

    public float ySpeed;
    public float distSpeed;

    public float yMinLimit;

    public float yMaxLimit;

    public float distMinLimit;

    public float distMaxLimit;

    public float orbitDamping;

    public float distDamping;

    public GameObject enableHelper;

    private float x;

    private float y;

    private float dist;

    private GameObject MouseSensitivity;

    private GameObject InvertedAim;

    private Transform cameraChild;

    private float distanceNEW;

    private string prevSensitivity;

    private float ourSensitivity;

    public bool invertedAim;

    private float iv;

    private RaycastHit hit;

    private int layerMask;

    public TPSMouseOrbit()
    {
        distance = 10f;
        xSpeed = 5;
        ySpeed = 2.5f;
        distSpeed = 10f;
        yMinLimit = -20f;
        yMaxLimit = 80f;
        distMinLimit = 5f;
        distMaxLimit = 50f;
        orbitDamping = 4f;
        distDamping = 4f;
        // Start resets this when enableHelper is assigned.
        dist = distance;
        iv = 1f;
        layerMask = -5381;
    }

    public virtual void Start()
    {
        Vector3 vector = transform.eulerAngles;
        x = vector.y;
        y = vector.x;

        // Keeps physics from turning the body, so only this script sets rotation.
        if (rigidbody)
            rigidbody.freezeRotation = true;

        MouseSensitivity = GameObject.FindWithTag("MouseSensitivity");
        InvertedAim = MouseSensitivity.transform.GetChild(0).gameObject;

        if (transform.childCount > 0)
            cameraChild = transform.GetChild(0);

        if (enableHelper)
        {
            distMinLimit = 2.5f;
            distMaxLimit = 5f;
            distance = distMinLimit;
            dist = distance;
            distanceNEW = distMinLimit;
        }
    }

    public virtual void LateUpdate()
    {
        if (!target)
            return;
        
        if (invertedAim)
            iv = -1f;
        else
            iv = 1f;

        if (!enableHelper || enableHelper.activeSelf)
        {
            x += Input.GetAxis("Mouse X") * xSpeed;
            y -= Input.GetAxis("Mouse Y") * ySpeed * iv;
            distance -= Input.GetAxis("Mouse ScrollWheel") * distSpeed;
        }

        y = ClampAngle(y, yMinLimit, yMaxLimit);
        distance = Mathf.Clamp(distance, distMinLimit, distMaxLimit);
        // dist closes a distDamping*deltaTime fraction of the gap each frame.
        dist = Mathf.Lerp(dist, distance, distDamping * Time.deltaTime);

        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(y, x, 0f), Time.deltaTime * orbitDamping);

        if (!enableHelper)
            transform.position = transform.rotation * new Vector3(0f, 0f, -dist) + target.position;
        else
            transform.position = transform.rotation * new Vector3(0f, 0f, -dist) + new Vector3(target.position.x, target.position.y + 1f, target.position.z);

        if (cameraChild)
            cameraChild.localPosition = new Vector3(0f, 0f, distanceNEW);

        if (InvertedAim.name == "True")
            invertedAim = true;
        else
            invertedAim = false;

        if (prevSensitivity != MouseSensitivity.name)
        {
            ourSensitivity = UnityBuiltins.parseFloat(MouseSensitivity.name);
            prevSensitivity = MouseSensitivity.name;

            // The cast truncates, so a setting of 2.7 gives xSpeed 2 while ySpeed keeps 2.7.
            xSpeed = (int)ourSensitivity;
            ySpeed = ourSensitivity;
        }
    }

    public virtual void FixedUpdate()
    {
        if (target && cameraChild)
            if (Physics.Linecast(target.position, transform.position, out hit, layerMask))
                distanceNEW = distance - hit.distance + 0.5f;
            else
                distanceNEW = 0f;
    }

    /// <summary>
    /// Wraps by whole turns: max is raised until it is at least min, then a is wrapped below max
    /// and above min. If a is still above max, the nearer limit around the circle is returned. For
    /// limits -20 and 80, 85 gives 55 &lt; 180, so 80, and 250 gives 220, so -20.
    /// </summary>
    public virtual float ClampAngle(float a, float min, float max)
    {
        for (; max < min; max += 360f)
        {
        }

        for (; a > max; a -= 360f)
        {
        }

        for (; a < min; a += 360f)
        {
        }

        if (a <= max)
        {
            return a;
        }
        else if (a - (max + min) * 0.5f >= 180f)
        {
            return min;
        }
        else
        {
            return max;
        }
    }

    public virtual void AssignTarget(Transform targ) => target = targ;

    /// <summary>
    /// Clearing freezes the camera where it is until a new target is assigned.
    /// </summary>
    public virtual void ClearTarget() => target = null;

    public virtual void Main()
    {
    }
}
