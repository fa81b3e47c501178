using UnityEngine;

// класс для вывода логов
public static class Logs {
	public static void Log(string formatedText, params object[] parameters) {
		var text = GetText(formatedText, parameters);
		Debug.Log(text);
	}
	
	public static void LogW(string formatedText, params object[] parameters) {
		var text = GetText(formatedText, parameters);
		Debug.LogWarning(text);
	}
	
	public static void LogE(string formatedText, params object[] parameters) {
		var text = GetText(formatedText, parameters);
		Debug.LogError(text);
	}

	/// <summary>
	/// Without parameters the text is not passed to string.Format, so literal braces in a plain
	/// message do not throw.
	/// </summary>
	private static string GetText(string formatedText, params object[] parameters) {
		return parameters.Length > 0 ? string.Format(formatedText, parameters) : formatedText;
	}
}
