/*
 * Each frame, eases this transform's local position toward aimPos while the root's SniperScope
 * reports aimed, and back toward its starting local position otherwise.
 */
using System;
using UnityEngine;

[Serializable]
public class AimDownSights : MonoBehaviour
{
    public Vector3 aimPos;

    private Vector3 defaultPos;

    private SniperScope ss;

    public AimDownSights()
    {
    }

    public virtual void Awake()
    {
        ss = transform.root.GetComponent<SniperScope>();
        // Captured once in Awake, so the rest pose is whatever the local position was at load.
        defaultPos = transform.localPosition;
    }

    public virtual void Update()
    {
        if (ss.aimed)
            transform.localPosition = Vector3.Lerp(transform.localPosition, aimPos, Time.deltaTime * 14f);
        else
            transform.localPosition = Vector3.Lerp(transform.localPosition, defaultPos, Time.deltaTime * 14f);
    }

    public virtual void Main()
    {
    }
}
