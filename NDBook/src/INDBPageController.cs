using UnityEngine;

/// Интерфейс для объекта, управляющего страницами.
public interface INDBPageController
{
	/// Делает доступным переход на следующую страницу.
	void SetNextPageEnabled(bool p_enabled);
	/// Делает доступным переход на предыдущую страницу.
	void SetPrevPageEnabled(bool p_enabled);
}
