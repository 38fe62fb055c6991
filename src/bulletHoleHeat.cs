/// <summary>
/// Fades a bullet hole's tint from startColor to endColor while its alpha falls from 1 toward 0,
/// then destroys the object. Start picks a random lifetime up to the life value and fixes the end
/// time. FixedUpdate scales the colour blend by the fraction of that lifetime that has passed.
/// </summary>
[System.Serializable]
public class bulletHoleHeat : UnityEngine.MonoBehaviour
{
    public float life = 1;

    public UnityEngine.Color startColor = default(UnityEngine.Color);

    public UnityEngine.Color endColor = default(UnityEngine.Color);

    private float startTime = 0;

    private float destroyTime = 0;

    public void Start()
    {
        // The lifetime becomes a random fraction of the inspector value, e.g. life 1 with
        // Random.value 0.5 gives 0.5 seconds.
        life = UnityEngine.Random.value * life;
        startTime = UnityEngine.Time.time;
        destroyTime = UnityEngine.Time.time + life;
    }

    public void FixedUpdate()
    {
        if (!(UnityEngine.Time.time <= destroyTime)) UnityEngine.Object.Destroy(this.gameObject);
        float progress = UnityEngine.Time.time - startTime;
        // Example: with life 0.5, a tick 0.25 seconds after Start gives percent 0.5, so the tint
        // is halfway between the colours and alpha is 0.5.
        float percent = progress / life;
        UnityEngine.Color thisColor = this.renderer.material.GetColor("_TintColor");
        thisColor = UnityEngine.Color.Lerp(startColor, endColor, percent);
        thisColor.a = UnityEngine.Mathf.Lerp(1, 0, percent);
        this.renderer.material.SetColor("_TintColor", thisColor);
    }
}
