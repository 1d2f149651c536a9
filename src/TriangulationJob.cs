/*
 * Writes two triangles for each grid quad, one quad per job index, over a row-major vertex grid of
 * mapSize×mapSize. That grid has (mapSize-1)² quads, so triangles must hold six indices per quad.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

[BurstCompile]
public struct TriangulationJob : IJobParallelFor
{
    [ReadOnly] public int mapSize;
    [NativeDisableParallelForRestriction] public NativeArray<int> triangles;

    public void Execute(int index)
    {
        // Skips the last vertex of each row; for example, with mapSize 4, quad 3 starts at vertex
        // 4, the first vertex of row 1.
        int baseVertex = index + index / (mapSize - 1);
        int v00 = baseVertex;
        int v01 = baseVertex + 1;
        int v10 = baseVertex + mapSize;
        int v11 = baseVertex + mapSize + 1;
        // Each quad owns its own six slots, so parallel writes never overlap.
        int triIndex = index * 6;

        triangles[triIndex] = v00;
        triangles[triIndex + 1] = v10;
        triangles[triIndex + 2] = v11;
        triangles[triIndex + 3] = v00;
        triangles[triIndex + 4] = v11;
        triangles[triIndex + 5] = v01;
    }
}
