/*
 * Four engine tests, each on a freshly started game. The first checks a timed destructor on a
 * cloned prefab and its detached child. The second checks that a pooled bullet trace sets and
 * restores its trail by setup index. The last two check a radio list drawn through the GUI host
 * and a component that destroys its own object.
 */
using System.Linq;
using GameHost;
using UnityEngine;
using Xunit;

public class EngineTests
{
	[Fact]
	public void TimedObjectDestructorDestroysItsCloneAfterTimeOutAndKeepsDetachedChildren()
	{
		// a fresh scene: one left by an earlier test may still load a level, which would take the clone with it
		TestGame.Start(Build.BehindLock);
		// Engine.Build returns the built object, which serves here only as a prefab to clone; the
		// last assertion checks that it outlives its clone.
		GameObject prefab = Engine.Build(() =>
		{
			GameObject p = new GameObject("Smoke");
			TimedObjectDestructor d = p.AddComponent<TimedObjectDestructor>();
			d.timeOut = 1f;
			d.detachChildren = true;
			new GameObject("Spark").transform.parent = p.transform;
			return p;
		});
		GameObject clone = (GameObject)Object.Instantiate(prefab, new Vector3(1, 2, 3), Quaternion.identity);
		Transform spark = clone.transform.Find("Spark");
		// The child was made at the origin under a parent at the origin, so its local offset is
		// zero and the clone at (1, 2, 3) puts it exactly there.
		Assert.Equal(new Vector3(1, 2, 3), spark.position);
		float start = Time.time;
		Program.RunFrames(0.1f);
		// Either the clone is still alive after a tenth of a second, or one frame already carried
		// time past the one-second time out.
		Assert.True(clone != null || Time.time - start >= 1f);
		Assert.True(TestGame.RunUntil(() => clone == null, 5));
		Assert.True(Time.time - start >= 1f);
		// Detaching before destruction leaves the child alive with no parent.
		Assert.True(spark != null && spark.parent == null);
		Assert.True(prefab != null);
	}

	[Fact]
	public void APooledTraceTakesBackItsOwnTrailAfterAPlasmaShot()
	{
		TestGame.Start(Build.BehindLock);
		BulletTrace prefab = Engine.Build(() => Player.BulletTraceTemplate());
		BulletTrace trace = (BulletTrace)Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
		float[] own = { trace.tr.time, trace.tr.startWidth, trace.tr.endWidth };
		trace.setupIndex = 3;
		trace.Initialize(Vector3.zero, Quaternion.identity);
		// Setup index 3 is asserted to set the trail time to 100.
		Assert.Equal(100f, trace.tr.time);
		// the railgun's trace (7) keeps the trail's own time and widths
		trace.setupIndex = 7;
		trace.Initialize(Vector3.zero, Quaternion.identity);
		Assert.Equal(own, new[] { trace.tr.time, trace.tr.startWidth, trace.tr.endWidth });
	}

	class RadioList : MonoBehaviour
	{
		public GUISkin skin;
		void OnGUI()
		{
			GUI.skin = skin;
			SpaceDScript.ToggleList(new Rect(10, 10, 300, 400), 0, new[] { "Radio 1", "Radio 2", "Radio 3", "Radio 4", "Radio 5", "Radio 6" });
		}
	}

	[Fact]
	public void ARadioListKeepsAllItsRowsInsideItsGroup()
	{
		TestGame.Start(Build.BehindLock);
		RadioList list = new GameObject("Radio").AddComponent<RadioList>();
		// The skin supplies a custom style named radioToggle, fixed at 16 by 16.
		list.skin = new GUISkin { customStyles = new[] { new GUIStyle { name = "radioToggle", fixedWidth = 16, fixedHeight = 16 } } };
		Program.RunFrames(0.2);
		// Only listing lines naming a quoted radio label count, so six rows are expected.
		string[] rows = GUIHost.Listing().Split('\n').Where(l => l.Contains("\"Radio ")).ToArray();
		Assert.Equal(6, rows.Length);
		// A row that the GUI host reports as clipped ends with this marker.
		Assert.DoesNotContain(rows, l => l.EndsWith("(clipped)"));
	}

	[Fact]
	public void ClearObjectDestroysANamedObjectAfterTwoSeconds()
	{
		TestGame.Start(Build.BehindLock);
		GameObject shell = new GameObject("Shell");
		// (kept through the main menu's load, which the start still runs)
		Object.DontDestroyOnLoad(shell);
		shell.AddComponent<ClearObject>();
		float start = Time.time;
		Assert.True(TestGame.RunUntil(() => shell == null, 5));
		Assert.True(Time.time - start >= 2f);
	}
}
