/*
 * Tracks the room's gameStatus each frame and enables WinControlGUI whenever the status is not
 * Play. Without delay it copies BlueWin, RedWin or Draw into currentStatus. With delay it records
 * a return to Play and clears temptext unless roundOver is set. It does nothing until it is in a
 * room with a nonzero matchTime.
 */
using UnityEngine;

public class WinControl : Photon.MonoBehaviour
{
	public GUISkin guiSkin;

	[HideInInspector] public RoomMultiplayerMenu rmm;
	[HideInInspector] public string temptext = string.Empty;	
	[HideInInspector] public string currentStatus;
	[HideInInspector] public bool roundOver;
	[HideInInspector] public bool delay;
	[HideInInspector] public int finalTextCase;
	[HideInInspector] public float fadeValue;
	[HideInInspector] public int fadeDir;
	public float currentPhotonTime;

	private WinControlGUI wcg;
	
	private void Awake()
	{
		rmm = gameObject.GetComponent<RoomMultiplayerMenu>();
		wcg = gameObject.GetComponent<WinControlGUI>();
	}
	
	void Update()
	{
		if (PhotonNetwork.connected && PhotonNetwork.room != null) 
		{
			if (!rmm || rmm.matchTime == 0) {
				return;
			}
			if ((rmm.gameStatus == "Play" && currentStatus != rmm.gameStatus && delay)) {
				currentStatus = rmm.gameStatus;
				if (!roundOver) {
					temptext = string.Empty;
				}
			}
			wcg.enabled = rmm.gameStatus != "Play";
			if (!delay)
			{
				if ((rmm.gameStatus == "BlueWin" && currentStatus != rmm.gameStatus)) {
					currentStatus = rmm.gameStatus;
				} 
				if ((rmm.gameStatus == "RedWin" && currentStatus != rmm.gameStatus)) {
					currentStatus = rmm.gameStatus;
				}
				if ((rmm.gameStatus == "Draw" && currentStatus != rmm.gameStatus)) {
					currentStatus = rmm.gameStatus;
				}
			}
		}
	}
}
