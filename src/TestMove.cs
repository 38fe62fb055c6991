/*
 * Records the orbiting target's position every 0.1 s while it moves, keeping the newest 5 samples,
 * and moves this object toward the newest sample at a pace taken from the samples. If it falls too
 * far behind, it snaps back to the oldest sample.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestMove : MonoBehaviour
{
    private float updateRate = 0.1f;
    private float nextUpdateTime;
    public List<Points> points;
    Vector3 lastPosition = Vector3.zero;
    public Transform target;
    private Vector3 nextPos;

    public float totalTime;
    public float previousTime;
    public float timeDifference;

    public float speed;
    bool wasMoving = false;

    public float d;
    public int currentPoint;
    public float mediumSpeed;

    bool startReplay = true;

    private void Update()
    {
        target.RotateAround(Vector3.zero, Vector3.up, 20 * Time.deltaTime);

        if (speed < 0.01f)
        {
            if (wasMoving)
            {
                wasMoving = false;
            }
        }
        else
        {
            // When the schedule lags by more than one interval, as after a pause, it is reset to
            // just before this frame, so the loop below adds one sample rather than a burst.
            if ((Time.time - updateRate) > nextUpdateTime)
                nextUpdateTime = Time.time - Time.deltaTime;

            while (nextUpdateTime < Time.time)
            {
                nextUpdateTime += updateRate;                

                points.Add(new Points(target.position, totalTime));

                if (points.Count > 5)
                {
                    points.RemoveAt(0);
                }
            }
        }

        totalTime += Time.deltaTime;

        if (startReplay && points.Count > 2)
        {
            // This is seconds per unit, not speed: samples 0.4 s apart spanning 2 units give 0.2,
            // so Time.deltaTime / 0.2 moves 5 units per second.
            mediumSpeed = (points[points.Count - 1].timestamp - points[0].timestamp) / Vector3.Distance(points[points.Count - 1].pos, points[0].pos);

            d = Vector3.Distance(transform.position, points[points.Count - 1].pos);
            // Beyond 5% past the whole sampled span from the newest point, it jumps back to the
            // oldest point.
            if (d > (Vector3.Distance(points[points.Count - 1].pos, points[0].pos) * 1.05f))
            {
                transform.position = points[0].pos;                
            }

            transform.position = Vector3.MoveTowards(transform.position, points[points.Count - 1].pos, Time.deltaTime / mediumSpeed);
        }
    }

    void FixedUpdate()
    {
        // Measured per physics step, so the 0.01 threshold in Update is distance per FixedUpdate.
        speed = (target.position - lastPosition).magnitude;
        lastPosition = target.position;
    }

    [System.Serializable]
    public class Points
    {
        public Vector3 pos;
        public float timestamp;

        public Points(Vector3 p, float t)
        {
            pos = p;
            timestamp = t;
        }
    }
}
