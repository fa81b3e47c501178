using UnityEngine;

/// Предоставляет возможность отображать текст, в котором отдельные
/// слова могут быть выделены цветом.
public interface IDisplayColoredText
{
	/// Отображает заданный текст на ранее подготовленном объекте.
	/// (См. метод InitializeTextObject у TextObjectRenderService.)
	void DisplayText(GameObject gameObject, 
	                 System.Collections.Generic.IEnumerable<ColoredText> text);
}
