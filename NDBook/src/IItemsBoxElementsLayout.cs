using System.Collections.Generic;
using UnityEngine;

/// Интерфейс для объекта, который заполняет список (ItemsBox).
public interface IItemsBoxElementsLayout
{
	/// Рассчитывает расположение объектов в заданном прямоугольнике.
	List<Rect> EvaluateItemsPlaces(Rect placement, List<IItemsBoxElement> items);
}
