/// <summary>
/// Serializable component holding a public array of Collider references.
/// </summary>
[System.Serializable]
public class triggerChildrenCollider : UnityEngine.MonoBehaviour {

	public UnityEngine.Collider[] childrenColliderList;
	
}
