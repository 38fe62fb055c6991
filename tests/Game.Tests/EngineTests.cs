using GameHost;
using UnityEngine;
using Xunit;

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
		Program.RunFrames(0.1f);
		Assert.True(clone != null);
		Program.RunFrames(0.25f);
		Assert.True(clone == null);
		Assert.True(spark != null && spark.parent == null);
		Assert.True(prefab != null);
	}
}
