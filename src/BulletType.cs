/// <summary>
/// Bullet kind, set per weapon prefab. BulletTraceGenerator gives a trace the setup index value + 1,
/// so each value sits one below its BulletTrace setup case (Hammer is case 1 ... Vehicle case 9).
/// TASER has no case of its own (the trace keeps the default setup); Rocket fires a Projectile
/// instead of a trace.
/// </summary>
public enum BulletType
{
	Hammer,
	Blast,
	Plasma,
	LaserRifle,
	GravityGun,
	ShotgunCone,
	Railgun,
	Flamethrower,
	Vehicle,
	TASER,
	Rocket
}
