/// <summary>
/// Empty serializable MonoBehaviour that declares no fields or methods.
/// </summary>
[System.Serializable]
public class WeaponController : UnityEngine.MonoBehaviour
{
}
