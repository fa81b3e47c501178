using Wintellect.PowerCollections;

/// Определяет контракт объекта, представляющего источник
/// текстовых данных для игры.
public interface ITextSource
{
	/// Возвращает текст, представленный заданным полем.
	string GetText(string p_field_name); 
}
