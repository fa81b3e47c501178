using UnityEngine;

/// Интерфейс для объекта, предоставляющего возможность использовать
/// таймер.
public interface ITimer
{
	/// Приостанавливает таймер. 
	void Pause(bool p_pause);

	/// Уничтожает таймер.
	void Destroy();
}
