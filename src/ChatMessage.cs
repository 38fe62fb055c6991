/*
 * Lays out one chat line: status, name and message texts placed left to right by their measured
 * screen widths, each copied onto a shadow text.
 */
using UnityEngine;

public class ChatMessage : MonoBehaviour
{
  public GUIText status, name, message, statusShadow, nameShadow, messageShadow;
  public Material WarmeriseRed, WarmeriseBlue, White;

  public void SetupMessage(string type, string nik, string text, Color color)
  {
    // Only an exact match to one of these three colors changes the name material; any other color
    // keeps the previous one.
    if(color == ColorHelper.SelrilioRed)
      name.material = WarmeriseRed;
    if(color == ColorHelper.SelrilioBlue)
      name.material = WarmeriseBlue;
    if(color == Color.white)
      name.material = White;
    
    status.text = type;
    name.text = nik;
    message.text = text;
    
    if(status.text.Length > 0)
      name.pixelOffset = new Vector2(status.pixelOffset.x + status.GetScreenRect().width + 5, name.pixelOffset.y);
    else
      name.pixelOffset = new Vector2(status.pixelOffset.x, name.pixelOffset.y);

    // Message starts 7 pixels past the name's right edge; e.g. a name at x 10 with width 40 puts
    // the message at 57.
    message.pixelOffset = new Vector2(name.pixelOffset.x + name.GetScreenRect().width + 7, message.pixelOffset.y);

    statusShadow.text = status.text;
    nameShadow.text = name.text;
    nameShadow.pixelOffset = new Vector2(name.pixelOffset.x + 1, nameShadow.pixelOffset.y);
    messageShadow.text = message.text;
    messageShadow.pixelOffset = new Vector2(message.pixelOffset.x + 1, messageShadow.pixelOffset.y);
  }
}
