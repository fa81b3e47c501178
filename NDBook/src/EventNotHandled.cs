/*
 * Defines the exception that Events throws when a send that requires a receiver finds no matching
 * handler. The exception records the event name together with its result and parameter types, and
 * Raise builds it from generic arguments.
 */
using System;
using UnityEngine;

internal class EventNotHandled : Exception
{
	public EventNotHandled(string evName, Type resultType, Type paramType)
		:base(string.Format("Event [ {0} {1} (param:{2})] not handled",resultType,evName,paramType))
	{
		eventName = evName;
		typeOfResult = resultType;
		typeOfParameter = paramType;
	}

	public static void Raise<R, P>(string evName)
	{
		throw new EventNotHandled(evName,typeof(R),typeof(P));
	}

	public string EventName { get { return eventName; } }
	public Type TypeOfResult { get { return typeOfResult; } }
	public Type TypeOfParameter { get { return typeOfParameter; } }

	private string eventName;
	private Type typeOfResult;
	private Type typeOfParameter;
}

internal class Events_NoGeneric { }
