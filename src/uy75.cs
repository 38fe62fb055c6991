/*
 * Keeps a per-player counter in Photon custom properties, keyed by the player's ID followed by the
 * name. Once a second it sets amm.blk when the local player's counter is above 3. AddPlayer raises
 * the counter, starting at 1 when it is absent.
 */
using UnityEngine;
using System.Collections;

public class uy75 : Photon.MonoBehaviour 
{
	// Hide
	[HideInInspector] public ArmoryMainMenu amm;
	[HideInInspector] public string playerReference = string.Empty;

	// Local
	private float nextUpdateTime;
	private float updateRate = 1f;

	private void Start()
	{
		amm = gameObject.GetComponent<ArmoryMainMenu>();
	}

	public void AddPlayer(PhotonPlayer pl)
	{		
		// For example, ID 12 and name X1 give the key 12X1.
		string key = pl.ID.ToString() + pl.name;
		ExitGames.Client.Photon.Hashtable setPlayerProperties;
		if (pl.customProperties[key] != null) {
			// The stored value must be an int for this cast to succeed.
			int p = (int)pl.customProperties[key] +1;
			var setP = new ExitGames.Client.Photon.Hashtable(){{key, p}};
			setPlayerProperties = setP as ExitGames.Client.Photon.Hashtable;
			pl.SetCustomProperties(setPlayerProperties);
		} else {
			var setP = new ExitGames.Client.Photon.Hashtable(){{key, 1}};
			setPlayerProperties = setP as ExitGames.Client.Photon.Hashtable;
			pl.SetCustomProperties(setPlayerProperties);
		}
	}
	
	void FixedUpdate()
	{
		if (PhotonNetwork.room != null) {
			// If the timer lags by more than one period, it is reset to just before now, so only
			// one check runs instead of a burst.
			if (Time.time - updateRate > nextUpdateTime) {
				nextUpdateTime = Time.time - Time.deltaTime;
			}
			while(nextUpdateTime < Time.time) 
			{
				nextUpdateTime += updateRate;
				playerReference = PhotonNetwork.player.ID.ToString() + PhotonNetwork.player.name;
				if (PhotonNetwork.player.customProperties[playerReference] != null) {
					amm.blk = (int)PhotonNetwork.player.customProperties[playerReference] > 3;
				} else {
					amm.blk = false;
				}
			}		
		}
	}
}
