using System;
using System.Text;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Предоставляет методы, позволяющие получить требуемый результат конструктора для WWW запроса.
/// </summary>
public static class WWWResult
{
	/// <summary>
	/// Возвращает содержимое ответа в виде объекта класса XmlDocument в кодировке UTF-8.
	/// Бросает исключение, если данные не были получены.
	/// </summary>
	public static XmlDocument AsUTF8Xml(WWW www)
	{
		// Every converter below throws WWWContentError on a null request, an error or unusable
		// content instead of returning null.
		return AsXml(www, Encoding.UTF8);
	}

	/// <summary>
	/// Возвращает содержимое ответа в виде объекта класса XmlDocument в заданной кодировке.
	/// Бросает исключение, если данные не были получены.
	/// </summary>
	public static XmlDocument AsXml(WWW www, Encoding xmlEncoding)
	{
		if (www == null || www.error != null)
		{
			throw new WWWContentError();
		}

		XmlDocument xmlDocument = null;
		string txt = string.Empty;
		try
		{
			txt = AsText(www, xmlEncoding);
			xmlDocument = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(txt);
		}
		catch (Exception e)
		{
			Logs.LogE("XML Error [{0}]", e.Message);
			// The raw text is logged to help diagnose malformed XML; it is empty when decoding
			// itself failed.
			Logs.LogE(txt);
			throw new WWWContentError();
		}
		return xmlDocument;
	}
	
	/// <summary>
	/// Возвращает содержимое ответа в виде объекта класса String в заданной кодировке.
	/// Бросает исключение, если данные не были получены.
	/// </summary>
	public static String AsText(WWW www, Encoding encoding)
	{
		if (www == null || www.error != null)
		{
			throw new WWWContentError();
		}
		if (www.bytes == null)
		{
			throw new WWWContentError();
		}
		return StringFromBytes(www.bytes, encoding);
	}

	/// <summary>
	/// Возвращает содержимое ответа в виде объекта класса String в кодировке UTF-8.
	/// Бросает исключение, если данные не были получены.
	/// </summary>
	public static string AsUTF8Text(WWW www)
	{
		return AsText(www, Encoding.UTF8);
	}

	/// <summary>
	/// Возвращает содержимое ответа в виде объекта аудио.
	/// Бросает исключение, если данные не были получены.
	/// </summary>
	public static AudioClip AsAudio(WWW www)
	{
		if (www == null || www.error != null)
		{
			throw new WWWContentError();
		}
		// Only data starting with the Ogg signature is accepted; anything under 5 bytes is
		// rejected.
		if (!WWWResult.BytesIsOgg(www.bytes))
		{
			throw new WWWContentError();
		}
		return www.audioClip;
	}

	/// <summary>
	/// Возвращает содержимое ответа в виде объекта Texture.
	/// Бросает исключение, если данные не были получены.
	/// </summary>
	public static Texture AsTexture(WWW www)
	{
		if (www == null || www.error != null)
		{
			throw new WWWContentError();
		}
		
		// Each read of the texture property makes a new texture, so it is read once.
		Texture texture = www.texture;
		if (texture == null)
		{
			throw new WWWContentError();
		}
		
		return texture;
	}

	public static AssetBundle AsAssetBundle(WWW www)
	{
		if (www == null || www.error != null)
		{
			throw new WWWContentError();
		}
		AssetBundle data = null;
		try
		{
			// Reading assetBundle may throw; the error is logged and treated like a missing
			// bundle.
			data = www.assetBundle;
		}
		catch (Exception exc)
		{
			Logs.LogE("Fail to get WWW's [{0}] Asset Bundle [{1}]", www.url, exc.ToString());
		}
		if (data == null)
		{
			Logs.LogE("WWW's [{0}] Asset Bundle is not loaded !", www.url);
			throw new WWWContentError();
		}
		return data;
	}

	private static bool BytesIsOgg(byte[] p_bytes)
	{
		if (p_bytes == null || p_bytes.Length < 5)
		{
			return false;
		}

		return (p_bytes[0] == 0x4F && p_bytes[1] == 0x67 && p_bytes[2] == 0x67);
	}

	/// <summary>
	/// Возвращает представление массива байтов в виде экземпляра типа string.
	/// Оперирует заданной кодировкой.
	/// </summary>
	public static string StringFromBytes(Byte[] p_bytes, Encoding p_encoding)
	{
		// Counts chars first so the buffer is sized exactly for the whole array; a null array or
		// encoding throws.
		char[] chars = new char[p_encoding.GetCharCount(p_bytes, 0, p_bytes.Length)];
		p_encoding.GetChars(p_bytes, 0, p_bytes.Length, chars, 0);
		// A leading byte order mark is no part of the text.
		int start = chars.Length > 0 && chars[0] == '\uFEFF' ? 1 : 0;
		return new string(chars, start, chars.Length - start);
	}
}
