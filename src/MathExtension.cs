/*
 * Burst-compiled vector helpers used for the per-triangle mesh raycast. RaycastTriangle skips
 * triangles that face away from the ray, intersects the triangle's plane, and then checks the hit
 * point with barycentric weights.
 */
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

public static class MathExtension
{
    [BurstCompile]
    public static float3 ProjectToVector(float3 projected, float3 vector)
    {
        // Projects vector onto projected as (v·p / p·p)·p; a zero projected vector divides by
        // zero.
        return (dot(vector, projected) / dot(projected, projected)) * projected;
    }

    [BurstCompile]
    public static bool RaycastTriangle(float3 a, float3 b, float3 c, Ray ray, out float distance)
    {
        Plane plane = new Plane(a, b, c);

        distance = 0f;
      
        // Triangles whose normal points along the ray are treated as back-facing and skipped.
        if (math.dot(plane.normal, -ray.direction) < 0)
            return false;

        if (!plane.Raycast(ray, out distance))
            return false;

        float3 rayHit = ray.GetPoint(distance); 


        float lambda1;
        float lambda2;

        // Weights from the x/z projection, where the terrain's triangles never collapse.
        float denom = (c.z - a.z);
        float denom2 = (b.z - a.z) * (c.x - a.x) - (b.x - a.x) * denom;

        {
            float numer = a.x * denom + (rayHit.z - a.z) * (c.x - a.x) - rayHit.x * denom;
            lambda1 = numer / denom2;
        }

        {
            float numer = (rayHit.x - a.x) * (b.z - a.z) - (rayHit.z - a.z) * (b.x - a.x);
            lambda2 = numer / denom2;
        }

        // The point is inside when both weights are non-negative and they sum to at most 1.
        return lambda1 >= 0 && lambda2 >= 0 && ((lambda1 + lambda2) <= 1);
    }
}
