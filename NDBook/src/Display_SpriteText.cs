/*
 * Turns a sequence of coloured text pieces into one string for the SpriteText component on a game
 * object. Each non-empty piece is prefixed with an inline colour tag, and the pieces are joined in
 * order.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Display_SpriteText : IDisplayColoredText
{
    private static string FormatColorRGBA(Color c)
    {
        // Each channel is scaled to 0–255 and truncated by the byte cast, so 0.5 becomes 127 (7F)
        // and opaque red formats as [#FF0000FF].
        byte r = (byte) (c.r * 255);
        byte g = (byte) (c.g * 255);
        byte b = (byte) (c.b * 255);
        byte a = (byte) (c.a * 255);

        return string.Format("[#{0:X2}{1:X2}{2:X2}{3:X2}]", r, g, b, a);
    }

    public void DisplayText(GameObject gameObject, IEnumerable<ColoredText> text)
    {
        SpriteText text_obj = gameObject.GetComponent<SpriteText>();
        if (text_obj == null)
        {
            return;
        }

        StringBuilder sb = new StringBuilder();
        foreach (ColoredText inner_text in text)
        {
            if (!string.IsNullOrEmpty(inner_text.Text))
            {
                sb.Append(FormatColorRGBA(inner_text.TextColor));
                sb.Append(inner_text.Text);
            }
        }

        text_obj.Text = sb.ToString();
    }
}
