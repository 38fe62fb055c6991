/*
 * Checks the player's view and body components one at a time. Each test restarts the game, builds
 * a bare object carrying the component, drives it with simulated input and frames, and then reads
 * its fields. Every test must call Fresh first, because the main-menu load would otherwise destroy
 * the objects it builds. Soldier assembles a minimal rig through Engine.Build and returns the
 * PlayerAnimation of an instantiated copy, whose clips are made by Clip.
 */
using GameHost;
using UnityEngine;
using Xunit;

/// <summary>
/// The view and body pieces of the player that the host's prefabs leave out, each on its own object in a
/// fresh scene, run frame by frame.
/// </summary>
public class PlayerPartsTests
{
	// A fresh start, waited for till the boot has loaded the main menu (the load would take the objects with it).
	static void Fresh()
	{
		TestGame.Start(Build.BehindLock);
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == Scenes.MainMenu, 15));
	}

	[Fact]
	public void CameraRecoilKicksThePitchAndKeepsTheStartYaw()
	{
		Fresh();
		GameObject cam = new GameObject("RecoilCamera");
		cam.transform.localEulerAngles = new Vector3(0f, 30f, 0f);
		CameraRecoil recoil = cam.AddComponent<CameraRecoil>();
		// One frame runs before the kick, so the component has been updated once at the 30° start
		// yaw.
		Engine.Frame();
		recoil.Recoil(5f);
		// one frame at a time, a frame's time apart
		for (int i = 0; i < 6; i++)
		{
			// The sleep gives each frame a real time step.
			System.Threading.Thread.Sleep(16);
			Engine.Frame();
			Assert.Equal(30f, cam.transform.localEulerAngles.y, 1);
		}
		// Euler x reads in 0..360, so a value above 180 is a negative pitch, which in Unity's
		// convention tilts the view upward.
		Assert.True(cam.transform.localEulerAngles.x > 180f);
	}

	[Fact]
	public void ViewSwayKeepsANumberAmplitudeThroughAPause()
	{
		Fresh();
		new GameObject("Helper").tag = "EnableHelper";
		GameObject gun = new GameObject("GunRoot");
		SmoothMovement sway = gun.AddComponent<SmoothMovement>();
		Program.RunFrames(0.2);
		try
		{
			// A time scale of 0 gives frames with no game time, and the finally block restores 1
			// so a failure cannot leave later tests paused.
			Time.timeScale = 0f;
			Program.RunFrames(0.2);
		}
		finally { Time.timeScale = 1f; }
		// the mouse moves on through the first measuring window after the pause
		TestGame.RunUntil(() => { Input.MoveMouse(1f, 1f); return false; }, 1.5);
		Assert.False(float.IsNaN(sway.RotRealism.RotationAmplitude));
		Assert.False(float.IsNaN(gun.transform.localRotation.w));
	}

	[Fact]
	public void MouseLookWithItsOwnSensitivityTurnsWithoutTheSensitivityObject()
	{
		Fresh();
		TPSMouseLook look = new GameObject("GunBarrel").AddComponent<TPSMouseLook>();
		look.readSensitivity = true;
		look.sensitivity = 3f;
		// In the fresh scene there is no sensitivity object, so the component's own sensitivity of
		// 3 has to apply.
		look.Setup(false);
		Input.MoveMouse(0f, 2f);
		// Update is called directly, so the single mouse move is applied exactly once, with no
		// engine frame in between.
		look.Update();
		Assert.Equal(3f, look.sensitivityY);
		Assert.Equal(30f, look.rotationY);
	}

	static AnimationClip Clip(string name)
	{
		// The clip has no curves; only its name matters, because the assertions look clips up by
		// name.
		AnimationClip c = new AnimationClip();
		c.name = name;
		return c;
	}

	// A soldier on the ground with every clip PlayerAnimation names, with or without soldierAim.
	static PlayerAnimation Soldier(bool aim)
	{
		GameObject prefab = Engine.Build(() =>
		{
			GameObject p = new GameObject("Soldier");
			p.AddComponent<VariableHolder>().controlObjects.isGrounded = true;
			GameObject body = new GameObject("Body");
			body.transform.parent = p.transform;
			GameObject hips = new GameObject("Hips");
			hips.transform.parent = body.transform;
			GameObject moving = new GameObject("True");
			moving.transform.parent = p.transform;
			PlayerAnimation pa = p.AddComponent<PlayerAnimation>();
			SoldierAnimationClips ams = pa.ams;
			ams.gunIdle = Clip("GunIdle"); ams.soldierFalling = Clip("Falling"); ams.soldierIdle = Clip("Idle");
			ams.soldierWalk = Clip("Walk"); ams.soldierRun = Clip("Run"); ams.soldierLanding = Clip("Landing");
			ams.soldierCrouchIdle = Clip("CrouchIdle"); ams.soldierCrouchRun = Clip("CrouchRun");
			ams.soldierReload = Clip("Reload"); ams.meleeAttack = Clip("Melee");
			// All the clips go into one Animation on Body, which is also soldierRoot, so IsPlaying
			// can be checked by clip name.
			body.AddComponent<Animation>().animations = new[] { ams.gunIdle, ams.soldierFalling, ams.soldierIdle, ams.soldierWalk,
				ams.soldierRun, ams.soldierLanding, ams.soldierCrouchIdle, ams.soldierCrouchRun, ams.soldierReload, ams.meleeAttack };
			pa.soldierRoot = body;
			pa.torsoBone = body.transform;
			pa.hips = hips.transform;
			pa.isMoving = moving;
			if (aim) p.AddComponent<soldierAim>();
			return p;
		});
		// Engine.Build yields a prefab, and the test works on an instantiated copy of it.
		return ((GameObject)Object.Instantiate(prefab)).GetComponent<PlayerAnimation>();
	}

	[Fact]
	public void BodyAnimationRunsWithoutSoldierAim()
	{
		Fresh();
		PlayerAnimation pa = Soldier(false);
		pa.GetComponent<VariableHolder>().controlObjects.Run = true;
		// Moving the soldier 0.1 forward every frame while Run is set gives PlayerAnimation a
		// measured speed.
		TestGame.RunUntil(() => { pa.transform.position += new Vector3(0f, 0f, 0.1f); return false; }, 0.5);
		Assert.True(pa.speed > 0.2f);
		Assert.True(pa.animateHands);
		Assert.True(pa.soldierRoot.animation.IsPlaying("Run"));
	}

	[Fact]
	public void AReloadWhileRunningPlaysToItsEnd()
	{
		Fresh();
		PlayerAnimation pa = Soldier(true);
		Animation anim = pa.soldierRoot.animation;
		pa.GetComponent<VariableHolder>().controlObjects.Run = true;
		Program.RunFrames(0.2);
		// With soldierAim present, the running clip expected is Run2 rather than the Run of the
		// test without it.
		Assert.True(anim.IsPlaying("Run2"));
		pa.StartCoroutine(pa.PlayReloadAnimation(1f, "Reload"));
		Program.RunFrames(0.5);
		Assert.True(anim.IsPlaying("Reload"));
		Assert.False(anim.IsPlaying("Run2"));
		soldierAim aim = pa.GetComponent<soldierAim>();
		// allowIK turning true marks the end of the reload, and one more 0.1 s lets the running
		// clip resume.
		Assert.True(TestGame.RunUntil(() => aim.allowIK, 3));
		Program.RunFrames(0.1);
		Assert.True(anim.IsPlaying("Run2") && !anim.IsPlaying("Reload"));
	}
}
