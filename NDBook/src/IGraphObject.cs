/*
 * Exposes a readable and writable 2D position for implementing objects.
 */
using UnityEngine;

public interface IGraphObject
{
	Vector2 Position { get; set; }
}
