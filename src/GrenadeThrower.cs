/*
 * Lets the local player throw a limited secondary item: a plasma grenade, trap mine or tomahawk.
 * Setup refills the count to 3. Once the view and its owner's team are known, DelayedSetup matches
 * the player's chosen item against the weapon list to get its stats. Update gates the Additional
 * input and ThrowItem paces throws by fire rate. ThrowItemBegin then sends SpawnOnNetwork to all
 * clients; each client fetches an object from pls.opcs, spends one charge and initializes the
 * object under the shared view ID. Trap mine positions are kept so they can be sent again to
 * players who join later.
 */
using UnityEngine;
using System.Collections;

public class GrenadeThrower : Photon.MonoBehaviour
{
	public Transform throwPosition;
	public VariableHolder vh;
	public AudioSource throwAudio;
	public MonoBehaviour gunSelector;
	
	[HideInInspector]
	public string count;
	[HideInInspector]
	public int additionalCount;
	[HideInInspector]
	public Vector4[] spawnedMines = new Vector4[3];
	
	[System.Serializable]
	public class AdditionalItem
	{
		public string itemName;
		public float waitBeforeSpawn;
		public float fireRate;

		public AdditionalItem(string itmn, float wbs)
		{
			itemName = itmn;
			waitBeforeSpawn = wbs;
			fireRate = 1.0f;
		}
	}
	
	private Collider[] allColliders; 
	private AdditionalItem[] items = new AdditionalItem[3];
	private int selectedItem;
	private float nextFireTime;
	private PlayerLocationSync pls;
	private float explosionRadius;
	private int wp, mineIndex;

	private void Setup(bool setup)
	{
		if(!setup)
		{
			pls = gameObject.GetComponent<PlayerLocationSync>();
			items[0] = new AdditionalItem("PlasmaGrenade", 0.1f);
			items[1] = new AdditionalItem("TrapMine", 0.14f);
			items[2] = new AdditionalItem("Tomahawk", 0.1f);
		}
		
		count = WM.UserScore.ConvertFromIntToString(3);
		additionalCount = 3;
		vh.specialIteams = additionalCount;
		vh.tn = 0;
		
		// -777 means no item is selected; ThrowItem and OnPhotonPlayerConnected do nothing until
		// DelayedSetup replaces it.
		selectedItem = -777;

		StopAllCoroutines();
		StartCoroutine(DelayedSetup());
	}
	
	private IEnumerator DelayedSetup()
	{
		// Waits frame by frame until the view has an ID and its owner has a TeamName property.
		while(photonView.viewID < 1 || photonView.owner == null || photonView.owner.customProperties["TeamName"] == null)
		{
			yield return null;
		}
		
		yield return new WaitForEndOfFrame();
		
		if(photonView.isMine)
		{
			for(int i = 0; i < items.Length; i++)
			{
				if(items[i].itemName == pls.amm.selectedAdditional.name)
				{
					selectedItem = i;
				}
			}
			
			for(int i = 0; i < pls.amm.miniWeaponList.Count; i++)
			{
				if(items[selectedItem].itemName == pls.amm.miniWeaponList[i].name)
				{
					wp = i;
					explosionRadius = pls.amm.miniWeaponList[i].damage.torso;
					vh.additionalWeaponIcon = pls.amm.miniWeaponList[i].icon;
					items[selectedItem].fireRate = pls.amm.miniWeaponList[i].characteristics.fireRate;
				}
			}
		}
	}
	
	private void OnDisable()
	{
		mineIndex = 0;
		
		for(int i = 0; i < spawnedMines.Length; i++)
		{
			spawnedMines[i] = Vector4.zero;
		}
	}
	
	private void OnEnable()
	{
		StopAllCoroutines();
	}
	
	void Update()
	{
		if(pls.im.isInputDown[(int)InputKeys.Additional] && photonView.isMine)
		{
			// A tomahawk cannot be thrown while the shield is the selected weapon.
			if(vh.controlObjects.selectedWeapon == "Shield" && selectedItem == 2)
			{
				return;
			}
			
			if(pls.rmm.enableHelper.activeSelf && !vh.controlObjects.Run && !vh.controlObjects.isReload && !pls.amm.blk && additionalCount > 0)
			{
				ThrowItem();
			}
		}
	}
	
	private void ThrowItem()
	{
		if(WM.UserScore.ConvertFromStringToInt(count) < 1 || selectedItem == -777 || items[selectedItem].fireRate == 0)
		return;
		
		// If throws have lagged more than one interval, the schedule restarts just behind now. For
		// example, with rate 1, time 10 and next 5, next becomes 9.98; one loop pass then throws
		// once and leaves it at 10.98.
		if (Time.time - items[selectedItem].fireRate  > nextFireTime)
		nextFireTime = Time.time - Time.deltaTime;

		while (nextFireTime < Time.time)
		{
			nextFireTime += items[selectedItem].fireRate;
			// A throw starts only while the gun selector is shown. ThrowItemBegin hides it before
			// its first yield, so later passes of this loop are blocked until it returns.
			if(pls.rmm && pls.opcs && gunSelector.gameObject.activeSelf)
			StartCoroutine(ThrowItemBegin());
		}
	}
	
