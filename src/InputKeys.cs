/// <summary>
/// Action indices into InputManager's DescriptionString and isInput arrays: Additional is
/// "Grenade" (throws the selected extra item), Interact is "Use/Pick".
/// </summary>
public enum InputKeys
{
	Additional = 13,
	Interact = 14
}
