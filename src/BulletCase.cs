using UnityEngine;

/// <summary>
/// A pooled spent case (ObjectPooling.bulletCases, hidden until used): BulletCaseGenerator places it
/// at the gun and sets its velocity; it then falls and is hidden again after life seconds.
/// </summary>
[System.Serializable]
public class BulletCase : MonoBehaviour {
	[HideInInspector]
	public Vector3 velocity;
	private float life = 2.0f;
	private float timeLeft;

	public virtual void  Initialize ( Vector3  pos ,   Quaternion  rot  ){
		transform.position = pos;
		transform.rotation = rot;
		velocity = Vector3.zero;
		renderer.enabled = true;
		timeLeft = life;
	}

	public virtual void Update (){
		if (timeLeft <= 0.0f)
			return;
		velocity += new Vector3(0.0f, -9.81f, 0.0f)*Time.deltaTime;
		transform.position += velocity*Time.deltaTime;
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0.0f)
			renderer.enabled = false;
	}
}
