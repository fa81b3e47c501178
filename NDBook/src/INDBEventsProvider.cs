using System.Collections.Generic;
using UnityEngine;

/// Предоставляет возможность компонентам, имеющим возможность
/// подключения "когда что-то случилось" - действий еще какие-либо
/// компоненты, позволить привязывать к себе дополнительных обработчиков.
public interface INDBEventsProvider
{
	/// Возвращает список событий, которые генерирует объект по требованию игроков.
	IList<INDBEventDesc> ExposedEvents { get; }

	/// Позволяет привязать действие к объекту.
	void AddAction(NDBActionDesc p_action_desc);
	
	/// Позволяет удалить действие от объекта.
	void RemoveAction(NDBActionDesc p_action_desc);
	
	/// Возвращает список привязанных действий к объекту.
	IList<NDBActionDesc> AttachedActions { get; }
}
