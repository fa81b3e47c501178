using UnityEngine;
using System;
using System.Collections.Generic;

public static partial class BoundsEvaluator
{
    /// <summary>
    /// Screen rectangle of the objects' bounds (each object's renderers that pass the filter, as
    /// GetBounds takes them), widened by the border on every side. With no bounds at all both points
    /// are zero.
    /// </summary>
    public static void GetBoundsScreenRect(Camera p_camera, IEnumerable<GameObject> objects, float border, Predicate<GameObject> filter, out Vector2 minPos, out Vector2 maxPos)
    {
        Bounds bounds = GetBounds(objects, filter);

        minPos = Vector2.zero;
        maxPos = Vector2.zero;
        if (bounds == new Bounds())
        {
            return;
        }

        minPos = Vector2.one * float.PositiveInfinity;
        maxPos = Vector2.one * float.NegativeInfinity;
        foreach (Vector3 corner in GetBoxCorners(bounds.min, bounds.max))
        {
            Vector3 screen = p_camera.WorldToScreenPoint(corner);
            minPos = new Vector2(Mathf.Min(minPos.x, screen.x), Mathf.Min(minPos.y, screen.y));
            maxPos = new Vector2(Mathf.Max(maxPos.x, screen.x), Mathf.Max(maxPos.y, screen.y));
        }

        minPos -= Vector2.one * border;
        maxPos += Vector2.one * border;
    }
}
