using UnityEngine;

// Static class with helper methods for immediate-mode 2D drawing.
public static class Drawing
{
	private static Texture2D m_texture_point;

	// Texture for a single (white) pixel.
	private static Texture2D TexturePoint
	{
		get
		{
			// Created lazily once and reused by every draw call.
			if( m_texture_point == null )
			{
				m_texture_point = new Texture2D(1, 1, TextureFormat.ARGB32, true);
				m_texture_point.SetPixel(0, 0, Color.white);
				m_texture_point.Apply();
				// Point filtering keeps the stretched single pixel a flat color.
				m_texture_point.filterMode = FilterMode.Point;
			}
			return m_texture_point;
		}
		
	}

	// Draws a line with a given color.
	public static void DrawLine(Vector2 p_a, Vector2 p_b, float p_width, Color p_color)
	{
		Color old_color = GUI.color;
		GUI.color = p_color;
		DrawLine(p_a, p_b, p_width);
		GUI.color = old_color;
	}

	/*
	 * Draws a line using the current GUI.color.
	 * 
	 * Lines are drawed using a single-color 1x1 Texture.
	 * A translation matrix is set and then, the line is rotated around its start point.
	 * 
	 * If you want to draw multiple lines, every time you call Drawing.DrawLine you incur in an overhead,
	 * so it can be a rasterization bottleneck in some circumstances.
	 */
	public static void DrawLine(Vector2 p_a, Vector2 p_b, float p_width)
	{
		// Compute direction between points.
		Vector2 direction = p_b - p_a;
		
		// Compute the angle.
		float angle = Vector2.Angle(direction, Vector2.right) * (p_a.y <= p_b.y ? 1 : -1);

		// Save GUI Matrix.
		Matrix4x4 saveMatrix = GUI.matrix;

		// Translate to the start point and rotate around it.
		Vector2 pivot = p_a;
		GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.identity, Vector3.one);
		GUIUtility.RotateAroundPivot(angle, pivot);

		// Concatenate with the saved matrix.
		GUI.matrix = saveMatrix * GUI.matrix;

		// Finally, draw the raster line (texture).
		GUI.DrawTexture(new Rect(0f, -p_width / 2, direction.magnitude, p_width), TexturePoint);

		// Restore GUI matrix.
		GUI.matrix = saveMatrix;
	}
	
	// Draws a bezier.
	public static void DrawBezier(Vector2 p_p1, Vector2 p_tangent1, Vector2 p_p2, Vector2 p_tangent2, float p_width, int p_segments)
	{
		Vector2 last_point = Bezier.Cubic(p_p1, p_tangent1, p_p2, p_tangent2, 0f);
		// Draws p_segments straight pieces; zero or fewer draws nothing.
		for(int i = 1; i <= p_segments; i++)
		{
			float t = (float)i / p_segments;
			Vector2 point = Bezier.Cubic(p_p1, p_tangent1, p_p2, p_tangent2, t);
			DrawLine(last_point, point, p_width);
			last_point = point;
		}
	}
	
	// Draws a bezier with a given color.
	public static void DrawBezier(Vector2 p_p1, Vector2 p_tangent1, Vector2 p_p2, Vector2 p_tangent2, float p_width, int p_segments, Color p_color)
	{
		Color old_color = GUI.color;
		GUI.color = p_color;
		DrawBezier(p_p1, p_tangent1, p_p2, p_tangent2, p_width, p_segments);
		GUI.color = old_color;
	}

	// Draws an unfilled rectangle with a given color.
	public static void DrawRect(Rect p_r, float p_line_width, Color p_color)
	{
		Color old_color = GUI.color;
		GUI.color = p_color;
		DrawRect(p_r, p_line_width);
		GUI.color = old_color;
	}

	// Draws an unfilled rectangle.
	public static void DrawRect(Rect p_r, float p_line_width)
	{
		// Vertices are assumed to come in order around the rectangle, so consecutive pairs form
		// its edges.
		Vector2[] vertices = MathUtils.RectVertices(p_r);
		DrawLine(vertices[0], vertices[1], p_line_width);
		DrawLine(vertices[1], vertices[2], p_line_width);
		DrawLine(vertices[2], vertices[3], p_line_width);
		DrawLine(vertices[3], vertices[0], p_line_width);
	}

	// Draws a filled rectangle with a given outline color and width.
	public static void DrawSolidRectOutline(Rect p_rect, Color p_outline_color, float p_outline_width)
	{
		// The fill uses the current GUI.color; only the outline switches to the given color.
		GUI.DrawTexture(p_rect, TexturePoint);
		Color old_color = GUI.color;
		GUI.color = p_outline_color;
		Drawing.DrawRect(p_rect, p_outline_width);
        GUI.color = old_color;
	}

	public static void DrawSolidRect(Rect p_rect)
	{
		GUI.DrawTexture(p_rect, TexturePoint);
	}

	public static void DrawSolidRect(Rect p_rect, Color p_color)
	{
		Color old_color = GUI.color;
		GUI.color = p_color;
		GUI.DrawTexture(p_rect, TexturePoint);
        GUI.color = old_color;
	}
}
