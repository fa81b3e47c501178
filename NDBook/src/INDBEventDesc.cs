/*
 * Describes an event by name, type and description, placed at a 2D graph position.
 */
using UnityEngine;

public interface INDBEventDesc : IGraphObject
{
	string EventName { get; }

	string EventType { get; }

	string EventDescription { get; }
}
