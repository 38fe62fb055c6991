/// <summary>
/// Which mouse axes TPSMouseLook turns by: both, yaw only, or pitch only.
/// </summary>
public enum RotationAxes
{
	MouseXAndY,
	MouseX,
	MouseY
}
