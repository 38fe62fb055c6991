/*
 * Removes the wreck's GameObject ten seconds after it starts.
 */
using UnityEngine;

public class DestroyedVehicle : MonoBehaviour
{

	public Rigidbody body;
	public ExplosionDamage explosion;

	void Start ()
	{
		Destroy(gameObject,10);
	}

}
