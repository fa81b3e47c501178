using System;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip;

/// Интерфейс для потока, в котором данные считываются.
public interface IStreamReader
{
	/// Считывает из потока блок байтов, записывая его в заданный массив.
	void ReadRaw(byte[] buffer, int offset, int count);
	
	/// Считывает из потока булево значение.
	bool ReadBool();
	
	/// Считывает из потока байт.
	byte ReadByte();
	
	/// Считывает из потока целочисленное значение длинной 32 бита.
	int ReadInt32();
	
	/// Считывает из потока целочисленное значение длинной 64 бита.
	long ReadInt64();
	
	/// Считывает из потока однопрецесионное значение с плавающей точкой.
	float ReadSingle();
	
	/// Считывает из потока двойное значение с плавающей точкой.
	double ReadDouble();
	
	/// Считывает из потока уникальный идентификатор.
	Guid ReadGuid();
	
	/// Считывает из потока объект, сохраненный ранее методом IStreamWriter.WriteObj.
	/// При этом происходит обращение к конструктору класса от этого объекта.
	object ReadObj();  
}
