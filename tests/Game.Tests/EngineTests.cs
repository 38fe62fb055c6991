using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Frames
{
	// frames run in real time, as the host runs them
	public static void Run(float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		do { Engine.Frame(); Thread.Sleep(5); } while (Time.realtimeSinceStartup < end);
	}
}

public class EngineTests
{
	[Fact]
	public void TimedObjectDestructorDestroysItsCloneAfterTimeOutAndKeepsDetachedChildren()
	{
		GameObject prefab = Engine.Build(() =>
		{
			GameObject p = new GameObject("Smoke");
			TimedObjectDestructor d = p.AddComponent<TimedObjectDestructor>();
			d.timeOut = 0.2f;
			d.detachChildren = true;
			new GameObject("Spark").transform.parent = p.transform;
			return p;
		});
		GameObject clone = (GameObject)Object.Instantiate(prefab, new Vector3(1, 2, 3), Quaternion.identity);
		Transform spark = clone.transform.Find("Spark");
		Assert.Equal(new Vector3(1, 2, 3), spark.position);
		Frames.Run(0.1f);
		Assert.True(clone != null);
		Frames.Run(0.25f);
		Assert.True(clone == null);
		Assert.True(spark != null && spark.parent == null);
		Assert.True(prefab != null);
	}
}
