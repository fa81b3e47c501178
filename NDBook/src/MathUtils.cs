/*
 * Geometry helpers: a cubic Bezier evaluator, bounding-box merging over renderer hierarchies, and
 * rect vertex and union helpers for 2D. GetBounds merges the world bounds of the renderers under a
 * GameObject, skipping those the filter rejects or that carry ExcludeFromBBox. The overload for
 * several objects merges those per-object results. CombineRects expands two rects into eight
 * corners and takes the min-max rect around them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class Bezier
{
    /// <summary>
    /// Cubic Bernstein form with p_p1 and p_p2 as the end points and the tangents as control
    /// points: t = 0 gives p_p1, t = 1 gives p_p2, and t = 0.5 weights the four points 1/8, 3/8,
    /// 3/8, 1/8.
    /// </summary>
    public static Vector2 Cubic(Vector2 p_p1, Vector2 p_tangent1, Vector2 p_p2, Vector2 p_tangent2, float p_time)
    {
        Vector2 p0 = p_p1;
        Vector2 p1 = p_tangent1;
        Vector2 p2 = p_tangent2;
        Vector2 p3 = p_p2;

        float t = p_time;
        float u = 1.0f - t;

        float uu_t = u*u*t;
        float tt_u = t*t*u;

        return u*u*u*p0 + (3* uu_t) * p1 + (3 * tt_u) * p2 + t * t * t * p3;   
    }
}

public static partial class BoundsEvaluator 
{

    #region HelperPredicates

    private static bool ExculdeFromBox(GameObject gameObject)
    {
        return gameObject.GetComponent<ExcludeFromBBox>() != null;
    }

    #endregion

    public static Bounds GetBounds(GameObject go, Predicate<GameObject> filter)
    {
        Bounds bounds = new Bounds();
        // The first accepted renderer seeds the box so the origin is not pulled in; if none is
        // accepted, a default Bounds with zero centre and size is returned.
        bool initBounds = true;

        // Bounds are evaluated from all renderers
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
        {
            // A null filter accepts every object; the ExcludeFromBBox check applies either way.
            if (( filter != null && !filter(renderer.gameObject) ) || ExculdeFromBox(renderer.gameObject))
            {
                continue;
            }

            if (initBounds)
            {
                initBounds = false;
                bounds = renderer.bounds;
            }
            else
            {
                bounds.Encapsulate(renderer.bounds);
            }
        }
        return bounds;
    }

    public static Bounds GetBounds(GameObject go)
    {
        return GetBounds(go, null);
    }

    public static Bounds GetBounds(IEnumerable<GameObject> objects)
    {
        return GetBounds(objects, null);
    }

    public static Bounds GetBounds(IEnumerable<GameObject> objects, Predicate<GameObject> filter)
    {
        Bounds bounds = new Bounds();
        bool initBounds = true;

        foreach (GameObject go in objects)
        {
            // Bounds are being calculated for every object sequentially.

            Bounds localBounds = GetBounds(go, filter);
            // An object with no accepted renderers returns the default Bounds and is skipped here,
            // as is one whose bounds exactly equal it.
            if (localBounds == new Bounds())
            {
                continue;
            }

            if (initBounds)
            {
                initBounds = false;
                bounds = localBounds;
            }
            else
            {
                bounds.Encapsulate(localBounds);
            }
        }

        if (initBounds)
        {
            bounds.SetMinMax(Vector3.zero, Vector3.zero); // For empty box return just empty one
        }

        return bounds;
    }

    /// <summary>
    /// Lists eight corners: four at min z starting from p_min, then four at max z starting from
    /// p_max.
    /// </summary>
    static Vector3[] GetBoxCorners(Vector3 p_min, Vector3 p_max)
    {
        return new Vector3[] {
            p_min,
            new Vector3(p_min.x, p_max.y, p_min.z),
            new Vector3(p_max.x, p_max.y, p_min.z),
            new Vector3(p_max.x, p_min.y, p_min.z),

            p_max,
            new Vector3(p_min.x, p_max.y, p_max.z),
            new Vector3(p_max.x, p_min.y, p_max.z),
            new Vector3(p_min.x, p_min.y, p_max.z),
        };
    }

    public static void GetBoundsScreenRect(Camera p_camera, IEnumerable<GameObject> objects, float border, out Vector2 minPos, out Vector2 maxPos)
    {
        GetBoundsScreenRect(p_camera, objects, border, null, out minPos, out maxPos);
    }
}

public static class MathUtils
{    
    /// <summary>
    /// Writes the corners (x,y), (x+w,y), (x+w,y+h), (x,y+h) from p_offset on, so p_result needs
    /// room for p_offset + 4 entries.
    /// </summary>
    public static void RectVertices(Rect p_rect, Vector2[] p_result, int p_offset)
    {
        p_result[p_offset] = new Vector2(p_rect.x, p_rect.y);
        p_result[p_offset + 1] = new Vector2(p_rect.x + p_rect.width, p_rect.y);
        p_result[p_offset + 2] = new Vector2(p_rect.x + p_rect.width, p_rect.y + p_rect.height);
        p_result[p_offset + 3] = new Vector2(p_rect.x, p_rect.y + p_rect.height);
    }

    public static Vector2[] RectVertices(Rect p_rect)
    {
        Vector2[] result = new Vector2[4];

        RectVertices(p_rect, result, 0);

        return result;
    }
    
    private static Rect RectOfPointsCloud(IEnumerable<Vector2> p_points)
    {
        // Starting from opposite infinities lets the first point set both min and max.
        Vector2 max = Vector2.one * float.NegativeInfinity;
        Vector2 min = Vector2.one * float.PositiveInfinity;

        foreach (Vector2 item in p_points)
        {
            if (max.x < item.x)
            {
                max.x = item.x;
            }

            if (max.y < item.y)
            {
                max.y = item.y;
            }

            if (item.x < min.x)
            {
                min.x = item.x;
            }

            if (item.y < min.y)
            {
                min.y = item.y;
            }
        }

        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    /// <summary>
    /// Union of two rects: (0,0,1,1) and (2,3,1,1) give min (0,0) and max (3,4), so the result is
    /// the rect (0,0,3,4).
    /// </summary>
    public static Rect CombineRects(Rect p_r1, Rect p_r2)
    {
        Vector2[] points = new Vector2[8];

        RectVertices(p_r1, points, 0);
        RectVertices(p_r2, points, 4);

        return RectOfPointsCloud(points);
    }
}
