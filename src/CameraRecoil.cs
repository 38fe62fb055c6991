using System;
using UnityEngine;

/// <summary>
/// Pitch recoil that eases toward a kick target while the target itself decays to zero.
/// </summary>
[Serializable]
public class CameraRecoil : MonoBehaviour
{
    private Vector3 ang0;

    private float targetX;

    private Vector3 ang;

    public CameraRecoil() => ang = Vector3.zero;

    public virtual void Start() => ang0 = transform.localEulerAngles;

    public virtual void Recoil(float amount)
    {
        targetX += amount;
        print("WTF!!!!!");
    }

    public virtual void Update()
    {
        ang.x = Mathf.Lerp(ang.x, targetX, 5f * Time.deltaTime);
        // Only the pitch is offset, so yaw always stays at that of the start angle.
        transform.localEulerAngles = ang0 - new Vector3(ang.x, 0f, 0f);
        targetX = Mathf.Lerp(targetX, 0f, 5f * Time.deltaTime);
    }

    public virtual void Main()
    {
    }
}
