/*
 * Mouse look for a third-person rig. Each Update rotates the transform on the axes chosen by axes,
 * clamping pitch to minimumY..maximumY, then refreshes sensitivity and inversion. Unless
 * readSensitivity is set, these come from the "MouseSensitivity"-tagged object, whose name holds
 * the value as text and whose first child's name reads "True" for inverted aim. Setup(false) looks
 * those objects up, so it has to run before Update reads them. Recoil pushes pitch up over several
 * frames through a coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class TPSMouseLook : MonoBehaviour
{
    public RotationAxes axes;

    public VariableHolder vh;

    public float sensitivity;

    public float aimSensitivity;

    [HideInInspector]
    public float sensitivityX;

    [HideInInspector]
    public float sensitivityY;

    private float minimumX;

    private float maximumX;

    public bool readSensitivity;

    public bool isGunner;

    public float minimumY;

    public float maximumY;

    /// <summary>
    /// Accumulated pitch in degrees. It is applied negated, so a positive value tilts the view up.
    /// </summary>
    [HideInInspector]
    public float rotationY;

    [HideInInspector]
    public Camera ourCamera;

    [HideInInspector]
    public float currentSensitivity;

    private GameObject MouseSensitivity;

    private GameObject InvertedAim;

    private Transform player;

    private string prevSensitivity;

    /// <summary>
    /// Cached parse of the settings object's name, refreshed only when that name changes.
    /// </summary>
    private float ourSensitivity;

    public bool invertedAim;

    private float iv;

    [HideInInspector]
    public float recoilApplied;

    public TPSMouseLook()
    {
        axes = RotationAxes.MouseXAndY;
        sensitivity = 4f;
        aimSensitivity = 2f;
        sensitivityX = 15f;
        sensitivityY = 15f;
        minimumX = -360f;
        maximumX = 360f;
        minimumY = -80f;
        maximumY = 80f;
        iv = 1f;
    }

    /// <summary>
    /// With false it also clears inversion, finds the settings objects, sets pitch limits and
    /// shares the camera with the root's TPSMouseLook. In either case it zeroes pitch and applies
    /// it while keeping yaw.
    /// </summary>
    public virtual void Setup(bool setup)
    {
        if (!setup)
        {
            invertedAim = false;
            
            if (!readSensitivity)
            {
                MouseSensitivity = GameObject.FindWithTag("MouseSensitivity");
                InvertedAim = MouseSensitivity.transform.GetChild(0).gameObject;
            }

            if (!isGunner)
            {
                minimumY = -80f;
                maximumY = 70f;
            }
            else
            {
                minimumY = -45f;
                maximumY = 70f;
            }

            if (camera != null)
            {
                ourCamera = camera;

                // When this component sits on the root itself, this is the same instance.
                if (transform.root.gameObject.GetComponent<TPSMouseLook>() != null)
                {
                    transform.root.gameObject.GetComponent<TPSMouseLook>().ourCamera = camera;
                }
            }

            player = transform.root;
        }

        rotationY = 0f;
        transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0f);
    }

    public virtual void Update()
    {
        if (invertedAim)
            iv = -1f;
        else
            iv = 1f;

        if (axes == RotationAxes.MouseXAndY)
        {
            // Yaw is read back from the current angles and is never clamped; only pitch is kept in
            // rotationY and clamped.
            float yaw = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;
            rotationY += Input.GetAxis("Mouse Y") * sensitivityY * iv;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
            transform.localEulerAngles = new Vector3(-this.rotationY, yaw, 0f);
        }
        else if (axes == RotationAxes.MouseX)
        {
            // A non-gunner under a "Car"-tagged parent gets no horizontal turning here.
            if (transform.parent && !isGunner && transform.parent.tag == "Car")
                return;
            transform.Rotate(0f, Input.GetAxis("Mouse X") * sensitivityX, 0f);
        }
        else
        {
            rotationY += Input.GetAxis("Mouse Y") * sensitivityY * iv;
            this.rotationY = Mathf.Clamp(this.rotationY, minimumY, maximumY);
            transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0f);
        }

        if (!readSensitivity)
        {
            if (vh)
            {
                if (vh.controlObjects.Scope)
                {
                    // While scoped, speed scales with field of view: FOV 30 with setting 3 gives
                    // 30*0.032*3/3 = 0.96, and settings above 3 count as 3. Without a camera the
                    // previous value stays.
                    if (ourCamera != null)
                        if (ourSensitivity <= 3)
                            sensitivity = ourCamera.fieldOfView * 0.032f * ourSensitivity / 3;
                        else
                            sensitivity = ourCamera.fieldOfView * 0.032f;
                }
                else
                    sensitivity = ourSensitivity;
            }
            else
                sensitivity = ourSensitivity;


            if (InvertedAim.name == "True")
                invertedAim = true;
            else
                invertedAim = false;
        }

        // Both axes use the same speed, which replaces the constructor's 15.
        currentSensitivity = sensitivity;
        sensitivityX = currentSensitivity;
        sensitivityY = currentSensitivity;

        // The new value is only used next frame, because sensitivity was already computed above.
        if (!readSensitivity && prevSensitivity != MouseSensitivity.name)
        {
            ourSensitivity = UnityBuiltins.parseFloat(MouseSensitivity.name);
            prevSensitivity = MouseSensitivity.name;
        }
    }

    public virtual void Recoil(float amount)
    {
        if (gameObject.activeInHierarchy)
        {
            // This stops every coroutine on this component, so a new kick restarts from zero and
            // the rest of the previous one is dropped.
            StopAllCoroutines();
            StartCoroutine(SmoothREcoil(amount));
        }
    }

    public virtual IEnumerator SmoothREcoil(float amount)
    {
        recoilApplied = 0f;

        while (recoilApplied < amount)
        {
            // Each frame adds deltaTime*8*amount, capped at what remains, so a kick lasts about
            // 1/8 s at any size. For example, 0.209 at 60 fps adds about 0.028 per frame over 8
            // frames. Update then clamps the result.
            float step = Mathf.Clamp(Time.deltaTime * 8f * amount, 0f, amount - recoilApplied);
            recoilApplied += step;
            rotationY += step;
            yield return null;
        }
    }

    public virtual void Main()
    {
    }
}
