/*
 * Exercises a shared HeightMapGenerator, the mesh and texture generators, triangle raycasting and
 * Poisson sampling. Rain, NoiseMap, Ramp and Erode build fixed erosion settings, a seeded noise
 * map and a linear ramp. NoiseMap reseeds UnityEngine.Random with 7 and Erode reseeds it with 3,
 * so each generator call starts from the same random state. Erode works on a copy, so tests
 * compare the untouched input with the result cell by cell. MeshGenerator builds a terrain object
 * that the mesh and raycast tests refresh with small hand-made maps.
 */
using System;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests and HostTests, which
/// name the same collection, never use the scene at the same time.
/// </summary>
[Collection("Scene")]
public class GeneratorTests
{
    static readonly HeightMapGenerator generator = new GameObject("Generators").AddComponent<HeightMapGenerator>();

    internal static ErosionData Rain(int maxLifeTime = 30, float inertia = 0.05f, bool useHardnessMap = false)
    {
        var data = ScriptableObject.CreateInstance<ErosionData>();
        data.maxLifeTime = maxLifeTime;
        data.inertia = inertia;
        data.sedimentCapacityFactor = 4;
        data.minSedimentCapacity = 0.01f;
        data.depositionSpeed = 0.3f;
        data.erodeSpeed = 0.3f;
        data.evaporateSpeed = 0.01f;
        data.gravity = 4;
        data.startWater = 1;
        data.startSpeed = 1;
        data.particleBrushSize = 3;
        data.useHardnessMap = useHardnessMap;
        return data;
    }

    internal static float[] NoiseMap(int mapSize, NoiseType type = NoiseType.Perlin, int octaves = 4)
    {
        var noiseData = ScriptableObject.CreateInstance<NoiseData>();
        noiseData.noiseType = type;
        noiseData.octaves = octaves;
        noiseData.lacunarity = 2;
        // OneOctaveMapIsTheNoiseItself reseeds with 7 and takes two Range draws to rebuild the
        // offset, so it expects those to be the generator's first draws after this call.
        UnityEngine.Random.InitState(7);
        return generator.CreateHeightMapWithJobs(noiseData, mapSize);
    }

    // Heights rise along x, from 0 to 1.
    internal static float[] Ramp(int mapSize)
    {
        // Each value is the column i % mapSize over mapSize - 1, so for mapSize 64 each column
        // adds 1/63 and column 63 reaches 1; mapSize must be at least 2.
        return Enumerable.Range(0, mapSize * mapSize).Select(i => i % mapSize / (mapSize - 1f)).ToArray();
    }

    internal static float[] Erode(float[] map, ErosionData data, ErosionBrush brush, int mapSize)
    {
        // The copy keeps the caller's map intact; ErodeWithJobs is expected to write into the
        // array it is given, which is then returned.
        var eroded = (float[])map.Clone();
        UnityEngine.Random.InitState(3);
        generator.ErodeWithJobs(eroded, data, brush, mapSize);
        return eroded;
    }

    [Theory]
    [InlineData(NoiseType.Perlin)]
    [InlineData(NoiseType.Simplex)]
    public void HeightMapIsSeededAndVaries(NoiseType type)
    {
        float[] map = NoiseMap(64, type);
        Assert.Equal(64 * 64, map.Length);
        Assert.Equal(map, NoiseMap(64, type));
        Assert.True(map.Max() - map.Min() > 0.3f);
        Assert.All(map, h => Assert.InRange(h, -1f, 1f));
    }

    [Fact]
    public void OneOctaveMapIsTheNoiseItself()
    {
        UnityEngine.Random.InitState(7);
        var offset = new float2(UnityEngine.Random.Range(-10000f, 10000f), UnityEngine.Random.Range(-10000f, 10000f));
        float[] map = NoiseMap(16, NoiseType.Perlin, octaves: 1);
        for (int i = 0; i < map.Length; i++)
        {
            // Maps column and row to [-1, 1): for i = 17, column 1 and row 1 give (1/16, 1/16) * 2
            // - 1 = (-0.875, -0.875), and the noise is sampled at twice that plus the offset.
            var position = new float2(i % 16 / 16f, i / 16 / 16f) * 2f - 1f;
            Assert.Equal(noise.cnoise(position * 2f + offset), map[i], 5);
        }
    }

