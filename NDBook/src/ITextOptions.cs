using System.Collections.Generic;

/// Определяет контракт для отображения текстовых данных, необходимых
/// для отображения игровых текстов (таких как опции игрового процесса).
public interface ITextOptions
{
	/// Возвращает словарь, содержащий опции (ты как раз про них и прочитал).
	Dictionary<string, string> GetTextOptions(string p_text_name);
}
