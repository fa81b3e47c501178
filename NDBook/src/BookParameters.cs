/*
 * Serializable book settings: name, target screen size and background color.
 */
using System;
using UnityEngine;

[Serializable]
public class BookParameters
{
	public string Name;
	public int Version; // Reserved
	public int ScreenWidth;
	public int ScreenHeight;
	public Color BackgroundColor;
}
