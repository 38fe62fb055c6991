using UnityEngine;

/// <summary>
/// Loading animation, drawn while enabled (ConnectMenu while the room list loads, LoadMainMenu
/// while a map loads): the frames of LoadingAnimation1 in turn, centred at position, which is an
/// offset from the screen centre.
/// </summary>
public class LoadingSequence : MonoBehaviour
{
	public Texture2D[] LoadingAnimation1;
	[HideInInspector]
	public GUISkin guiSkin;
	[HideInInspector]
	public Vector2 position;

	private float framesPerSecond = 12f;

	void OnGUI()
	{
		if (LoadingAnimation1 == null || LoadingAnimation1.Length == 0)
			return;

		// Above LoadMainMenu's fade to black (depth -150).
		GUI.depth = -200;
		GUI.skin = guiSkin;

		Texture2D frame = LoadingAnimation1[(int)(Time.time * framesPerSecond) % LoadingAnimation1.Length];
		GUI.DrawTexture(new Rect(Screen.width / 2 + position.x - frame.width / 2, Screen.height / 2 + position.y - frame.height / 2, frame.width, frame.height), frame);
	}
}
