using UnityEngine;

/// <summary>
/// Frame-rate readout, shown while enabled (OptionsSetting's ShowFps setting): frames counted over
/// each half second.
/// </summary>
public class FramesPerSecond : MonoBehaviour
{
	private float updateInterval = 0.5f;
	private float timeLeft = 0.5f;
	private int frames;
	private float fps;

	void Update()
	{
		frames++;
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0f)
		{
			fps = frames / (updateInterval - timeLeft);
			timeLeft = updateInterval;
			frames = 0;
		}
	}

	void OnGUI()
	{
		GUI.Label(new Rect(5, 5, 100, 25), fps.ToString("F0") + " FPS");
	}
}
