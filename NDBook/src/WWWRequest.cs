using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Describes a WWW request: URL, text and binary parameters, and callbacks raised once when it
/// finishes.
/// </summary>
public class WWWRequest
{
	/// <summary>
	/// Параметры WWW-запроса будут посланы по протоколу POST или GET.
	/// </summary>
	public enum ParametersMethodType
	{
		/// <summary>
		/// Пример построения URL в простейшем случае с методом POST:
		/// POST /HTTP/1.0
		/// http://...../url
		/// Параметры становится данными заголовка.
		/// </summary>
		Post = 1,
		
		/// <summary>
		/// Пример построения URL в простейшем случае с методом GET:
		/// GET /HTTP/1.0
		/// http://...../url?a=b&c=d&...
		/// Параметры передаются в строке url.
		/// </summary>
		Get = 0
	}

	/// <summary>
	/// Both parameter lists are created lazily by their properties; always reach them through the
	/// properties.
	/// </summary>
	private List<KeyValuePair<string, string>> parameters;
	private List<KeyValuePair<string, byte[]>> binaryParameters;

	/// Адрес WWW-запроса.
	private string url = string.Empty;
	/// Способ отправки параметров WWW-запросов.
	private ParametersMethodType parametersMethod = ParametersMethodType.Post;
	/// Определяет важность контента этого запроса.
	private bool isCritical = true;
	/// <summary>
	/// Необходим для исключения одновременного вызова раздичных обработчиков.
	/// </summary>
	private bool isDoneRaised;

	public WWWRequest(string p_url) { this.url = p_url; }
	public WWWRequest(string p_url, bool p_is_critical) 
	{ 
		this.url = p_url; 
		this.isCritical = p_is_critical;
	}

	/// <summary>
	/// Испускается при загрузке или обработке данных.
	/// </summary>
	public event Action<float> OnProgress;

	/// <summary>
	/// Испускается при загрузке данных.
	/// </summary>
	public event Action<WWW> OnDone;

	/// <summary>
	/// Испускается при загрузке данных, если данные ошибочны.
	/// </summary>
	public event Action<WWW> OnError;

	public void AddParameter<T>(string paramName, T paramValue)
	{
		// The value is stored as its ToString() text; a null value throws here.
		this.Parameters.Add(new KeyValuePair<string, string>(paramName, paramValue.ToString()));
	}

	public void AddBinaryData(string paramName, byte[] data)
	{
		this.BinaryParameters.Add(new KeyValuePair<string, byte[]>(paramName, data));
	}

	/// <summary>
	/// Возвращает URL.
	/// </summary>
	public string Url { get { return this.url; } }

	/// <summary>
	/// Возвращает или задает тип использования параметров URL.
	/// </summary>
	public ParametersMethodType ParametersMethod
	{
		get { return this.parametersMethod; }
		set { this.parametersMethod = value; }
	}

	/// <summary>
	/// Возвращает или задает важность получения контента.
	/// </summary>
	public bool IsCriticalContent
	{
		get { return this.isCritical; }
		set { this.isCritical = value; }
	}

	public void RaiseOnProgress(float p_progress)
	{
		if (this.OnProgress != null)
		{
			this.OnProgress(p_progress);
		}
	}

	/// <summary>
	/// Only the first call has any effect; later calls return at once, so handlers run at most
	/// once.
	/// </summary>
	public void RaiseOnDone(WWW p_www)
	{
		if (this.isDoneRaised)
		{
			return;
		}
		// Необходим для исключения одновременного вызова раздичных обработчиков.
		this.isDoneRaised = true;
		
		// For critical content a WWWContentError thrown by a handler is rethrown as
		// WWWCriticalError; for non-critical content it passes through as is.
		if (this.isCritical)
		{
			try
			{
				this.OnDoneInternal(p_www);
			}
			catch (WWWContentError)
			{
				// Необходим для корректной статистики правильных WWW запросов.
				throw new WWWCriticalError(p_www);
			}
		}
		else
		{
			this.OnDoneInternal(p_www);
		}
	}

	/// <summary>
	/// Возвращает флаг завершенности обработки данных.
	/// </summary>
	public bool IsDone { get { return this.isDoneRaised; } }

	private void OnDoneInternal(WWW www)
	{
		// A request counts as failed only when error is non-null.
		bool isError = (www.error != null);
		// Progress is reported as 1 before any done or error handler runs.
		this.RaiseOnProgress(1);
		if (isError)
		{
			Logs.LogW("WWW Error = [{0}], url = [{1}]", www.error, www.url);
			if (this.OnError != null)
			{
				this.OnError(www);
			}
			else if (this.OnDone != null)
			{
				// Необходим для корректной обработки события.
				this.OnDone(www);
			}
		}
		else if (this.OnDone != null)
		{
			this.OnDone(www);
		}
	}

	/// <summary>
	/// Возвращает список параметров запроса.
	/// </summary>
	public List<KeyValuePair<string, string>> Parameters
	{
		get
		{
			if (this.parameters == null)
			{
				this.parameters = new List<KeyValuePair<string, string>>();
			}
			return this.parameters;
		}
	}

	public List<KeyValuePair<string, byte[]>> BinaryParameters
	{
		get
		{
			if (this.binaryParameters == null)
			{
				this.binaryParameters = new List<KeyValuePair<string, byte[]>>();
			}
			return this.binaryParameters;
		}
	}
}
