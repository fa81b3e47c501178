/// Режим работы потока чтения/записи.
internal enum RWStreamMode
{
	/// <summary>
	/// None means the stream is neither reading nor writing.
	/// </summary>
	None = 0,
	Read = 1,
	Write = 2,
}