	private IEnumerator ThrowItemBegin()
	{
		gunSelector.gameObject.SetActive(false);
		
		throwAudio.Play();

		yield return new WaitForSeconds(items[selectedItem].waitBeforeSpawn);

		// A fresh view ID is allocated here and shared by every client's copy of the spawned item.
		if(photonView)
			photonView.RPC("SpawnOnNetwork", PhotonTargets.All, throwPosition.position, throwPosition.rotation, PhotonNetwork.AllocateViewID(), items[selectedItem].itemName, pls.rmm.teamName);
				
		yield return new WaitForSeconds(items[selectedItem].waitBeforeSpawn);
		
		gunSelector.gameObject.SetActive(true);
		
		if(gunSelector.gameObject.activeInHierarchy)
		{
			gunSelector.SendMessage("SelectCurrentWeapon", SendMessageOptions.RequireReceiver);
		}
	}
	
	[RPC]
	private void SpawnOnNetwork(Vector3 pos, Quaternion rot, int viewID, string itemName, string tn)
	{		
		if(itemName == "PlasmaGrenade")
		{
			Grenade grn = pls.opcs.GetGrenade();
			
			if(grn != null)
			{
				// Runs on every client, so each copy's count drops by one per spawn.
				SubstractAmmo();

				grn.AssignPath(new Vector2((float)wp, explosionRadius));
				
				grn.name = itemName + tn;
			
				// A recycled object that still has a view is reset first, so the new view ID can
				// be attached.
				if(grn.GetComponent<PhotonView>() != null)
				{
					grn.Deactivate();
				}
				
				grn.gameObject.AddComponent<PhotonView>().viewID = viewID;
				
				if(photonView.isMine)
				{					
					// On the owner, the grenade ignores collisions with every enabled collider on
					// active objects under the thrower's root, so it does not hit its own player.
					allColliders = transform.root.GetComponentsInChildren<Collider>();
					
					grn.collider.isTrigger = false;

					for(int j = 0; j < allColliders.Length; j++)
					{
						if(allColliders[j].enabled == true && allColliders[j].gameObject.activeSelf)
						{
							Physics.IgnoreCollision(grn.collider, allColliders[j]);
						}
					}
				}
				
				grn.enabled = true;
				grn.Initialize(pos, rot);
			}
		}
		
		if(itemName == "TrapMine")
		{
			TrapMine tpm = pls.opcs.GetMine();
			
			if(tpm != null)
			{
				SubstractAmmo();

				tpm.AssignPath(new Vector2((float)wp, explosionRadius));
				
				tpm.name = itemName + tn;
			
				if(tpm.GetComponent<PhotonView>() != null)
				{
					tpm.Deactivate();
				}
				
				tpm.gameObject.AddComponent<PhotonView>().viewID = viewID;
				
				tpm.playerInstance = vh;
				tpm.enabled = true;
				tpm.Initialize(pos, rot);
				
				if(photonView.isMine)
				{
					tpm.gt = this;
					tpm.spawnIndex = mineIndex;	
					// Slots fill 0, 1 and 2 and then stay at 2, so a fourth mine overwrites the
					// third entry.
					spawnedMines[mineIndex] = new Vector4(pos.x, pos.y, pos.z, (float)viewID);
					
					if(mineIndex < spawnedMines.Length - 1)
					{
						mineIndex++;
					}
				}
			}
		}
		
		if(itemName == "Tomahawk")
		{
			Tomahawk tmh = pls.opcs.GetTomahawk();
			
			if(tmh != null)
			{
				SubstractAmmo();

				tmh.AssignPath(new Vector2((float)wp, explosionRadius));
				
				tmh.name = itemName + tn;
				
				if(tmh.GetComponent<PhotonView>() != null)
				{
					tmh.Deactivate();
				}
				
				tmh.gameObject.AddComponent<PhotonView>().viewID = viewID;
				
				if(photonView.isMine)
				{					
					allColliders = transform.root.GetComponentsInChildren<Collider>();
					
					tmh.collider.isTrigger = false;

					for(int j = 0; j < allColliders.Length; j++)
					{
						if(allColliders[j].enabled == true && allColliders[j].gameObject.activeSelf)
						{
							Physics.IgnoreCollision(tmh.collider, allColliders[j]);
						}
					}
				}
				
				tmh.enabled = true;
				tmh.Initialize(pos, rot);
			}
		}
	}
	
	private void SubstractAmmo()
	{
		// vh.tn counts spawns since Setup reset it to 0; the master client also asks
		// PlayerLocationSync to recheck the firing state.
		vh.tn++;
		
		int c = WM.UserScore.ConvertFromStringToInt(count);
		c--;
		count = WM.UserScore.ConvertFromIntToString(c);
		
		additionalCount = c;
		vh.specialIteams = additionalCount;
		
		if(PhotonNetwork.isMasterClient)
			pls.CheckForUpdatingFiringState(true);
	}
	
	private void OnPhotonPlayerConnected(PhotonPlayer otherPlayer)
	{
		// When someone joins, an owner using trap mines replays each stored mine to that player
		// only, using the stored position and view ID.
		if(enabled && photonView != null && photonView.isMine && selectedItem != -777 && items[selectedItem].itemName == "TrapMine")
		{
			for(int i = 0; i < spawnedMines.Length; i++)
			{
				if(spawnedMines[i] != Vector4.zero)
				{
					photonView.RPC("SpawnOnNetwork", otherPlayer, new Vector3(spawnedMines[i].x, spawnedMines[i].y, spawnedMines[i].z), throwPosition.rotation, (int)spawnedMines[i].w, items[selectedItem].itemName, pls.rmm.teamName);
				}
			}
		}
	}
}
