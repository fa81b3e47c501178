/*
 * Thin wrappers over Unity's Debug.Log, LogWarning and LogError that share one formatting step.
 */
using UnityEngine;

// класс для вывода логов
public static class Logs {
	public static void Log(string formatedText, params object[] parameters) {
		Debug.Log(GetText(formatedText, parameters));
	}
	
	public static void LogW(string formatedText, params object[] parameters) {
		Debug.LogWarning(GetText(formatedText, parameters));
	}
	
	public static void LogE(string formatedText, params object[] parameters) {
		Debug.LogError(GetText(formatedText, parameters));
	}

	/// <summary>
	/// With no arguments the text is passed through unformatted, so literal braces can't raise a
	/// FormatException.
	/// </summary>
	private static string GetText(string formatedText, params object[] parameters) {
		return parameters.Length > 0 ? string.Format(formatedText, parameters) : formatedText;
	}
}
