/*
 * Turns a row-major height map into mesh vertices. The vertices are spread evenly over
 * [-meshScale, meshScale] on X and Z, and each height is scaled by heightMultiplier on Y.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct TerrainMeshJob : IJob
{
    public NativeArray<float> map;
    [ReadOnly] public int mapSize;
    [ReadOnly] public float heightMultiplier;
    [ReadOnly] public float meshScale;

    public NativeArray<Vector3> verts;

    public void Execute()
    {
        for (int x = 0; x < mapSize; x++)
        {
            for (int y = 0; y < mapSize; y++)
            {
                int index = y * mapSize + x;
                // Dividing by mapSize-1 puts the first and last vertex on ±1; for example, mapSize
                // 3 gives -1, 0 and 1.
                float halfPosX = x / (mapSize - 1f) * 2f - 1f;
                float halfPosY = y / (mapSize - 1f) * 2f - 1f;

                halfPosX *= meshScale;
                halfPosY *= meshScale;

                float height = map[index] * heightMultiplier;
                float3 pos = math.float3(halfPosX, height, halfPosY);
                verts[index] = pos;
            }
        }
    }
}
