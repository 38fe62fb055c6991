/*
 * An empty component with no fields or behaviour of its own.
 */
using System;
using UnityEngine;

[Serializable]
public class CookieCutte_BackUp : MonoBehaviour
{
    public CookieCutte_BackUp()
    {
    }

    public virtual void Main()
    {
    }
}
