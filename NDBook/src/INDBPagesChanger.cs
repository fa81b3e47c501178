using System;
using UnityEngine;

/// <summary>
/// Direction passed to INDBPagesChanger.StartPageChanging.
/// </summary>
public enum PageChangingDirection
{
	NextPage,
	PrevPage,
}

/// <summary>
/// Reported to the changing-done callback: whether the page was actually turned.
/// </summary>
public enum PageChangingResult
{
	IsChanged,
	IsNotChanged,
}

/// Интерфейс для объекта, реализующего "эффект" переворота страницы книги.
public interface INDBPagesChanger
{
	/// Устанавливает размер книги.
	void SetPageSize(int p_width, int p_height);

	/// Начинает смену страницы.
	void StartPageChanging(Texture p_page1, 
	                       Texture p_page2, 
	                       PageChangingDirection p_changing_direction,
	                       Func<float> p_control_callback,
	                       Action<PageChangingResult> p_changing_done_callback);
}
