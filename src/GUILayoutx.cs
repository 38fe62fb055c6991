/*
 * Draws a vertical list of clickable rows for GUIContent or string items and returns the updated
 * selection index. Shorter overloads fill in the "List Item" style from the current skin and no
 * callback, then defer to the full version for the same item type. The full version must run on
 * every OnGUI event: it reserves each row's rect, handles mouse presses by changing the selection
 * or firing the callback, and draws rows on repaint.
 */
using UnityEngine;

public class GUILayoutx {
    /// <summary>
    /// Receives the index of the row that was double-clicked.
    /// </summary>
    public delegate void DoubleClickCallback(int index);

    public static int SelectionList(int selected, GUIContent[] list)
    {
        return SelectionList(selected, list, "List Item", null);
    }


    public static int SelectionList(int selected, GUIContent[] list, GUIStyle elementStyle)
    {
        return SelectionList(selected, list, elementStyle, null);
    }


    public static int SelectionList(int selected, GUIContent[] list, DoubleClickCallback callback)
    {
        return SelectionList(selected, list, "List Item", callback);
    }

    public static int SelectionList(int selected, GUIContent[] list, GUIStyle elementStyle, DoubleClickCallback callback)
    {
        for (int i = 0; i < list.Length; i++)
        {
            // Called on every event so each pass reserves the same rows in the same order.
            Rect r = GUILayoutUtility.GetRect(list[i], elementStyle);
            bool hover = r.Contains(Event.current.mousePosition);
            // A single click selects row i, and Use() consumes the event so other controls ignore
            // it.
            if (hover && Event.current.type == EventType.MouseDown && Event.current.clickCount == 1)
            {
                selected = i;
                Event.current.Use();
            }
            else if (hover && callback != null && Event.current.type == EventType.MouseDown && Event.current.clickCount == 2)
            {
                Debug.Log("Works !");
                callback(i);
                Event.current.Use();
            }
            else if (Event.current.type == EventType.Repaint)
            {
                // Only the repaint pass draws, showing the row as hovered and, when its index
                // equals selected, as on.
                elementStyle.Draw(r, list[i], hover, false, i == selected, false);
            }
        }
        return selected;
    }
	
	
	public static int SelectionList(int selected, string[] list)
    {
        return SelectionList(selected, list, "List Item", null);
    }


    public static int SelectionList(int selected, string[] list, GUIStyle elementStyle)
    {
        return SelectionList(selected, list, elementStyle, null);
    }


    public static int SelectionList(int selected, string[] list, DoubleClickCallback callback)
    {
        return SelectionList(selected, list, "List Item", callback);
    }

    public static int SelectionList(int selected, string[] list, GUIStyle elementStyle, DoubleClickCallback callback)
    {
        for (int i = 0; i < list.Length; i++)
        {
            Rect r = GUILayoutUtility.GetRect(new GUIContent(list[i]), elementStyle);
            bool hover = r.Contains(Event.current.mousePosition);
            // Any press on a hovered row selects it, so the callback branch below fires only on
            // the release of a double click.
            if (hover && Event.current.type == EventType.MouseDown)
            {
                selected = i;
                Event.current.Use();
            }
            else if (hover && callback != null && Event.current.type == EventType.MouseUp && Event.current.clickCount == 2)
            {
                callback(i);
                Event.current.Use();
            }
            else if (Event.current.type == EventType.Repaint)
            {
                elementStyle.Draw(r, list[i], hover, false, i == selected, false);
            }
        }
        return selected;
    }
}
