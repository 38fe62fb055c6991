/*
 * Scrolls the main texture of the renderer's first material by uvAnimationRate units per second;
 * the offset keeps growing while the renderer is hidden, so it does not jump back when shown
 * again.
 */
using UnityEngine;

public class AnimatedUVs : MonoBehaviour 
{
	public Vector2 uvAnimationRate = new Vector2 (1.0f, 0.0f);
    private Vector2 uvOffset = Vector2.zero;
	private string textureName = "_MainTex";
	private int materialIndex = 0;
	
	private void LateUpdate () 
	{
	    uvOffset += uvAnimationRate * Time.deltaTime;
	    if (renderer.enabled)
	    {
	        renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
	    }
	}
}
