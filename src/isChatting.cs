/*
 * Shows this renderer only while the object tagged isTyping is named True, checked every physics
 * step; if no such object existed at Awake, it does nothing.
 */
using UnityEngine;

public class isChatting : MonoBehaviour 
{
	// Hide
	private GameObject isChattingReference;

    void Awake()
	{
		isChattingReference = GameObject.FindWithTag("isTyping");
    }

	void FixedUpdate () {
		if (isChattingReference == null) {
			return;
		}
		if (isChattingReference.name == "True"){
			renderer.enabled = true;
		} 
		else {
			renderer.enabled = false;
		}
	}
}
