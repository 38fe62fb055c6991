/*
 * Fades the screen to black through the fade state shared on RoomMultiplayerMenu, then loads a
 * scene asynchronously while its loading indicator is shown.
 */
using UnityEngine;
using System.Collections;

public class LoadMainMenu : Photon.MonoBehaviour
{
  public RoomMultiplayerMenu rmm;

  public void LoadScene(string sceneName)
  {
    enabled = true;
    rmm.fadeDir = 1;
    StartCoroutine(LoadMap(sceneName));
  }

  IEnumerator LoadMap(string SceneName)
  {
    // Stops Photon message processing while the scene is switched.
    PhotonNetwork.isMessageQueueRunning = false;
    // Delay for 0.5 sec while fade to black begins
    yield return new WaitForSeconds(0.5f);
    Application.backgroundLoadingPriority = ThreadPriority.High;
    Application.LoadLevelAsync(SceneName);
  }

  void OnGUI()
  {
    GUI.depth = -150;
    
    if (Event.current.type == EventType.Repaint)
      rmm.fadeValue += rmm.fadeDir * 2 * Time.deltaTime;
    rmm.fadeValue  = Mathf.Clamp01(rmm.fadeValue);
    
    GUI.color = new Color(0.5f, 0.5f, 0.5f, rmm.fadeValue);
    GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), rmm.blackScreen);
    
    GUI.color = new Color(1f, 1f, 1f, rmm.fadeValue);
    if(rmm.fadeValue > 0.02f)
    {
      rmm.ls.enabled = true;
      rmm.ls.position = new Vector2(-Screen.width / 2 + 148, -Screen.height / 2 + 126);
    }
  }
}
