/*
 * Tests one mesh triangle per job index against a ray. It stores the hit distance t, or
 * float.MaxValue on a miss, so the smallest result gives the nearest hit.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

[BurstCompile]
public struct RaycastMeshJob : IJobParallelFor
{
    [ReadOnly] public NativeArray<Vector3> verts;
    [ReadOnly] public NativeArray<int> indices;
    public Ray ray;
    public NativeArray<float> result;

    public void Execute(int index)
    {
        int triangleIndex = index * 3;

        Vector3 v0 = verts[indices[triangleIndex]];
        Vector3 v1 = verts[indices[triangleIndex + 1]];
        Vector3 v2 = verts[indices[triangleIndex + 2]];

        var hit = MathExtension.RaycastTriangle(v0, v1, v2, ray, out float t);
        result[index] = hit ? t : float.MaxValue;
    }
}