    [Fact]
    public void ErosionChangesTheMapWhereDropletsRun()
    {
        float[] map = NoiseMap(64);
        float[] eroded = Erode(map, Rain(), new ErosionBrush { particlesCount = 500 }, 64);
        Assert.True(map.Zip(eroded).Count(p => p.First != p.Second) > 100);

        // A circle brush starts droplets within radius * 10 cells; each runs one step and erodes
        // the 3 cells around it on each axis.
        var circle = new ErosionBrush { brushType = ErosionBrushType.Circle, particlesCount = 200, point = new Vector2(40, 20), radius = 1 };
        eroded = Erode(map, Rain(maxLifeTime: 1), circle, 64);
        // One step plus the 3-cell brush gives up to 4 cells on each axis, so 4√2 on the diagonal;
        // with radius 1 the reach is about 15.66 cells from (40, 20).
        float reach = circle.radius * 10 + 4 * MathF.Sqrt(2);
        for (int i = 0; i < map.Length; i++)
        {
            float distance = math.length(new float2(i % 64 - circle.point.x, i / 64 - circle.point.y));
            if (distance > reach) Assert.Equal(map[i], eroded[i]);
        }
        Assert.NotEqual(map, eroded);

        // Droplets gain speed running down the ramp, so more gravity carries more sediment.
        map = Ramp(64);
        var lowGravity = Rain();
        lowGravity.gravity = 1;
        var highGravity = Rain();
        highGravity.gravity = 20;
        double Removed(float[] eroded) => map.Zip(eroded).Sum(p => (double)p.First - p.Second);
        var rain = new ErosionBrush { particlesCount = 500 };
        Assert.True(Removed(Erode(map, highGravity, rain, 64)) > 2 * Removed(Erode(map, lowGravity, rain, 64)));
    }

    [Fact]
    public void ErosionRunsAtInertiaZero()
    {
        float[] map = NoiseMap(64);
        Assert.NotEqual(map, Erode(map, Rain(inertia: 0), new ErosionBrush { particlesCount = 500 }, 64));
    }

    [Fact]
    public void BrushWeightsAppliedSumToOne()
    {
        // One droplet runs one step down the ramp and erodes the full height drop of one cell.
        var data = Rain(maxLifeTime: 1);
        data.erodeSpeed = 1;
        var brush = new ErosionBrush { brushType = ErosionBrushType.Circle, particlesCount = 1, point = new Vector2(32, 32), radius = 0.1f };
        float[] map = Ramp(64);
        float[] eroded = Erode(map, data, brush, 64);
        // The ramp drops 1/63 per column everywhere, so wherever within one cell of (32, 32) the
        // droplet starts, the loss summed over the brush equals 1/63 only if its weights add to 1.
        Assert.Equal(1 / 63.0, map.Zip(eroded).Sum(p => (double)p.First - p.Second), 5);
    }

    [Fact]
    public void HardnessMapSlowsErosionBetweenPointFourAndPointSeven()
    {
        float[] map = Ramp(64);
        var brush = new ErosionBrush { particlesCount = 2000 };
        float[] soft = Erode(map, Rain(maxLifeTime: 1), brush, 64);
        float[] hard = Erode(map, Rain(maxLifeTime: 1, useHardnessMap: true), brush, 64);
        double Loss(float[] eroded, Func<float, bool> band) => map.Select((h, i) => band(h) ? h - eroded[i] : 0).Sum();
        // Loss counts only cells whose original height is in the band. Both bands stop 0.05 short
        // of 0.4 and 0.7; on this ramp that is about 3.15 columns, just over the 3-cell brush
        // reach, so droplets near a boundary do not blur either side.
        Func<float, bool> hardBand = h => h > 0.45f && h < 0.65f;
        Func<float, bool> softBand = h => h < 0.35f || h > 0.75f;
        // Inside the band the hardness map must cut erosion by more than half, and outside it
        // erosion must match the soft run within 1 percent.
        Assert.True(Loss(hard, hardBand) < 0.5 * Loss(soft, hardBand));
        Assert.InRange(Loss(hard, softBand), 0.99 * Loss(soft, softBand), 1.01 * Loss(soft, softBand));
    }

    [Fact]
    public void TestDifferenceGivesOneNonNegativeValuePerCell()
    {
        float[] map = NoiseMap(64);
        float[] difference = generator.TestDifference(map, Rain(), new ErosionBrush { particlesCount = 500 }, 64);
        Assert.Equal(map.Length, difference.Length);
        Assert.All(difference, d => Assert.True(d >= 0));
    }

    internal static MeshGenerator MeshGenerator()
    {
        var terrain = new GameObject("Terrain");
        terrain.AddComponent<MeshFilter>();
        terrain.AddComponent<MeshRenderer>();
        var meshGenerator = terrain.AddComponent<MeshGenerator>();
        // Awake is sent by message before any RefreshMesh call, so the generator's setup has run
        // when the tests use it.
        meshGenerator.SendMessage("Awake");
        return meshGenerator;
    }

    [Fact]
    public void RefreshMeshBuildsTheGrid()
    {
        var meshGenerator = MeshGenerator();
        // An 8 by 8 map gives 64 vertices and 7 * 7 quads of two triangles, 294 indices; the grid
        // spans -10 to 10 in x and z, and vertex 7, the ramp's last column at height 1, sits at y
        // = 2, so the third argument scales height.
        meshGenerator.RefreshMesh(Ramp(8), 8, 2);
        var mesh = meshGenerator.mesh;
        Assert.Equal(64, mesh.vertices.Length);
        Assert.Equal(7 * 7 * 6, mesh.triangles.Length);
        Assert.Equal(-10, mesh.vertices.Min(v => v.x));
        Assert.Equal(10, mesh.vertices.Max(v => v.z));
        Assert.Equal(2, mesh.vertices[7].y);
        Assert.Same(mesh, meshGenerator.GetComponent<MeshFilter>().mesh);
    }

