/// <summary>
/// Shows a short-lived muzzle flash that faces the main camera, turned about its facing axis by a
/// fixed random quarter-turn. It is destroyed after a random lifetime of 0.01 to 0.02 seconds by
/// default.
/// </summary>
[System.Serializable]
public class muzzleFlash : UnityEngine.MonoBehaviour
{

	public float minLife;

	public float maxLife;

	private float destroyTime;

	private float angle;

	public muzzleFlash() 
	{
		minLife = 0.01f;
		maxLife = 0.02f;
	}

	public void Start()
	{
		destroyTime = UnityEngine.Time.time + UnityEngine.Random.Range(minLife, maxLife);
		// The integer Range excludes 3, so the angle is 0, 90 or 180 degrees.
		angle = 90 * UnityEngine.Mathf.Round(((float)UnityEngine.Random.Range(0, 3)));
	}

	public void Update()
	{
		if (!(UnityEngine.Time.time <= destroyTime)) UnityEngine.Object.Destroy(this.gameObject);
		if (UnityEngine.Camera.main) this.transform.LookAt(UnityEngine.Camera.main.transform.position);
		UnityEngine.Quaternion _localRotation = this.transform.localRotation;
        UnityEngine.Vector3 _eulerAngles = _localRotation.eulerAngles;
        // LookAt resets the rotation each frame, so the offset is applied once per frame. Without
        // a main camera, it adds up from frame to frame.
        _eulerAngles.z = this.transform.localRotation.eulerAngles.z + angle;
        _localRotation.eulerAngles = _eulerAngles;
        this.transform.localRotation = _localRotation;
    }
}
