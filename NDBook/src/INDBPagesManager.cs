using System;
using System.Collections;
using UnityEngine;

/// Интерфейс для объекта, осуществляющего управление страниц
/// электронной книги.
public interface INDBPagesManager
{
	/// Возвращает количество страниц.
	int PagesCount { get; }

	/// Поместяет страницу в ресурс и вызывает делегат,
	/// в котором обрабатывается полученная страница.
	IEnumerator AcquirePageRoutine(int p_index, Action<NDBPage> p_callback);
	
	/// Возвращает контроллер страницы в систему. Предворительно
	/// контроллер должен быть получен от системы.
	void ReleasePage(NDBPage p_page);
}

/// Интерфейс для объекта, предоставляющего набор страниц.
public interface INDBPagesSource
{
	/// Возвращает количество страниц.
	int PagesCount { get; } 
	
	/// Поместяет префаб страницы в ресурс и вызывает делегат,
	/// в котором обрабатывается полученный префаб.
	IEnumerator AcquirePagePrefabRoutine(int p_page_index, 
	                                     Action<GameObject> p_callback);
	
	/// Возвращает префаб страницы системе. 
	void ReleasePrefab(GameObject p_prefab);
}
