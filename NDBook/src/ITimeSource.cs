
/// Определяет контракт источника системного времени.
public interface ITimeSource
{
	/// Возвращает текущее системное время.
	float CurrentTime { get; }
}
