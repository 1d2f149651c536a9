/*
 * Turns a square height map into the displayed mesh. RefreshMesh copies the map into a native
 * array and runs a vertex job and a parallel triangulation job at the same time. It copies both
 * results back into managed arrays and assigns them to the single Mesh made in Awake. It then
 * computes smooth normals by summing face normals and sets the material's height range from the
 * multiplier. RaycastMesh is a single-threaded nearest-hit test over every triangle that logs how
 * long it took.
 */
using System.Diagnostics;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public class MeshGenerator : MonoBehaviour
{
    /// <summary>
    /// Manager divides hit points by this value to map them back into height map coordinates.
    /// </summary>
    public const float MeshScale = 10f;

    public Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer renderer;

    private void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        renderer = GetComponent<MeshRenderer>();
        mesh = new Mesh();
        // 16-bit indices can reach only 65535 vertices, while even a 256 map has 256 * 256 =
        // 65536.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        meshFilter.mesh = mesh;
    }

    public void RefreshMesh(float[] heightMap, int mapSize, float heightMultiplier)
    {
        var map = new NativeArray<float>(heightMap, Allocator.TempJob);

        // Each grid cell makes two triangles of 3 indices each; a 256 map gives 255 * 255 * 6 =
        // 390150 indices.
        int triangleArraySize = (mapSize - 1) * (mapSize - 1) * 6;
        // generate mesh
        TerrainMeshJob meshJob = new TerrainMeshJob
        {
            map = map,
            mapSize = mapSize,
            verts = new NativeArray<Vector3>(mapSize * mapSize, Allocator.TempJob),
            heightMultiplier = heightMultiplier,
            meshScale = MeshScale,
        };
        var meshHandle = meshJob.Schedule();

        // generate triangles
        TriangulationJob triangleJob = new TriangulationJob()
        {
            mapSize = mapSize,
            triangles = new NativeArray<int>(triangleArraySize, Allocator.TempJob),
        };
        // One iteration per grid cell, in batches of 8.
        var triangleHandle = triangleJob.Schedule(((mapSize - 1) * (mapSize - 1)), 8);
        triangleHandle.Complete();

        int[] triangles = new int[triangleArraySize];
        triangleJob.triangles.CopyTo(triangles);
        triangleJob.triangles.Dispose();

        // The vertex job is waited on only after the triangles are copied, so the two jobs
        // overlap.
        meshHandle.Complete();

        Vector3[] verts = new Vector3[mapSize * mapSize];
        meshJob.verts.CopyTo(verts);
        
        // Clearing first keeps old triangles from pointing past the end of a smaller vertex array
        // when the map shrinks.
        mesh.Clear();
        mesh.vertices = verts;
        mesh.triangles = triangles;

        mesh.normals = CalculateNormals(verts, triangles);
        // The shader gets the height range as plus or minus the multiplier.
        renderer.material.SetFloat("_MinHeight", -heightMultiplier);
        renderer.material.SetFloat("_MaxHeight", heightMultiplier);

        map.Dispose();
        meshJob.verts.Dispose();
    }

    /// <summary>
    /// Face normals are left unnormalized, so larger triangles count more in each vertex's average
    /// before the final Normalize.
    /// </summary>
    private Vector3[] CalculateNormals(Vector3[] verts, int[] triangles)
    {
        Vector3[] normals = new Vector3[verts.Length];

        for(int i = 0; i < triangles.Length; i += 3)
        {
            Vector3 a = verts[triangles[i]];
            Vector3 b = verts[triangles[i + 1]];
            Vector3 c = verts[triangles[i + 2]];

            Vector3 p1 = b - a;
            Vector3 p2 = c - a;
            Vector3 normal = Vector3.Cross(p1, p2);

            normals[triangles[i]] += normal;
            normals[triangles[i + 1]] += normal;
            normals[triangles[i + 2]] += normal;
        }

        for(int i = 0; i < normals.Length; i++)
        {
            normals[i].Normalize();
        }
        return normals;
    }

    /// <summary>
    /// Returns whether any triangle was hit; distance holds the smallest hit distance, or
    /// float.MaxValue when nothing was hit.
    /// </summary>
    public bool RaycastMesh(Ray ray, out float distance)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        var verts = mesh.vertices;
        var triangles = mesh.triangles;
        distance = float.MaxValue;
        bool hitSomething = false;
        for (int i = 0; i < triangles.Length; i += 3)
        {
            var v1 = verts[triangles[i]];
            var v2 = verts[triangles[i + 1]];
            var v3 = verts[triangles[i + 2]];
            if (MathExtension.RaycastTriangle(v1, v2, v3, ray, out float result))
            {
                distance = math.min(distance, result);
                hitSomething = true;
            }
        }

        stopwatch.Stop();
        UnityEngine.Debug.LogFormat("Mesh raycast time: {0} ms", stopwatch.ElapsedMilliseconds);

        return hitSomething;
    }
}
