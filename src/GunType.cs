/// <summary>
/// Kind of gun, set per weapon prefab. Rifle is any gun none of the other kinds covers (the
/// callers only test for the named kinds); the first four follow VariableHolder.weaponType's
/// codes 0-3.
/// </summary>
public enum GunType
{
	Rifle,
	Pistol,
	Knife,
	Paintball,
	Shotgun,
	Sniper,
	RPG
}
