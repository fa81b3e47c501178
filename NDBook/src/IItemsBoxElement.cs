using UnityEngine;

/// Интерфейс для объектов, которые могут быть добавлены в список (ItemsBox).
public interface IItemsBoxElement
{
	/// Запрашивает у объекта его ширину и высоту.
	Vector2 Size { get; }

	/// Отображает на экране объект.
	void Draw(Rect rect);
}