    [Fact]
    public void RaycastHitsFrontFacesOnly()
    {
        // The two level triangles of a grid quad, wound as TriangulationJob winds them.
        var a = new float3(0, 0, 0);
        var b = new float3(0, 0, 1);
        var c = new float3(1, 0, 1);
        var d = new float3(1, 0, 0);
        var down = new Vector3(0, -1, 0);
        // Point (0.2, 0.6) has x < z and lies in triangle abc, while (0.8, 0.2) has x > z and lies
        // in acd; each ray starts 5 above the plane.
        Assert.True(MathExtension.RaycastTriangle(a, b, c, new Ray(new Vector3(0.2f, 5, 0.6f), down), out float distance));
        Assert.Equal(5, distance, 4);
        Assert.False(MathExtension.RaycastTriangle(a, b, c, new Ray(new Vector3(0.8f, 5, 0.2f), down), out _));
        Assert.True(MathExtension.RaycastTriangle(a, c, d, new Ray(new Vector3(0.8f, 5, 0.2f), down), out distance));
        Assert.Equal(5, distance, 4);
        Assert.False(MathExtension.RaycastTriangle(a, b, c, new Ray(new Vector3(0.2f, -5, 0.6f), new Vector3(0, 1, 0)), out _));

        // A plane tilted on both axes: height 0.3 per cell along x and 0.7 along z.
        var meshGenerator = MeshGenerator();
        float[] map = Enumerable.Range(0, 16 * 16).Select(i => 0.3f * (i % 16) + 0.7f * (i / 16)).ToArray();
        meshGenerator.RefreshMesh(map, 16, 1);
        // Fifteen steps span 20 world units, so a cell is (world + 10) * 15 / 20: (2 + 10) * 0.75
        // = 9 and (-4 + 10) * 0.75 = 4.5.
        Assert.True(meshGenerator.RaycastMesh(new Ray(new Vector3(2, 50, -4), new Vector3(0, -1, 0)), out distance));
        // World x = 2 is cell 9, z = -4 is cell 4.5.
        Assert.Equal(50 - (0.3f * 9 + 0.7f * 4.5f), distance, 3);
        Assert.False(meshGenerator.RaycastMesh(new Ray(new Vector3(20, 50, 0), new Vector3(0, -1, 0)), out _));
        Assert.False(meshGenerator.RaycastMesh(new Ray(new Vector3(2, -50, -4), new Vector3(0, 1, 0)), out _));
    }

    [Fact]
    public void TextureIsNormalised()
    {
        var textureGenerator = new GameObject("Texture").AddComponent<TextureGenerator>();
        // Values map as (v - min) / (max - min) with min -2 and max 3: 0 gives 2/5 = 0.4 and 1
        // gives 3/5 = 0.6.
        textureGenerator.Create(2, new[] { -2f, 0f, 3f, 1f });
        Assert.Equal(new[] { 0f, 0.4f, 1f, 0.6f }, textureGenerator.texture.GetPixels().Select(p => p.r), new FloatComparer());
    }

    [Fact]
    public void PoissonPointsKeepTheirDistance()
    {
        float radius = 5, regionSize = 100, padding = 10;
        // A cell of side radius / √2 has a diagonal equal to the radius, so it can hold at most
        // one point; 100 / 3.54 rounds up to 29 cells a side, 841 in the grid.
        float cellSize = radius / MathF.Sqrt(2);
        int gridSize = (int)MathF.Ceiling(regionSize / cellSize);
        var job = new PoissonSamplingJob
        {
            points = new NativeList<Vector2>(Allocator.TempJob),
            spawnPoints = new NativeList<Vector2>(Allocator.TempJob),
            grid = new NativeArray<int>(gridSize * gridSize, Allocator.TempJob),
            pointRadius = radius,
            regionSize = regionSize,
            sampleCountBeforeRejection = 30,
            cellSize = cellSize,
            gridSize = gridSize,
            padding = padding,
        };
        job.Schedule().Complete();

        var points = Enumerable.Range(0, job.points.Length).Select(i => job.points[i]).ToArray();
        Assert.True(points.Length > 50);
        Assert.All(points, p => Assert.True(p.x >= padding && p.x <= regionSize - padding && p.y >= padding && p.y <= regionSize - padding));
        for (int i = 0; i < points.Length; i++)
        {
            for (int j = i + 1; j < points.Length; j++)
            {
                Assert.True(math.length((float2)(points[i] - points[j])) >= radius);
            }
        }
    }
}

class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
{
    public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-5f;
    /// <summary>
    /// Every value hashes to 0, so hashing never separates two floats that Equals would call equal.
    /// </summary>
    public int GetHashCode(float value) => 0;
}
