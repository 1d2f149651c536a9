/*
 * Plane through three points with a unit normal, whose sign follows the points' winding order.
 * Raycast gives the distance along the ray to the plane.
 */
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

[BurstCompile]
public struct Plane
{
    public float3 origin;
    public float3 normal;

    public Plane(float3 pointA, float3 pointB, float3 pointC)
    {
        origin = pointA;
        normal = math.normalize(math.cross(pointB - pointA, pointC - pointA));
    }

    public bool Raycast(Ray ray, out float distance)
    {
        distance = 0f;

        var proj = dot(normal, ray.direction);
        // Rays nearly parallel to the plane are treated as misses.
        if (abs(proj) > 0.00001f)
        {
            var distVec = origin - (float3)ray.origin;
            distance = dot(distVec, normal) / proj;
            // Hits at or behind the ray origin are rejected.
            if (distance > 0.0f)
            {
                return true;
            }
        }

        return false;
    }
}
