using UnityEngine;
using System.Collections;

public class ClearObject : MonoBehaviour 
{	
	private IEnumerator Start()
	{
		yield return new WaitForSeconds(2f);
		// After 2 s, objects with a name are destroyed; those whose name is empty or only spaces
		// are kept.
		if (gameObject.name.Replace(" ", string.Empty) != string.Empty) {
			Destroy(gameObject);
		}
	}
}
