/// <summary>
/// Shows one muzzle flash mesh for a moment at a random roll and size. Setup hides the mesh and
/// records its original scale once. Each Fire coroutine then shows it briefly and hides it again.
/// </summary>
[System.Serializable]
public class muzzleFlashGenerator : UnityEngine.MonoBehaviour
{

	public UnityEngine.MeshRenderer muzzleFlash;

	private float nextMuzzleFlashTime = 0;

	private UnityEngine.Vector3 defaultScale = default(UnityEngine.Vector3);

	private bool setupDone = false;

	public void Setup()
	{
		this.muzzleFlash.enabled = false;
		if (!(setupDone))
		{
			defaultScale = this.muzzleFlash.transform.localScale;
			setupDone = true;
		}
	}

	public System.Collections.IEnumerator Fire()
	{
		this.muzzleFlash.enabled = true;
		// The integer Range excludes its maximum, so the roll is 0 to 358 degrees.
		int z = UnityEngine.Random.Range(0, 359);
		UnityEngine.Vector3 eulerAngles = this.muzzleFlash.transform.localEulerAngles;
		eulerAngles.z = z;
		this.muzzleFlash.transform.localEulerAngles = eulerAngles;
		float randomScale = UnityEngine.Random.Range(0.85f, 1.5f);
		// Fire scales from defaultScale, which stays zero until Setup has run.
		this.muzzleFlash.transform.localScale = new UnityEngine.Vector3(defaultScale.x * randomScale, defaultScale.y * randomScale, defaultScale.z * randomScale);
		// The flash stays visible for 0.01 to 0.05 seconds before it is hidden again.
		yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.05f));
		this.muzzleFlash.enabled = false;
	}

}
