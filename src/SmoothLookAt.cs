/*
 * Flies a camera by the "Sideways", "Upwards" and "Forwards" input axes while it turns to face a
 * target and zooms with the mouse wheel. m_Pos holds the input-driven goal position, and the
 * transform is eased toward it in each LateUpdate. Start caches the Camera and its FoV, and
 * OnDisable puts that saved FoV back.
 */
using System;
using UnityEngine;

[Serializable]
public class SmoothLookAt : MonoBehaviour
{
    public Transform target;
    public float damping;
    public float minFov;
    public float maxFov;
    public float fovSensitivity;
    public float fovDamping;
    public float moveSpeed;
    public float moveDamping;

    private Vector3 m_Pos;
    private float m_fov;
    private float m_savedFov;
    private Camera m_Camera;

    public SmoothLookAt()
    {
        damping = 6f;
        minFov = 10f;
        maxFov = 60f;
        fovSensitivity = 20f;
        fovDamping = 4f;
        moveSpeed = 2f;
        moveDamping = 5f;
    }

    public virtual void Start()
    {
        m_Pos = transform.position;
        m_Camera = GetComponent(typeof(Camera)) as Camera;
        if (m_Camera)
        {
            m_fov = m_Camera.fieldOfView;
            m_savedFov = m_Camera.fieldOfView;
        }
        if (rigidbody)
            rigidbody.freezeRotation = true;
    }

    public virtual void OnEnable()
    {
        m_Pos = transform.position;
        // On the first enable this runs before Start, so m_Camera is still unset and the guard
        // skips it.
        if (m_Camera)
            m_fov = m_Camera.fieldOfView;
    }

    public virtual void OnDisable()
    {
        if (m_Camera)
            m_Camera.fieldOfView = m_savedFov;
    }

    public virtual void LateUpdate()
    {
        if (!target)
            return;

        Vector3 goal;
        // The camera aims at the rigidbody's world center of mass when there is one, and otherwise
        // at the pivot.
        if (target.rigidbody)
            goal = target.rigidbody.worldCenterOfMass;
        else
            goal = target.position;

        float flyspeed = moveSpeed * Time.deltaTime;
        
        m_Pos += Input.GetAxis("Sideways") * transform.right * flyspeed;
        m_Pos += Input.GetAxis("Upwards") * transform.up * flyspeed;
        // Forward input uses the flattened forward vector, so moving ahead never changes height.
        m_Pos += Input.GetAxis("Forwards") * new Vector3(transform.forward.x, 0, transform.forward.z).normalized * flyspeed;
        transform.position = Vector3.Lerp(transform.position, m_Pos, moveDamping * Time.deltaTime);

        Quaternion rotation = Quaternion.LookRotation(goal - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);

        if (m_Camera)
        {
            // Scrolling up lowers the FoV to zoom in: 0.1 of scroll times 20 takes off 2 degrees,
            // and the result is then clamped to 10–60 with the defaults.
            m_fov = m_fov - Input.GetAxis("Mouse ScrollWheel") * fovSensitivity;
            m_fov = Mathf.Clamp(m_fov, minFov, maxFov);
            m_Camera.fieldOfView = Mathf.Lerp(m_Camera.fieldOfView, m_fov, fovDamping * Time.deltaTime);
        }
    }
}
