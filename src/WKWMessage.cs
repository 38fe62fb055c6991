/*
 * Lays out and fades in one kill-feed row: killer name, weapon icon, optional headshot icon,
 * middle text and victim name, each text with a one-pixel drop shadow. SetupMessage places the
 * pieces from right to left by a running offset, hiding any piece with empty text or no texture,
 * and restarts the fade when firstTime is set. MoveVertically sets the row's height and gives each
 * text its own material copy so per-row colours do not leak into other rows.
 */
using UnityEngine;
using System.Collections;

public class WKWMessage : MonoBehaviour
{
    public PlayerGUI.GUITextField killer;
    public PlayerGUI.GUITextField middleText;
    public PlayerGUI.GUITextField killed;
    public GUITexture weaponIcon;
    public GUITexture headshotIcon;

    /// <summary>
    /// Current alpha during the fade-in, from 0 up past 1.
    /// </summary>
    float colorFade;

    public void MoveVertically(int offset)
    {
        ShiftField(killer, offset);
        ShiftField(middleText, offset);
        ShiftField(killed, offset);

        // Icons sit 27 pixels below the text offset.
        weaponIcon.pixelInset = new Rect(weaponIcon.pixelInset.x, offset - 27, weaponIcon.pixelInset.width, weaponIcon.pixelInset.height);
        headshotIcon.pixelInset = new Rect(headshotIcon.pixelInset.x, offset - 27, headshotIcon.pixelInset.width, headshotIcon.pixelInset.height);
    }

    void ShiftField(PlayerGUI.GUITextField field, int offset)
    {
        field.main.pixelOffset = new Vector2(field.main.pixelOffset.x, offset);
        // Shadow follows the main text one pixel right and one pixel down.
        field.shadow.pixelOffset = new Vector2(field.main.pixelOffset.x + 1f, field.main.pixelOffset.y - 1f);
        // Copies the materials so colour changes in SetupMessage affect only this row.
        field.main.material = Instantiate(field.main.material) as Material;
        field.shadow.material = Instantiate(field.shadow.material) as Material;
    }

    public void SetupMessage(string killerText, Texture weapon, Texture headshot, string middle, string killedText, Color killerColor, Color killedColor, bool firstTime)
    {
        // Running distance from the right edge; each shown piece is placed at minus this value and
        // then widens it. Example: victim 80 wide gives 100, headshot adds 30 (icon at -130), a
        // 32-wide weapon adds 37 (-167), killer adds 5 (-172).
        int xOffset = 20;

        killed.main.text = killedText;
        killed.shadow.text = killedText;
        if (killedText != string.Empty)
        {
            killed.main.pixelOffset = new Vector2(-xOffset, killed.main.pixelOffset.y);
            killed.shadow.pixelOffset = new Vector2(killed.main.pixelOffset.x + 1f, killed.main.pixelOffset.y - 1f);
            killed.main.material.color = killedColor;
            killed.main.gameObject.SetActive(true);
            // Widen by the victim text's measured on-screen width so the next piece sits to its
            // left.
            xOffset += (int)killed.main.GetScreenRect().width;
        }
        else
        {
            killed.main.gameObject.SetActive(false);
        }

        middleText.main.text = middle;
        middleText.shadow.text = middle;
        if (middle != string.Empty)
        {
            middleText.main.pixelOffset = new Vector2(-xOffset, middleText.main.pixelOffset.y);
            middleText.shadow.pixelOffset = new Vector2(middleText.main.pixelOffset.x + 1f, middleText.main.pixelOffset.y - 1f);
            middleText.main.gameObject.SetActive(true);
            xOffset += (int)middleText.main.GetScreenRect().width;
        }
        else
        {
            middleText.main.gameObject.SetActive(false);
        }

        if (headshot != null)
        {
            // Headshot icon is drawn at a fixed 25 by 25 pixels.
            xOffset += 30;
            headshotIcon.texture = headshot;
            headshotIcon.pixelInset = new Rect(-xOffset, headshotIcon.pixelInset.y, 25f, 25f);
            headshotIcon.gameObject.SetActive(true);
        }
        else
        {
            headshotIcon.gameObject.SetActive(false);
        }

        if (weapon != null)
        {
            weaponIcon.texture = weapon;
            // Weapon icon keeps its texture size plus a five-pixel gap.
            xOffset += weapon.width + 5;
            weaponIcon.pixelInset = new Rect(-xOffset, weaponIcon.pixelInset.y, weapon.width, weapon.height);
            weaponIcon.gameObject.SetActive(true);
        }
        else
        {
            weaponIcon.gameObject.SetActive(false);
        }

        killer.main.text = killerText;
        killer.shadow.text = killerText;
        if (killerText != string.Empty)
        {
            xOffset += 5;
            killer.main.pixelOffset = new Vector2(-xOffset, killer.main.pixelOffset.y);
            killer.shadow.pixelOffset = new Vector2(killer.main.pixelOffset.x + 1f, killer.main.pixelOffset.y - 1f);
            killer.main.material.color = killerColor;
            killer.main.gameObject.SetActive(true);
        }
        else
        {
            killer.main.gameObject.SetActive(false);
        }

        // Only a new row restarts the fade; a relayout of an existing row keeps its current alpha.
        if (firstTime)
        {
            StopAllCoroutines();
            StartCoroutine(FadeColor());
        }
    }

    IEnumerator FadeColor()
    {
        colorFade = 0f;
        while (colorFade < 1f)
        {
            // Lerping toward 1.1 instead of 1 lets alpha actually reach 1 so the loop ends; each
            // frame closes about 7 times deltaTime of the remaining gap.
            colorFade = Mathf.Lerp(colorFade, 1.1f, Time.deltaTime * 7f);
            // Shadows fade in as black with the same alpha.
            Color tempBlack = new Color(0f, 0f, 0f, colorFade);

            killer.main.color = new Color(killer.main.color.r, killer.main.color.g, killer.main.color.b, colorFade);
            killer.shadow.color = tempBlack;

            headshotIcon.color = new Color(headshotIcon.color.r, headshotIcon.color.g, headshotIcon.color.b, colorFade);
            weaponIcon.color = new Color(weaponIcon.color.r, weaponIcon.color.g, weaponIcon.color.b, colorFade);

            middleText.main.color = new Color(middleText.main.color.r, middleText.main.color.g, middleText.main.color.b, colorFade);
            middleText.shadow.color = tempBlack;

            killed.main.color = new Color(killed.main.color.r, killed.main.color.g, killed.main.color.b, colorFade);
            killed.shadow.color = tempBlack;

            yield return null;
        }
    }
}
