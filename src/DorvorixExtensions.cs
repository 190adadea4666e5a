/*
 * Static helpers for Unity geometry and visibility: a signed angle about an axis, an in-place
 * shuffle, point-to-ray-line distance, camera visibility tests with optional raycast or spherecast
 * occlusion, and a random cone spread for a transform.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class DorvorixExtensions {

    /// <summary>
    /// One generator shared by all Shuffle calls.
    /// </summary>
    private static System.Random rng = new System.Random();

    /// <summary>
    /// Atan2 of the triple product n·(v1×v2) against v1·v2 gives radians in (-π, π], with the sign
    /// taken from the side of n the cross product points to. For example, v1 = right, v2 = forward
    /// and n = up give a cross of (0,-1,0), so the result is Atan2(-1, 0) = -π/2.
    /// </summary>
    public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
    {
        return Mathf.Atan2(
            Vector3.Dot(n, Vector3.Cross(v1, v2)),
            Vector3.Dot(v1, v2));
    }

    /// <summary>
    /// Fisher–Yates: n walks down from Count-1 and slot n swaps with a random slot in [0, n], so
    /// each permutation is equally likely. Lists with 0 or 1 items are left unchanged.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }


    /// <summary>
    /// Это расстояние до линии, на которой лежит Ray
    /// Математическая формула может рассчитать лишь для бесконечной линии
    /// </summary>
    public static float DistanceToLine(Ray ray, Vector3 point)
    {
        // Ray normalizes its direction, so the magnitude of direction × (point - origin) equals
        // the perpendicular distance.
        return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
    }

    public static bool IsInView(this Vector3 point, Camera cam)
    {
        Vector3 screenPoint = cam.WorldToScreenPoint(point);
        // A negative z means the point is behind the camera. Such a point projects to a mirrored
        // position that could still land inside the screen rect.
        bool onScreen = screenPoint.z >= 0 && new Rect(0, 0, Screen.width, Screen.height).Contains(new Vector2(screenPoint.x, screenPoint.y));
        return onScreen;
    }

    public static bool IsInViewRC(this Vector3 point, Camera cam)
    {
        if (!IsInView(point, cam))
            return false;

        // Any collider hit on the segment between the point and the camera counts as blocking.
        if (Physics.Linecast(point, cam.transform.position))
            return false;

        return true;
    }

    public static bool IsInViewSC(this Vector3 point, Camera cam, float radius)
    {
        if (!IsInView(point, cam))
            return false;

        // Sweeps a sphere of the given radius from the camera toward the point, stopping at the
        // point's distance, so gaps narrower than the sphere also count as blocked.
        if (Physics.SphereCast(new Ray(cam.transform.position, point - cam.transform.position), radius, (point - cam.transform.position).magnitude))
            return false;

        return true;
    }

    public static void Spread(this Transform transform, float angle)
    {
        // Rotate works in local space. The random roll about Z picks a direction around the
        // forward axis, then the tilt of up to angle degrees about the new X bends forward
        // off-axis, scattering it within a cone of that half-angle.
        transform.Rotate(new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f)));
        transform.Rotate(new Vector3(UnityEngine.Random.Range(0f, angle), 0, 0));
    }
}
