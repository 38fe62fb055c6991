/*
 * Draws a 60 by 60 crosshair at the centre of the screen on each GUI pass, picking the texture
 * from the root's tag and from the names of the selected weapon, secondary weapon and scope
 * objects. A root tagged Remote draws nothing. When currentCrosshair ends up null, nothing is
 * drawn.
 */
using UnityEngine;

[System.Serializable]
public class crosshair : UnityEngine.MonoBehaviour
{

	public UnityEngine.Texture crosshairTexture;

	public UnityEngine.Texture shotgunCrosshair;

	public UnityEngine.Texture jetCrosshair;

	public UnityEngine.GameObject selectedWeapon;

	public UnityEngine.GameObject secondaryWeapon;

	public UnityEngine.GameObject scope;

	private UnityEngine.Vector3 position = default(UnityEngine.Vector3);

	private float xOffsetSpeed;

	private float yOffsetSpeed;

	private UnityEngine.GameObject player;

	private UnityEngine.Vector2 crosshairCenter;

	private UnityEngine.Texture currentCrosshair;

	public crosshair()
	{
		crosshairCenter = new UnityEngine.Vector2(0.5f, 0.5f);
	}

	public void Awake()
	{
		player = this.transform.root.gameObject;
	}

	public void OnGUI()
	{
		if (this.transform.root.tag == "Remote") return;
        UnityEngine.Color c;
        c = UnityEngine.GUI.color;
        // Alpha 0.9 stays on GUI.color, so the crosshair drawn below uses it.
        c.a = 0.9f;
        UnityEngine.GUI.color = c;
		if (this.transform.root.tag != "Jet" || this.player.transform.parent.tag == "Jet")
		{
			// When the secondary weapon's name contains False, the selected weapon decides the
			// texture. Otherwise the secondary's own name decides it.
			if ((this.secondaryWeapon.name.Contains("False")))
			{
				if (((this.selectedWeapon.name == "SniperRifle" || this.selectedWeapon.name == "RailRifle")))
				{
					// Sniper and rail rifles show the crosshair only while the scope object is
					// named True.
					if (this.scope.name == "True")
					{
						currentCrosshair = crosshairTexture;
					}
					else
					{
						currentCrosshair = null;
					}
				}
				else
				{
					if (((this.selectedWeapon.name == "Shotgun" || this.selectedWeapon.name == "FlameThrower" || this.selectedWeapon.name == "RocketLauncher")))
					{
						currentCrosshair = shotgunCrosshair;
					}
					else
					{
						currentCrosshair = crosshairTexture;
					}
				}
			}
			else
			{
				if (this.secondaryWeapon.name != "PortableShield")
				{
					currentCrosshair = crosshairTexture;
				}
				else
				{
					currentCrosshair = null;
				}
			}
		}
		else
		{
			currentCrosshair = jetCrosshair;
		}
        // Integer halves minus 30 centre the box, e.g. 1920 by 1080 puts its corner at 930, 510.
        if ((currentCrosshair != null)) UnityEngine.GUI.DrawTexture(new UnityEngine.Rect((float)(UnityEngine.Screen.width / 2 - 30),(float)(UnityEngine.Screen.height / 2 - 30), 60, 60), currentCrosshair, UnityEngine.ScaleMode.StretchToFill);
	}

}
