using UnityEngine;

// Used for debug menu removal
[System.Serializable]
public struct SDWindowInfo {
	// UI Background
	public Rect rect;
	
	// Fading
	public float Alpha;
	public float UIAlpha;
	public bool Show;
	
	// Timer
	public float TimeToWait;
	public float Speed;
	
	// Init
	public SDWindowInfo(Rect rect, float alpha, float uialpha, bool show, int TimeToWait, float speed) {
		this.rect = rect;
		this.Alpha = alpha;
		this.UIAlpha = uialpha;
		this.Show = show;
		this.TimeToWait = TimeToWait;
		this.Speed = speed;
	}
}
