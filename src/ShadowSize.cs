/*
 * Copies the parent's GUIText text, font size and offset onto this object's GUIText, shifted 2
 * pixels right and down, while a hidden, focused text field of up to 75 characters edits the
 * parent text.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ShadowSize : MonoBehaviour
{
    private GUIText mainText;

    public ShadowSize()
    {
    }

    private void Awake()
    {
        this.mainText = this.transform.parent.GetComponent<GUIText>();
        this.mainText.richText = true;
    }

    private void OnGUI()
    {
        GUI.FocusControl("ChatField");
        GUI.SetNextControlName("ChatField");
        // The zero-size rect hides the field while it still receives keystrokes.
        this.mainText.text = GUI.TextField(new Rect(0f, 0f, 0f, 0f), this.mainText.text, 75);
        base.guiText.text = this.mainText.text;
    }

    private void Update()
    {
        if (base.guiText.fontSize != this.mainText.fontSize)
        {
            base.guiText.fontSize = this.mainText.fontSize;
        }
        if (base.guiText.pixelOffset != this.mainText.pixelOffset)
        {
            base.guiText.pixelOffset = this.mainText.pixelOffset;
            base.guiText.pixelOffset = new Vector2(base.guiText.pixelOffset.x + 2f, base.guiText.pixelOffset.y - 2f);
        }
    }
}
