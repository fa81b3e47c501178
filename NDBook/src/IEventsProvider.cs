using UnityEngine;

/// <summary>
/// Values are powers of two so options can be combined as bit flags.
/// </summary>
internal enum SendEventOptions : int
{
	RequireReceiver = 1,
	DontRequireReceiver = 2,
	DontShowDiagnosticMessage = 4,
	ProcessHandlersAnyway = RequireReceiver | 8
}

/// Определяет интерфейс для объекта, который хочет предоставить источник
/// событий. Другие объекты могут подписываться на события данного объекта.
interface IEventSubscriber
{
	/// Возвращает или задает приоритет обработчика событий.
	int Priority { get; set; }

	/// Делает невыгружаемыми подписку на события этого объекта.
	void DontUnload(bool dontUnload);

	/// Отменяет всю подписку на события этого объекта.
	void Unsubscribe();
}
