/*
 * A piece of text paired with the colour it is drawn in.
 */
using UnityEngine;

public class ColoredText
{
    public string Text;
    public Color TextColor;
}
