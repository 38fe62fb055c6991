/*
 * Clears the linked chat's typed input each time this GUI is enabled.
 */
using UnityEngine;

public class MultiplayerChatGUI : MonoBehaviour
{
  [HideInInspector]
  public MultiplayerChat mc;
	
  void OnEnable()
  {
    if(mc)
      mc.chatInput = string.Empty;
  }
	
  void OnDisable()
  {
    StopAllCoroutines();
  }
	
  void OnGUI()
  {
    if(mc)
    {
    }
  }
}
