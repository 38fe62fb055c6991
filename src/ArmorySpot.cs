/*
 * Shows and hides an energy wall that grows and spins while nuke mode is on, and shows an
 * on-screen icon for this spot. It also tracks a player who entered the trigger and clears the buy
 * menu's `blockDisplay` while that player stays eligible. `OnTriggerEnter` sets `ourPlayer` and
 * `vh`, and `FixedUpdate` checks them every physics step and drops them once the player no longer
 * qualifies.
 */
using UnityEngine;

public class ArmorySpot : MonoBehaviour
{
	public Transform armoryIcon;

	public Transform positionDisplay;

	public GameObject energyWall;

	public Transform ourPlayer;

	public VariableHolder vh;

	public float distanceToSpot;

	[HideInInspector]
	public BuyMenu bm;

	private Camera mainCamera;

	private Vector3 thisPos;

	private void Start()
	{
		// `FixedUpdate` reads `bm.rmm` on every step, so the object tagged "Network" must exist
		// when `Start` runs.
		bm = GameObject.FindWithTag("Network").GetComponent<BuyMenu>();
		energyWall.layer = 12;
		// The position is cached once, so the distance check assumes the spot never moves.
		thisPos = base.transform.position;
	}

	private void FixedUpdate()
	{
		if (bm.rmm.nukeMode)
		{
			if (!energyWall.activeSelf)
			{
				energyWall.SetActive(true);
			}
			// The wall eases toward scale 10 at a rate of deltaTime*3. The reset to scale 1 below
			// makes the next activation grow from small again.
			energyWall.transform.localScale = Vector3.Lerp(energyWall.transform.localScale, new Vector3(10f, 10f, 10f), Time.deltaTime * 3f);
			energyWall.transform.Rotate(Vector3.up * Time.deltaTime * 5f);
		}
		else if (energyWall.activeSelf)
		{
			energyWall.SetActive(false);
			energyWall.transform.localScale = new Vector3(1f, 1f, 1f);
		}
		if (ourPlayer && vh)
		{
			distanceToSpot = Vector3.Distance(ourPlayer.position, thisPos);
			bm.blockDisplay = false;
			// The player is dropped if they have no team, have been parented to another object, or
			// are farther than 5.5 units away. `blockDisplay` then stays true until a new trigger
			// entry.
			if (vh.playerTeam == string.Empty || ourPlayer.parent != null || distanceToSpot > 5.5)
			{
				ourPlayer = null;
				vh = null;
				bm.blockDisplay = true;
			}
		}
		// A missing or inactive camera is replaced with `Camera.main`, and no icon is drawn on
		// that step.
		if (!mainCamera || !mainCamera.gameObject.activeInHierarchy)
		{
			if (Camera.main)
			{
				mainCamera = Camera.main;
			}
		}
		else
		{
			DrawIcon();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			ourPlayer = other.transform;
			vh = other.GetComponent<VariableHolder>();
		}
	}

	private void DrawIcon()
	{
		Vector3 vector = mainCamera.WorldToViewportPoint(positionDisplay.position);
		// A positive z means the point is in front of the camera. The icon then receives viewport
		// x and y in the 0..1 range.
		if (vector.z > 0f)
		{
			armoryIcon.position = new Vector3(vector.x, vector.y);
			if (!armoryIcon.gameObject.activeSelf)
			{
				armoryIcon.gameObject.SetActive(true);
			}
		}
		else if (armoryIcon.gameObject.activeSelf)
		{
			armoryIcon.gameObject.SetActive(false);
		}
	}
}
