/// Интерфейс для объекта, выполняющего простое движение.
public interface IBasicMotion
{
	/// Запускает движение.
	void StartMotion();
}
