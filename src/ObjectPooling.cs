/*
 * Builds pools of reusable bullet effects, rockets, explosions and player objects when Begin is
 * called, then hands out bullets and rockets in rotation. InitializeCoroutine clones element 0 of
 * each inspector-assigned array, replaces the array with the clones parented under this object,
 * and pauses between groups. Each bullet is wired to the hole and hit particles at its own index,
 * and each rocket to the two explosions at its index. doneSpawn turns true only after the last
 * player is spawned, so it marks when every pool and player reference is in place.
 */
using System.Collections;

[System.Serializable]
public class ObjectPooling : UnityEngine.MonoBehaviour {
	// Values
	private int poolAmount = 45;
	// Normal Bullets
	[UnityEngine.HideInInspector]
	public int normalBulletIndex = 0;
	/// <summary>
	/// Before initialization only element 0 matters: it is the template cloned poolAmount times,
	/// and the array is then replaced by the clones.
	/// </summary>
	public BulletTrace[] normalBullets;
	public BulletHole[] buleltHoles;		// Holds
	public HitParticle[] dustParticles;
	public HitParticle[] metalParticles;
	public HitParticle[] bloodParticles;
	public BulletCase[] bulletCases;
	
	// Weapon Effects
	// RPG
	private int projectilePoolAmount = 15;
	private int rpgProjectileIndex = 0;
	public Projectile[] rpgProjectiles;
	public ExplosionDamage[] rpgExplosions;
	// Jet
	public ExplosionDamage[] jetExplosions;
	
	// Holds
	private UnityEngine.Transform thisTransform;
	
	// Player Setup
	[UnityEngine.HideInInspector]
	public int playersPoolAmount = 0;
	[UnityEngine.HideInInspector]	
	public int currentPlayerIndex = 0;
	
	/// <summary>
	/// Starts as the prefab used for every player clone; after spawning it is replaced by the local
	/// player's instance.
	/// </summary>
	public VariableHolder ourPlayerInstance;
	public VariableHolder[] remotePlayers;
	
	// Bool
	public bool doneSpawn = false;
	
	// Initialize Object on Load-Up, whether its creating Players, Bullets, Particles, or Scripts.
	public virtual void Begin () {
		doneSpawn = false;
		StartCoroutine(this.InitializeCoroutine());
	}

