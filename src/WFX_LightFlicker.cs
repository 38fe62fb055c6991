using UnityEngine;
using System.Collections;

[RequireComponent (typeof(Light))]
public class WFX_LightFlicker : MonoBehaviour
{
    public float time = 0.05f;
    float timer;

    void Start()
    {
        timer = time;
        StartCoroutine("Flicker");
    }

    /// <summary>
    /// Toggles the light each time the countdown runs out. Any overshoot is dropped, because the
    /// timer is reset to time rather than topped up by it.
    /// </summary>
    IEnumerator Flicker()
    {
        while (true)
        {
            light.enabled = !light.enabled;

            //We have to use while instead of WaitForSeconds to have smooth light
            do
            {
                timer -= Time.deltaTime;
                yield return null;
            }
            while (timer > 0);
            timer = time;
        }
    }
}
