using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
    // Catmull-Rom spline through the points: the first point, then per segment `slices` points between two
    // points followed by the segment's end point. With loop, a last segment joins the last point to the first.
    public static IEnumerable<Vector3> NewCatmullRom(Vector3[] points, int slices, bool loop)
    {
        // Fewer than two points yield nothing, so a single point is not echoed.
        if (points.Length < 2)
        {
            yield break;
        }

        yield return points[0];

        int last = points.Length - 1;
        int segments = loop ? points.Length : last;
        // The last step of each segment has t = 1 and lands on the end point. Three points, slices
        // 2, no loop: 1 + 2 × 3 = 7 points.
        int stepCount = slices + 1;
        for (int current = 0; current < segments; current++)
        {
            // Without loop, the first and last points stand in for their own missing neighbours.
            int previous = current == 0 ? (loop ? last : current) : current - 1;
            int end = current == last ? 0 : current + 1;
            int next = end == last ? (loop ? 0 : end) : end + 1;

            for (int step = 1; step <= stepCount; step++)
            {
                yield return CatmullRom(points[previous], points[current], points[end], points[next], (float)step / stepCount);
            }
        }
    }

    private static Vector3 CatmullRom(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        // The weights sum to 1 for every t. At t = 0 only b is 1, and at t = 1 only c is 1.
        float a = -0.5f * t3 + t2 - 0.5f * t;
        float b = 1.5f * t3 - 2.5f * t2 + 1.0f;
        float c = -1.5f * t3 + 2.0f * t2 + 0.5f * t;
        float d = 0.5f * t3 - 0.5f * t2;

        return new Vector3(previous.x * a + start.x * b + end.x * c + next.x * d,
                           previous.y * a + start.y * b + end.y * c + next.y * d,
                           previous.z * a + start.z * b + end.z * c + next.z * d);
    }
}