	public virtual IEnumerator InitializeCoroutine () {
		// Parent
		thisTransform = this.transform;
		
		// Bullet Tracers
		float i = 0;
		// The template is read before the array is replaced; the inspector array needs at least
		// one element or this index throws.
		BulletTrace tt = normalBullets[0];
		normalBullets = new BulletTrace[poolAmount];
		
		for (i = 0; i < poolAmount; i ++) {
			normalBullets[(int)i] = (BulletTrace)UnityEngine.Object.Instantiate(tt, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			normalBullets[(int)i].transform.parent = thisTransform;
		}
		// Each group is followed by a quarter-second pause so the instantiation cost is spread
		// over several frames.
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		BulletHole bh = buleltHoles[0];
		buleltHoles = new BulletHole[poolAmount];
		
		for (i = 0; i < poolAmount; i ++) {
			buleltHoles[(int)i] = (BulletHole)UnityEngine.Object.Instantiate(bh, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			buleltHoles[(int)i].transform.parent = thisTransform;
			buleltHoles[(int)i].renderer.enabled = false; // Fixes Lag
			// Links bullet i to hole i, relying on normalBullets already holding poolAmount
			// entries from the loop above.
			normalBullets[(int)i].bulletHole = buleltHoles[(int)i];
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		HitParticle dp = dustParticles[0];
		dustParticles = new HitParticle[poolAmount];
		
		for (i = 0; i < poolAmount; i ++) {
			dustParticles[(int)i] = (HitParticle)UnityEngine.Object.Instantiate(dp, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			dustParticles[(int)i].transform.parent = thisTransform;
			normalBullets[(int)i].dustParticle = dustParticles[(int)i];
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		HitParticle mp = metalParticles[0];
		metalParticles = new HitParticle[poolAmount];
		
		for (i = 0; i < poolAmount; i ++) {
			metalParticles[(int)i] = (HitParticle)UnityEngine.Object.Instantiate(mp, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			metalParticles[(int)i].transform.parent = thisTransform;
			normalBullets[(int)i].sparkParticle = metalParticles[(int)i];
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		HitParticle bp = bloodParticles[0];
		bloodParticles = new HitParticle[poolAmount];
		
		for (i = 0; i < poolAmount; i ++) {
			bloodParticles[(int)i] = (HitParticle)UnityEngine.Object.Instantiate(bp, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			bloodParticles[(int)i].transform.parent = thisTransform;
			normalBullets[(int)i].bloodParticle = bloodParticles[(int)i];
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		BulletCase bc = bulletCases[0];
		bulletCases = new BulletCase[poolAmount];
		
		for (i = 0; i < poolAmount; i ++) {
			bulletCases[(int)i] = (BulletCase)UnityEngine.Object.Instantiate(bc, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			bulletCases[(int)i].transform.parent = thisTransform;
			bulletCases[(int)i].renderer.enabled = false; // Fixes Lag
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		// Weapons //
		// RPG
		Projectile rm = rpgProjectiles[0];
		rpgProjectiles = new Projectile[projectilePoolAmount];
		
		for (i = 0; i < projectilePoolAmount; i ++) {
			rpgProjectiles[(int)i] = (Projectile)UnityEngine.Object.Instantiate(rm, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			rpgProjectiles[(int)i].transform.parent = thisTransform;
			rpgProjectiles[(int)i].Activate(false);
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		ExplosionDamage re = rpgExplosions[0];
		rpgExplosions = new ExplosionDamage[projectilePoolAmount];
		
		for (i = 0; i < projectilePoolAmount; i ++) {
			rpgExplosions[(int)i] = (ExplosionDamage)UnityEngine.Object.Instantiate(re, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			rpgExplosions[(int)i].transform.parent = thisTransform;
			rpgExplosions[(int)i].Deactivate();
			// Pairs rocket i with the explosion Projectile.Kill uses for type 1; the jet
			// explosions below fill the type 2 slot.
			rpgProjectiles[(int)i].explosion = rpgExplosions[(int)i];
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		// JET
		ExplosionDamage je = jetExplosions[0];
		jetExplosions = new ExplosionDamage[projectilePoolAmount];
		
		for (i = 0; i < projectilePoolAmount; i ++) {
			jetExplosions[(int)i] = (ExplosionDamage)UnityEngine.Object.Instantiate(je, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
			jetExplosions[(int)i].transform.parent = thisTransform;
			jetExplosions[(int)i].Deactivate();
			rpgProjectiles[(int)i].explosion2 = jetExplosions[(int)i];
		}
		yield return new UnityEngine.WaitForSeconds (0.25f);
		
		// Players //
		VariableHolder pl = ourPlayerInstance;
		remotePlayers = new VariableHolder[playersPoolAmount];
		
		int spawnIndex = 0;
		// Runs playersPoolAmount + 1 times: with 3, passes 0 to 2 fill remotePlayers and pass 3
		// creates the local player, four clones in all, each placed far below the scene at y =
		// -3000.
		while(spawnIndex < playersPoolAmount+1) {
			yield return new UnityEngine.WaitForSeconds (0.1f);
			
			VariableHolder player = (VariableHolder)UnityEngine.Object.Instantiate(pl, new UnityEngine.Vector3 (0, -3000,0), UnityEngine.Quaternion.identity);
			
			if (spawnIndex == playersPoolAmount) {
				ourPlayerInstance = player;
				player.SetupPlayer(false);
			}
			else {
				remotePlayers[spawnIndex] = player;
				player.SetupPlayer(true);
			}
			
			spawnIndex++;
		}
		doneSpawn = true;
	}

	// Return bullet
	public virtual BulletTrace GetBullet () {
		// Increments before returning, so the first call hands out index 1, and at 44 it wraps to
		// 0. A bullet is reused every 45 calls whether or not its previous shot is still showing.
		if (normalBulletIndex < (poolAmount-1))
			normalBulletIndex ++;
		else
			normalBulletIndex = 0;
		
		return normalBullets[normalBulletIndex];
	}
	
	public virtual Projectile GetProjectile () {
		// Same rotation as GetBullet, but bounded by the array's actual length, 15 after
		// initialization.
		if (rpgProjectileIndex < (rpgProjectiles.Length-1))
			rpgProjectileIndex ++;
		else
			rpgProjectileIndex = 0;
		
		return rpgProjectiles[rpgProjectileIndex];
	}
}
