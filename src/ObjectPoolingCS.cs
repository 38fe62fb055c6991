using UnityEngine;
using System.Collections;

/// <summary>
/// Pools of the thrown extra items (grenade, mine, axe) and of the dropped-weapon pickups, built the
/// way ObjectPooling builds its pools: each array holds only the template at index 0 until Start
/// replaces it with poolAmount parked clones. The Get methods hand the clones out round-robin, the
/// oldest first once all are in use, and null until the pools are built.
/// </summary>
public class ObjectPoolingCS : MonoBehaviour
{
	// The largest room (20 players, ConnectMenu.playerLimits) with 3 extra items each.
	private int poolAmount = 60;
	private Vector3 parkPosition = new Vector3(-3000, -3000, -3000);

	public Grenade[] grenades;
	public TrapMine[] mines;
	public Tomahawk[] tomahawks;
	public PickItem[] items;

	private int grenadeIndex, mineIndex, tomahawkIndex, itemIndex;
	private bool doneSpawn = false;

	private IEnumerator Start()
	{
		grenades = Build(grenades[0]);
		// Disabled until GrenadeThrower enables one for a throw.
		for (int i = 0; i < poolAmount; i++)
			grenades[i].enabled = false;
		yield return new WaitForSeconds(0.25f);

		mines = Build(mines[0]);
		for (int i = 0; i < poolAmount; i++)
			mines[i].enabled = false;
		yield return new WaitForSeconds(0.25f);

		tomahawks = Build(tomahawks[0]);
		for (int i = 0; i < poolAmount; i++)
			tomahawks[i].enabled = false;
		yield return new WaitForSeconds(0.25f);

		items = Build(items[0]);
		for (int i = 0; i < poolAmount; i++)
			items[i].Deactivate();

		doneSpawn = true;
	}

	private T[] Build<T>(T template) where T : Component
	{
		T[] pool = new T[poolAmount];
		for (int i = 0; i < poolAmount; i++)
		{
			pool[i] = (T)Instantiate(template, parkPosition, Quaternion.identity);
			pool[i].transform.parent = transform;
		}
		return pool;
	}

	private T Next<T>(T[] pool, ref int index) where T : Component
	{
		if (!doneSpawn)
			return null;
		index = (index + 1) % pool.Length;
		return pool[index];
	}

	public Grenade GetGrenade()
	{
		return Next(grenades, ref grenadeIndex);
	}

	public TrapMine GetMine()
	{
		return Next(mines, ref mineIndex);
	}

	public Tomahawk GetTomahawk()
	{
		return Next(tomahawks, ref tomahawkIndex);
	}

	public PickItem GetWeaponItem()
	{
		return Next(items, ref itemIndex);
	}
}
