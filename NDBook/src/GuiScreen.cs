using System;
using UnityEngine;

/// <summary>
/// Screen is a service class extending MonoBehaviour for easy GUI management.
/// </summary>
public abstract class GuiScreen : MonoBehaviour
{
	/// <summary>
	/// Flag what determines if screen dimension frame should be drawn
	/// (useful for debugging and placing GUI elements)
	/// </summary>
	public bool DrawDebugFrame = false;

	/// <summary>
	/// Implementation of this method should represent GUI drawing logic of the screen.
	/// </summary>
	protected abstract void DrawGui();

	/// <summary>
	/// Width in pixels of the screen canvas.
	/// </summary>
	public float NativeWidth = 800;

	/// <summary>
	/// Height in pixels of the screen canvas.
	/// </summary>
	public float NativeHeight = 600;

	/// <summary>
	/// GUI scaling rule for specified screen canvas size.
	/// </summary>
	public GuiScaling.GuiScaleMode ScaleMode = GuiScaling.GuiScaleMode.Center;

	/// <summary>
	/// Evaluate rectangle by specified central position and rectangle size.
	/// </summary>
	/// <returns>The rectangle.</returns>
	/// <param name="p_screen">Screen to evaluate scalings etc.</param>
	/// <param name="p_width"> Rectangle width.</param>
	/// <param name="p_height">Rectangle height.</param>
	public static Rect CenterRect(GuiScreen p_screen, float p_width, float p_height)
	{
		// Result is in the screen's base canvas coordinates, not display pixels.
		return new Rect
		{
			x = (p_screen.NativeWidth - p_width) / 2,
			y = (p_screen.NativeHeight - p_height) / 2,
			width = p_width,
			height = p_height
		};
	}
	
	/// <summary>
	/// Transforms display point to the screen canvas.
	/// </summary>
	/// <returns>Display point transoformed to the screen canvas.</returns>
	/// <param name="p_p">Point to transform.</param>
	public Vector3 DisplayPoint(Vector3 p_p)
	{
		// Input.mousePosition has y pointing up, while IMGUI has y pointing down, so y is flipped
		// before the inverse GUI matrix is applied.
		Vector2 p = p_p;
		p.y = Screen.height - p.y;
		Vector4 v = Vector4.zero;
		v.x = p.x;
		v.y = p.y;
		// Transform point to position relative to the screen.
		var m = GuiScaling.EvalGUIScreenMatrix(this);
        v = m.inverse.MultiplyPoint(v);
		// Transform point to the screen space.
		Vector2 sp = Vector2.zero;
		sp.x = v.x;
		sp.y = v.y;
		return sp;
	}

    /// <summary>
    /// Transforms screen point to the display.
    /// </summary>
    /// <returns>Screen point transoformed to the display coordinates.</returns>
    /// <param name="p_p">Point to transform.</param>
    public Vector3 ScreenPoint(Vector3 p_p)
    {
        // Applies the GUI matrix directly, without the y flip done in DisplayPoint, so the input
        // must already be in GUI orientation, and so is the result.
        var m = GuiScaling.EvalGUIScreenMatrix(this);
        return m.MultiplyPoint(p_p);
    }

	/// <summary>
	/// Gets the mouse position relative to the screen.
	/// </summary>
	/// <value>The mouse position relative to the screen.</value>
	public Vector2 ScreenMousePosition { get { return DisplayPoint(Input.mousePosition); } }

	private void OnGUI()
	{
		// Scaling is set before any drawing, so DrawGui and the debug frame use base canvas
		// coordinates.
		GuiScaling.SetScreenScaling(this);

		BeforeDraw();

        DrawGui();

		AfterDraw();

		// The frame outlines the base canvas after scaling, showing where the canvas lands on the
		// display.
		if(DrawDebugFrame){
			// Draw top.
			GUI.Box(new Rect(1, 1, NativeWidth - 2, 2), String.Empty);
			// Draw bottom.
			GUI.Box(new Rect(1, NativeHeight - 2, NativeWidth - 2, 2), String.Empty);
			// Draw left.
			GUI.Box(new Rect(1, 1, 2, NativeHeight - 2), String.Empty);
			// Draw right.
			GUI.Box(new Rect(NativeWidth - 2, 1, 2, NativeHeight - 2), String.Empty);
		}
	}

	/// <summary>
	/// Callback method to do stuff before GUI draw.
	/// </summary>
	protected virtual void BeforeDraw()
	{
	}

	/// <summary>
	/// Callback method to do stuff after GUI draw.
	/// </summary>
	protected virtual void AfterDraw()
	{
	}
}
