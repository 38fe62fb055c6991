/*
 * Places a chase camera behind a moving target and widens its field of view with a car's speed.
 * Update drives the field of view from the car rigidbody's velocity, while LateUpdate, which runs
 * after every Update that frame, sets the camera's position and aim. The camera yaws toward the
 * heading of the target's smoothed horizontal motion, or toward the target's own yaw when
 * followVelocity is off, and eases its height separately. Setting reset reseeds the tracked
 * position, heading and velocity.
 */
using System;
using UnityEngine;

[Serializable]
public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    public GameObject car;
    public float distance;
    public float height;
    public float targetHeightRatio;
    public float heightDamping;
    public float rotationDamping;
    public bool followVelocity;
    public float velocityDamping;

    private Vector3 lastPos;
    private Vector3 currentVelocity;
    private float wantedRotationAngle;
    [HideInInspector] public bool reset;

    public SmoothFollow()
    {
        distance = 10f;
        height = 5f;
        targetHeightRatio = 0.5f;
        heightDamping = 2f;
        rotationDamping = 3f;
        followVelocity = true;
        velocityDamping = 5f;
        lastPos = Vector3.zero;
        currentVelocity = Vector3.zero;
        reset = true;
    }

    public virtual void EnableYourself(bool enable)
    {
        enabled = enable;
    }

    public virtual void Update()
    {
        //Speed To FoV (Anim-Cam)
        float localVelocity = new Vector2(Vector3.Dot(car.rigidbody.velocity, transform.forward), Vector3.Dot(car.rigidbody.velocity, transform.right)).magnitude;
        // 10 m/s becomes 36 km/h, which gives a target FoV of 60 + 3.6 = 63.6 degrees.
        float speedAsKmh = localVelocity * 3.6f;
        if (speedAsKmh > 0)
        {
            // The FoV follows speed only below 130 km/h, where the target would reach 73; above
            // that speed it holds its last value.
            if (60 + speedAsKmh / 10 < 73)
                camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, 60 + speedAsKmh / 10, Time.deltaTime * 20);
        }
        else
            camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, 60, Time.deltaTime * 20);
    }

    public virtual void LateUpdate()
    {
        if (!target)
            return;

        if (reset)
        {
            lastPos = target.position;
            wantedRotationAngle = target.eulerAngles.y;
            currentVelocity = target.forward * 2;
            reset = false;
        }

        Vector3 tempVelocity = (target.position - lastPos) / Time.deltaTime;
        tempVelocity.y = 0;
        // Below 1 m/s the heading is kept, so jitter from a stopped target cannot swing the
        // camera.
        if (tempVelocity.magnitude > 1f)
        {
            currentVelocity = Vector3.Lerp(currentVelocity, tempVelocity, velocityDamping * Time.deltaTime);

            // Atan2(x, z) makes +z zero degrees, so a smoothed velocity of (1, 0, 1) gives a
            // heading of 45.
            wantedRotationAngle = Mathf.Atan2(currentVelocity.x, currentVelocity.z) * Mathf.Rad2Deg;
        }
        lastPos = target.position;
        if (!followVelocity)
            wantedRotationAngle = target.transform.eulerAngles.y;
        float wantedHeight = target.position.y + height;

        var currentRotationAngle = transform.eulerAngles.y;
        var currentHeight = transform.position.y;

        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        var currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        transform.position = target.position;
        transform.position -= currentRotation * Vector3.forward * distance;

        Vector3 heightPosition = transform.position;
        heightPosition.y = currentHeight;
        transform.position = heightPosition;
        //Looking at target
        Vector3 position;
        if (target.rigidbody)
        {
            // Dividing by local scale offsets the scale that TransformPoint applies.
            position = Vector3.Scale(target.rigidbody.centerOfMass,
        new Vector3(1 / target.transform.localScale.x, 1 / target.transform.localScale.y, 1 / target.transform.localScale.z));
            position = target.transform.TransformPoint(position);
            // The aim point sits height times targetHeightRatio above that point, which is 2.5
            // units with the defaults.
            transform.LookAt(position + Vector3.up * height * targetHeightRatio);
        }
        else
            transform.LookAt(target.position + Vector3.up * height * targetHeightRatio);
    }
}
