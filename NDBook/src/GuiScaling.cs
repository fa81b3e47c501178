using UnityEngine;

/// <summary>
/// Service class for scaling GUI base on current screen resolution.
/// </summary>
public static class GuiScaling
{
	/// <summary>
	/// Set scaling rule for the specified screen.
	/// </summary>
	/// <param name="p_screen">Screen.</param>
	public static void SetScreenScaling(GuiScreen p_screen)
	{
		SetScaling(p_screen.NativeWidth, p_screen.NativeHeight, p_screen.ScaleMode);
	}

	/// <summary>
	/// Evaluate GUI matrix for the specified screen.
	/// </summary>
	/// <returns>GUI matrix for the specified screen</returns>
	/// <param name="p_screen">Screen.</param>
	public static Matrix4x4 EvalGUIScreenMatrix(GuiScreen p_screen)
	{
		return EvalGUIMatrix(p_screen.NativeWidth, p_screen.NativeHeight, p_screen.ScaleMode);
	}

	/// <summary>
	/// Evaluate GUI matrix for screen with the specified height and width and scaling rule.
	/// </summary>
	/// <returns> GUI matrix for the screen with the specified height and width and scaling rule.</returns>
	/// <param name="p_base_width">Base width.</param>
	/// <param name="p_base_height">Base height.</param>
	/// <param name="p_scale_mode">Scale mode.</param>
	public static Matrix4x4 EvalGUIMatrix(float p_base_width, float p_base_height, GuiScaleMode p_scale_mode)
	{
		// Builds a translate-and-scale matrix mapping base-size GUI coordinates onto the rectangle
		// chosen by the scale mode.
		Vector3 p = Vector3.zero;
		Vector3 s = Vector3.one;
		var sr = ScreenRect(p_base_width, p_base_height, p_scale_mode);

		p.x = sr.xMin;
		p.y = sr.yMin;
		// Example: base 800x600 in Center mode on 1920x1080 gives a 1440x1080 rect at x 240, so
		// the scale is 1.8 on both axes.
		s.x = sr.width / p_base_width;
		s.y = sr.height / p_base_height;

		return Matrix4x4.TRS(p, Quaternion.identity, s);
	}

	/// <summary>
	/// Sets the scaling rule.
	/// </summary>
	/// <param name="p_base_width">Base width.</param>
	/// <param name="p_base_height">Base height.</param>
	/// <param name="p_scale_mode">Scale mode.</param>
	public static void SetScaling(float p_base_width, float p_base_height, GuiScaleMode p_scale_mode)
	{
		// GUI.matrix affects all IMGUI drawing that follows in the current OnGUI call.
		GUI.matrix = EvalGUIMatrix(p_base_width, p_base_height, p_scale_mode);
	}

	/// <summary>
	/// Clear the scaling GUI rule.
	/// </summary>
	public static void SetNoScaling()
	{
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
	}

	/// <summary>
	/// Evaluate screen rectangle for GUI by specified scaling rule and initial screen width and height.
	/// </summary>
	/// <returns>The rect.</returns>
	/// <param name="p_w">The width.</param>
	/// <param name="p_h">The height.</param>
	/// <param name="p_scale_mode">Scale mode.</param>
	private static Rect ScreenRect(float p_w, float p_h, GuiScaleMode p_scale_mode)
	{
		Rect screenRect = new Rect();
		screenRect.yMin = screenRect.xMin = 0.0f;

		// Aspect ratio of the base canvas, compared with the display's aspect.
		var baseWideToHeight = p_w / p_h;
		var wideToHeight = (float)Screen.width / Screen.height;

		switch (p_scale_mode)
		{
			case GuiScaleMode.Stretch:
				// Compress width by screen wh ratio.
				var sizeCompression = wideToHeight / baseWideToHeight;
				// This reduces to Screen.width, so Stretch always fills the whole display and
				// distorts the aspect.
				screenRect.xMax = Screen.height * baseWideToHeight * sizeCompression;
				screenRect.yMax = Screen.height;
				break;

			case GuiScaleMode.Crop:
				screenRect.xMin = 0;
				screenRect.yMin = 0;
				screenRect.yMax = Screen.height;
				// Fits to height first; if that is too narrow, fits to width, so the rect covers
				// the display and overflow is split evenly off both sides.
				screenRect.xMax = screenRect.yMax * baseWideToHeight;
				// Assure that rectangle contains the screen and there is no empty area.
				if (screenRect.xMax < Screen.width)
				{
					screenRect.xMax = Screen.width;
					screenRect.yMax = screenRect.xMax / baseWideToHeight;
				}
				// Correct shifting relative to screen center.
				if (screenRect.xMax > Screen.width)
				{
					var shiftX = (screenRect.xMax - Screen.width) / 2;
					screenRect.xMin = -shiftX;
					screenRect.xMax -= shiftX;
				}
				else if (screenRect.yMax > Screen.height)
				{
					var shiftY = (screenRect.yMax - Screen.height) / 2;
					screenRect.yMin = -shiftY;
					screenRect.yMax -= shiftY;
				}
				break;

			case GuiScaleMode.Center:
				// Place initial rectangle in width area.
				screenRect.xMin = 0;
				// Fits to width first and letterboxes vertically; if that is too tall, fits to
				// height and pillarboxes instead.
				screenRect.xMax = Screen.width;
				// Scale rect by our scaling rule.
				screenRect.yMax = screenRect.xMax / baseWideToHeight;
				// Place rectangle into screen center.
				float shift = (Screen.height - screenRect.yMax) / 2;
				screenRect.yMin = shift;
				screenRect.yMax += shift;
				// If we are here, then rectangle is bigger, than screen.
				// Thus scale by height.
				if (screenRect.yMax > Screen.height)
				{
					screenRect.yMin = 0;
					screenRect.yMax = Screen.height;
					screenRect.xMax = screenRect.yMax * baseWideToHeight;
					shift = (Screen.width - screenRect.xMax) / 2;
					screenRect.xMin = shift;
					screenRect.xMax += shift;
				}
				break;
		}

		return screenRect;
	}

	/// <summary>
	/// Transforms rectangle to specified screen GUI .
	/// </summary>
	/// <param name="p_screen">Screen.</param>
	/// <param name="p_rect">Rectangle to transform.</param>
	public static Rect TransformRect(GuiScreen p_screen, Rect p_rect)
	{
		// Maps a rect from base canvas coordinates to display pixels using the screen's current
		// matrix.
		Matrix4x4 m = EvalGUIScreenMatrix(p_screen);
		var p0 = Vector3.zero;
		p0.x = p_rect.xMin;
		p0.y = p_rect.yMin;
		p0 = m.MultiplyPoint(p0);

		var p1 = Vector3.zero;
		p1.x = p_rect.xMax;
		p1.y = p_rect.yMax;
		p1 = m.MultiplyPoint(p1);

		var rect = new Rect();
		rect.xMin = p0.x;
		rect.yMin = p0.y;
		rect.xMax = p1.x;
		rect.yMax = p1.y;

		return rect;
	}

	public enum GuiScaleMode
	{
		/// <summary>
		/// Scale stretches screen to specified height and width GUI by XY dimension.
		/// </summary>
		Stretch,
		/// <summary>
		/// Scale crops GUI to the screen keeping GUI aspect.
		/// </summary>
		Crop,
		/// <summary>
		/// Scale places GUI at the screen center by vertical or horizontal keeping GUI aspect.
		/// </summary>
		Center
	}
}
