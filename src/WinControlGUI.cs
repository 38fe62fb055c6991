/*
 * Draws the end-of-round banner from the state held in WinControl on the same object. Without
 * delay it picks a team colour and message from gameStatus. With delay and roundOver it shows one
 * of eight messages chosen by finalTextCase. FadeText does the drawing.
 */
using UnityEngine;

public class WinControlGUI : MonoBehaviour {

    public GUIStyle style;
    
	private WinControl wc;
    private Color drawColor;
    
	private void Start()
	{
		wc = gameObject.GetComponent<WinControl>();
        style.alignment = TextAnchor.MiddleCenter;
	}

    void OnGUI()
    {
		if (PhotonNetwork.connected && PhotonNetwork.room != null) {
			GUI.skin = wc.guiSkin;
	        GUI.depth = -35;
			
			if (wc.rmm && wc.rmm.gameStatus != "Play") {
				if (!wc.delay) 
				{
					if (wc.rmm.gameStatus == "BlueWin") { 
						// Alpha comes from fadeValue, so these colours fade together with the
						// text.
						drawColor = new Color(0.30980393f, 0.3764706f, 0.88235295f, wc.fadeValue);
						wc.temptext = "Blue Team Won";
					}
					if (wc.rmm.gameStatus == "RedWin") {
						drawColor = new Color(1, 0.24705882f, 0.24705882f, wc.fadeValue);
						wc.temptext = "Red Team Won";
					}
					if (wc.rmm.gameStatus == "Draw") {
						drawColor = new Color(0, 1, 0, wc.fadeValue);
						wc.temptext = "Draw";
					}	
				} 
				else 
				{
					if (wc.roundOver) 
					{
						drawColor = ColorHelper.SelrilioGreen;
						if (wc.finalTextCase == 0) {
							wc.temptext = "Match is Over";
						}
						if (wc.finalTextCase == 1) {
							wc.temptext = "+1 for Blue Team";
						}	
						if (wc.finalTextCase == 2) {
							wc.temptext = "+1 for Red Team";
						}
						if (wc.finalTextCase == 3) {
							wc.temptext = "Tie";
						}
						if (wc.finalTextCase == 4) {
							wc.temptext = "Rambo Survived";
						}	
						if (wc.finalTextCase == 5) {
							wc.temptext = "Initializing";
						}	
						if (wc.finalTextCase == 6) {
							wc.temptext = "Rambo Left";
						}	
						if (wc.finalTextCase == 7) {
							wc.temptext = "Rambo Killed";
						}
					}
				}
				FadeText();
			}
		}
    }

    void FadeText()
    {
		// Text is drawn only with delay set; without it, colour and text are chosen but nothing is
		// shown.
		if (wc.rmm.gameStatus != "Play" && wc.delay)
		{
	        // Fade text in/out
	        wc.fadeValue += wc.fadeDir *2 * Time.deltaTime;
	        wc.fadeValue = Mathf.Clamp01(wc.fadeValue);
	        style.fontSize = (int)(150f-(wc.fadeValue*100f));
	        // A black copy drawn one pixel right and down acts as a drop shadow.
	        GUI.color = Color.black;
			GUI.Label(new Rect(Screen.width /2 -250+1, Screen.height/2-49, 500f, 100f), wc.temptext, style);
	        GUI.color = drawColor;
			GUI.Label(new Rect(Screen.width /2 -250, Screen.height/2-50, 500f, 100f), wc.temptext, style);
		}
    }
}
