/*
 * Draws a spinning loading icon in the bottom-right corner while WWWManager reports active
 * requests, fetching that list on every GUI pass. Basic mode draws one icon; extended mode draws
 * one icon per request going leftward, with a hover window showing its URL and progress.
 */
using UnityEngine;

/// Предоставляет методы, позволяющие проверить состояние
/// и получить результат выполнения WWW-запросов.
public class WWWManagerGui : MonoBehaviour
{
	/// Показывает/прячет информацию о текущих запросах.
	public bool ShowGUI = true;
	/// Показывает расширенную информацию о текущих запросах. 
	public bool ExtendedGUI;
	/// Картинка, отображаемая, если идет один или несколько запросов.
	public Texture2D LoadImage;

	/// <summary>
	/// Rotation angle in degrees, advanced by 120 per second and wrapped to stay within 0..360.
	/// </summary>
	private float cdRot;

	private void OnGUI()
	{
		if (!this.ShowGUI)
		{
			return;
		}
		GUI.depth = -50;
		WWW[] allWWW = WWWManager.Instance.GetActiveWWW();
		if (this.LoadImage != null && allWWW != null && allWWW.Length > 0)
		{
			Rect rct = new Rect();
			rct.xMin = 0f;
			rct.xMax = 60f;
			rct.yMin = 0f;
			rct.yMax = 60f;
			
			// Basic draw.
			if (!this.ExtendedGUI)
			{
				GUI.matrix = GetImageMatrix(0, this.cdRot, rct);
				GUI.DrawTexture(rct, this.LoadImage);	
			}
			else
			// Extended draw.
			{
				Vector2 mousePos = Input.mousePosition;
				// Input measures y from the bottom of the screen, while GUI rects measure it from
				// the top.
				mousePos.y = Screen.height - mousePos.y;
				// Draw icons to show current requests.
				for (int i = 0; i < allWWW.Length; i++)
				{
					GUI.matrix = GetImageMatrix(i, this.cdRot, rct);
					GUI.DrawTexture(rct, this.LoadImage);
					// Get icon rect.
					Rect icon = GetImageRect(i, rct);
					if (icon.Contains(mousePos))
					{
						// The matrix is reset so the highlight box and info window are drawn
						// unrotated.
						GUI.matrix = Matrix4x4.identity;
						GUI.Box(GetImageRect(i, rct), string.Empty);
						icon.x = 10;
						icon.height = 80;
						// Places the 80-pixel-high info window 20 pixels above the icon.
						icon.y -= icon.height + 20;
						icon.width = Screen.width - 20;
						var www = allWWW[i];
						GUI.Window(i, icon, (index) =>
						{
							var rect = new Rect(10, 10, Screen.width - 30, 150);
							GUI.Label(rect, 
							          string.Format("Request [{0}], {1}%", 
							              www.url, www.progress * 100f));
						},
						"info");
					}
				}
			}

			// Rotate the load image.
			this.cdRot += Time.deltaTime * 120;
			if (this.cdRot > 360)
			{
				this.cdRot -= 360;
			}
		}
	}

	
	/// <summary>
	/// Moves the rect's center to the origin, rotates it by rotAngle, then moves it into the slot
	/// for index, counted leftward from the bottom-right corner with 10-pixel gaps. Example: an
	/// 800x600 screen, a 60x60 rect and index 1 give a center of (690, 560).
	/// </summary>
	private static Matrix4x4 GetImageMatrix(int index, float rotAngle, Rect rect)
	{
		Rect r = rect;
		Vector3 v = Vector3.zero;
		v.x = -(r.xMax - r.xMin)/2;
		v.y = -(r.yMax - r.yMin)/2;
		Matrix4x4 m1 = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0,0,rotAngle), Vector3.one);
		Matrix4x4 m2 = Matrix4x4.TRS(v, Quaternion.identity, Vector3.one);
		v.x = Screen.width + v.x - 10 - index * (rect.width + 10);
		v.y = Screen.height + v.y - 10;
		Matrix4x4 m3 = Matrix4x4.TRS(v, Quaternion.identity, Vector3.one);
		return (m3 * (m1 * m2));
	}

	/// <summary>
	/// Returns the same slot as GetImageMatrix without rotation, for hit testing; in the example
	/// above this is x 660..720 and y 530..590.
	/// </summary>
	private static Rect GetImageRect(int index, Rect rect)
	{
		Rect r = rect;
		Vector3 v = Vector3.zero;
		v.x = -(r.xMax - r.xMin);
		v.y = -(r.yMax - r.yMin);
		v.x = Screen.width + v.x - 10 - index * (rect.width + 10);
		v.y = Screen.height + v.y - 10;
		r.x += v.x;
		r.y += v.y;
		return r;
	}
}
