using System;
using UnityEngine;

// Структура для инкапсуляции параметров, передаваемых при выполнении асинхронного
// вызова события.
internal struct AsyncEventParameter<R, P>
{
	/// <summary>
	/// Возвращает или устанавливает отправителя события.
	/// </summary>
	public object Sender;
	
	/// <summary>
	/// Возвращает или устанавливает значение параметра события.
	/// </summary>
	public P Value;
	
	/// <summary>
	/// Возвращает или устанавливает обработчик результата события.
	/// </summary>
	public Events.EventHandler<R> ResultHandler;
}
