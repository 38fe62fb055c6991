/*
 * Represents one pooled pickup that can show any of several item models. Initialize picks the
 * model from the item name and starts a timer. Pickup is allowed after 0.5 s, the body freezes 5 s
 * later, and the item is removed after 45 s more. Players who touch it are passed to
 * PickNewWeapon.
 */
using UnityEngine;
using System.Collections;

public class PickItem : MonoBehaviour
{
	public bool isActive;
	public GameObject[] itemList;

	public int activeItem = -1;
	public string identificator = string.Empty;
	private PickNewWeapon ourPlayer;
	private bool canPick = false;

	public void Deactivate()
	{
		rigidbody.isKinematic = true;
		collider.enabled = false;
		
		for(int i = 0; i < itemList.Length; i++)
		{
				if(itemList[i].activeSelf)
				{
					itemList[i].SetActive(false);
				}
		}

		activeItem = -1;
		isActive = false;
		canPick = false;
		identificator = string.Empty;
		// The object is parked at a distant fixed point rather than destroyed, so it can be
		// reused.
		transform.position = new Vector3(-1500, -1500, -1500);
	}
	
	public void Initialize(Vector3 pos, Quaternion rot, string itemName)
	{
		if(activeItem > -1)
		{
			itemList[activeItem].SetActive(false);
			activeItem = -1;
		}
		
		for(int i = 0; i < itemList.Length; i++)
		{
			// The loop does not stop at a match, so the last model whose name appears in itemName
			// wins.
			if(itemName.Contains(itemList[i].name))
			{
				 activeItem = i;
			}
		}
		
		if(activeItem > -1)
		{
			transform.position = pos;
			transform.rotation = rot;
			itemList[activeItem].SetActive(true);
			name = itemName;
			// The identificator is the fourth '§' field; for example, "A§B§C§D" gives "D".
			identificator = itemName.Split('§')[3];
			StopAllCoroutines();
			StartCoroutine(SheduledDeactivate());
		}
		else
		{
			identificator = string.Empty;
		}
	}
	
	private IEnumerator SheduledDeactivate()
	{
		isActive = true;
		collider.enabled = true;
		rigidbody.isKinematic = false;
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		canPick = false;
		yield return new WaitForSeconds(0.5f);
		canPick = true;
		yield return new WaitForSeconds(5.0f);
		rigidbody.isKinematic = true;
		yield return new WaitForSeconds(45.0f);
		QuickDeactivate();
	}
	
	private void OnTriggerEnter(Collider other)
	{
		if (canPick && other.CompareTag ("Player"))
		{
			if(!ourPlayer)
			{
				// The lookup is cached, so later triggers reuse the first player component found.
				ourPlayer = other.transform.GetComponent<PickNewWeapon>();
			}
			
			if(ourPlayer)
			ourPlayer.AssignWeapon(this);
		}
	}

	public void QuickDeactivate()
	{
		if(activeItem > -1)
		{
			StopAllCoroutines();
			isActive = false;
			rigidbody.isKinematic = true;
			collider.enabled = false;
			itemList[activeItem].SetActive(false);

			activeItem = -1;
			transform.position = new Vector3(-1500, -1500, -1500);
		}
	}
}
