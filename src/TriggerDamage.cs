/*
 * Damages the local player's own object when it enters this trigger by sending DoDamage and
 * FallDamage messages to its root. Only the owning client acts, and a 0.35 s cooldown blocks
 * repeated hits.
 */
using UnityEngine;
using System.Collections;

public class TriggerDamage : Photon.MonoBehaviour 
{
	bool doDamage = true;

    void OnTriggerEnter(Collider other)
    {
		Transform otherRoot = other.transform.root;

		if (otherRoot.GetComponent<PhotonView>() != null && otherRoot.GetComponent<PhotonView>().isMine && doDamage)
        {
			otherRoot.SendMessage("DoDamage", 1100f, SendMessageOptions.DontRequireReceiver);
			otherRoot.SendMessage("FallDamage", 101f, SendMessageOptions.DontRequireReceiver);
			StartCoroutine(Wait());
        }
    }

	IEnumerator Wait()
	{
		doDamage = false;
		yield return new WaitForSeconds(0.35f);
		doDamage =  true;
	}
}
