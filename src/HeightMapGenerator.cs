/*
 * Builds height maps from layered noise and erodes them with simulated water droplets. Each task
 * has two paths that do the same work: a Burst job path and a compute shader path. Both paths fill
 * native arrays of noise offsets, a normalized brush, droplet start cells and per-cell hardness.
 * They then hand these to HeightMapJob or HydraulicErosionJob, or to kernel 0 of the matching
 * shader. Each call blocks until the work finishes and copies the result back into a managed float
 * array. It also frees every TempJob allocation and compute buffer before it returns.
 */
using System.Diagnostics;
using System;
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using Debug = UnityEngine.Debug;
using Unity.Jobs;

public class HeightMapGenerator : MonoBehaviour
{
    public ComputeShader heightMapShader;
    public ComputeShader erosionShader;

    /// <summary>
    /// Fills a mapSize×mapSize map with one job index per cell, row-major, and returns a managed
    /// copy.
    /// </summary>
    public float[] CreateHeightMapWithJobs(NoiseData noiseData, int mapSize)
    {
        int amountOfPoints = mapSize * mapSize;
        NativeArray<float> map = new NativeArray<float>(amountOfPoints, Allocator.TempJob);
        float[] returnMap = new float[amountOfPoints];
        // One random offset per octave, so each call produces a different map.
        NativeArray<float2> offsets = CreateOffsets(noiseData.octaves);

        HeightMapJob job = new HeightMapJob
        {
            octaves = noiseData.octaves,
            lacunarity = noiseData.lacunarity,
            persistance = noiseData.persistance,
            initScale = noiseData.initScale,
            type = noiseData.noiseType,
            map = map,
            mapSize = mapSize,
            offsets = offsets,
        };

        // Batches of 32 cells per worker; Complete blocks so the native map can be read and freed
        // right after.
        JobHandle handle = job.Schedule(amountOfPoints, 32);
        handle.Complete();
        // The copy has to happen before Dispose, because the managed array is the only thing that
        // outlives this call.
        map.CopyTo(returnMap);
        offsets.Dispose();
        map.Dispose();

        return returnMap;
    }

    /// <summary>
    /// Does the same work as the job path but on the GPU, with kernel 0 of heightMapShader writing
    /// into mapBuffer.
    /// </summary>
    public float[] CreateHeightMapWithCompute(NoiseData noiseData, int mapSize)
    {
        float[] returnMap = new float[mapSize * mapSize];

        NativeArray<float2> offsets = CreateOffsets(noiseData.octaves);
        ComputeBuffer mapBuffer = new ComputeBuffer(mapSize * mapSize, sizeof(float));
        // The stride of two floats matches the float2 layout of each offset.
        ComputeBuffer offsetsBuffer = new ComputeBuffer(noiseData.octaves, 2 * sizeof(float));
        offsetsBuffer.SetData(offsets);

        heightMapShader.SetBuffer(0, "heightMap", mapBuffer);
        heightMapShader.SetBuffer(0, "offsets", offsetsBuffer);
        heightMapShader.SetInt("mapSize", mapSize);
        heightMapShader.SetInt("octaves", noiseData.octaves);
        heightMapShader.SetFloat("lacunarity", noiseData.lacunarity);
        heightMapShader.SetFloat("persistance", noiseData.persistance);
        heightMapShader.SetFloat("initScale", noiseData.initScale);
        heightMapShader.SetInt("noiseType", (int)noiseData.noiseType);

        // One thread group per 8 cells on each axis, rounded up, so mapSize 100 gives 13×13 groups
        // that cover 104×104 cells.
        int threadGroupsSize = Mathf.CeilToInt(mapSize / 8f);
        heightMapShader.Dispatch(0, threadGroupsSize, threadGroupsSize, 1);

        // GetData waits for the dispatch to finish before it copies the result into the returned
        // array.
        mapBuffer.GetData(returnMap);
        mapBuffer.Release();
        offsetsBuffer.Release();
        offsets.Dispose();

        return returnMap;
    }

    /// <summary>
    /// Each octave gets an independent offset of up to ±10000 on both axes, drawn from
    /// UnityEngine.Random.
    /// </summary>
    NativeArray<float2> CreateOffsets(int octaves)
    {
        NativeArray<float2> offsets = new NativeArray<float2>(octaves, Allocator.TempJob);

        for (int i = 0; i < offsets.Length; i++)
        {
            offsets[i] = new float2(UnityEngine.Random.Range(-10000f, 10000f), UnityEngine.Random.Range(-10000f, 10000f));
        }
        return offsets;
    }

    /// <summary>
    /// Erodes heightMap in place: it copies the map into a native array, runs one job index per
    /// droplet, then copies the result back.
    /// </summary>
    public void ErodeWithJobs(float[] heightMap, ErosionData erosionData, ErosionBrush erosionBrush, int mapSize)
    {
        NativeArray<float> map = new NativeArray<float>(heightMap, Allocator.TempJob);
        NativeArray<float> brush = CreateBrush(erosionData.particleBrushSize);
        NativeArray<int2> positions = GetRandomPositions(erosionBrush, mapSize);
        NativeArray<float> hardnessMap = CreateHardnessMap(heightMap, erosionData.useHardnessMap);
        // The brush grid is twice the brush size on each edge; CreateBrush builds it with the same
        // relation.
        int brushEdgeLength = erosionData.particleBrushSize * 2;

        HydraulicErosionJob erosionJob = new HydraulicErosionJob
        {
            hardnessMap = hardnessMap,
            maxLifeTime = erosionData.maxLifeTime,
            inertia = erosionData.inertia,
            sedimentCapacityFactor = erosionData.sedimentCapacityFactor,
            minSedimentCapacity = erosionData.minSedimentCapacity,
            depositSpeed = erosionData.depositionSpeed,
            erodeSpeed = erosionData.erodeSpeed,
            evaporateSpeed = erosionData.evaporateSpeed,
            gravity = erosionData.gravity,
            startSpeed = erosionData.startSpeed,
            startWater = erosionData.startWater,
            brush = brush,
            brushEdgeLength = brushEdgeLength,
            map = map,
            mapSize = mapSize,
            startPositions = positions
        };

        // Droplets run in parallel on the shared map, so their writes to overlapping cells
        // interleave in no fixed order.
        JobHandle handle = erosionJob.Schedule(erosionBrush.particlesCount, 32);
        handle.Complete();
        map.CopyTo(heightMap);
        map.Dispose();
        // The job's Dispose frees the brush, the start positions and the hardness map; the map was
        // freed on the line above.
        erosionJob.Dispose();
    }

    /// <summary>
    /// Runs one erosion pass twice on separate copies of heightMap, once scheduled in parallel and
    /// once in order on the main thread. It uses the same droplets for both and returns the
    /// absolute difference for each cell. The input array itself is not changed.
    /// </summary>
    public float[] TestDifference(float[] heightMap, ErosionData erosionData, ErosionBrush erosionBrush, int mapSize)
    {
        var map = new NativeArray<float>(heightMap, Allocator.TempJob);
        var mainThreadMap = new NativeArray<float>(heightMap, Allocator.TempJob);
        NativeArray<float> brush = CreateBrush(erosionData.particleBrushSize);
        NativeArray<int2> positions = GetRandomPositions(erosionBrush, mapSize);
        NativeArray<float> hardnessMap = CreateHardnessMap(heightMap, erosionData.useHardnessMap);
        int brushEdgeLength = erosionData.particleBrushSize * 2;

        HydraulicErosionJob erosionJob = new HydraulicErosionJob
        {
            hardnessMap = hardnessMap,
            maxLifeTime = erosionData.maxLifeTime,
            inertia = erosionData.inertia,
            sedimentCapacityFactor = erosionData.sedimentCapacityFactor,
            minSedimentCapacity = erosionData.minSedimentCapacity,
            depositSpeed = erosionData.depositionSpeed,
            erodeSpeed = erosionData.erodeSpeed,
            evaporateSpeed = erosionData.evaporateSpeed,
            gravity = erosionData.gravity,
            startSpeed = erosionData.startSpeed,
            startWater = erosionData.startWater,
            brush = brush,
            brushEdgeLength = brushEdgeLength,
            map = map,
            mapSize = mapSize,
            startPositions = positions
        };

        // The struct copy shares the brush, positions and hardness arrays, and only the map is
        // swapped. One Dispose call therefore frees the shared arrays.
        HydraulicErosionJob mainThreadErosionJob = erosionJob;
        mainThreadErosionJob.map = mainThreadMap;

        JobHandle parallelJobHandle = erosionJob.Schedule(erosionBrush.particlesCount, 32);
        // Run executes every index in order on the calling thread while the scheduled copy works
        // on its own map.
        mainThreadErosionJob.Run(erosionBrush.particlesCount);
        parallelJobHandle.Complete();

        float[] differences = new float[heightMap.Length];
        for (int i = 0; i < differences.Length; i++)
        {
            differences[i] = math.abs(mainThreadMap[i] - map[i]);
        }

        map.Dispose();
        mainThreadMap.Dispose();
        erosionJob.Dispose();

        return differences;
    }

    /// <summary>
    /// Does the same work as ErodeWithJobs on the GPU: it uploads the inputs, runs kernel 0 of
    /// erosionShader, and reads the eroded map back into heightMap.
    /// </summary>
    public void ErodeWithCompute(float[] heightMap, ErosionData erosionData, ErosionBrush erosionBrush, int mapSize)
    {
        NativeArray<float> brush = CreateBrush(erosionData.particleBrushSize);
        NativeArray<int2> positions = GetRandomPositions(erosionBrush, mapSize);
        NativeArray<float> hardnessMap = CreateHardnessMap(heightMap, erosionData.useHardnessMap);

        ComputeBuffer brushBuffer = new ComputeBuffer(brush.Length, sizeof(float));
        ComputeBuffer positionsBuffer = new ComputeBuffer(positions.Length, sizeof(int) * 2);
        ComputeBuffer mapBuffer = new ComputeBuffer(mapSize * mapSize, sizeof(float));
        // The buffer sizes assume heightMap.Length equals mapSize×mapSize, because SetData copies
        // the whole array.
        ComputeBuffer hardnessMapBuffer = new ComputeBuffer(mapSize * mapSize, sizeof(float));

        brushBuffer.name = "Brush buffer";
        positionsBuffer.name = "Position buffer";
        mapBuffer.name = "Map buffer";
        hardnessMapBuffer.name = "Hardness Map buffer";

        brushBuffer.SetData(brush);
        positionsBuffer.SetData(positions);
        mapBuffer.SetData(heightMap);
        hardnessMapBuffer.SetData(hardnessMap);

        erosionShader.SetBuffer(0, "brush", brushBuffer);
        erosionShader.SetBuffer(0, "startPositions", positionsBuffer);
        erosionShader.SetBuffer(0, "map", mapBuffer);
        erosionShader.SetBuffer(0, "hardnessMap", hardnessMapBuffer);

        erosionShader.SetInt("maxLifeTime", erosionData.maxLifeTime);
        erosionShader.SetFloat("inertia", erosionData.inertia);
        erosionShader.SetFloat("sedimentCapacityFactor", erosionData.sedimentCapacityFactor);
        erosionShader.SetFloat("minSedimentCapacity", erosionData.minSedimentCapacity);
        erosionShader.SetFloat("depositSpeed", erosionData.depositionSpeed);
        erosionShader.SetFloat("erodeSpeed", erosionData.erodeSpeed);
        erosionShader.SetFloat("evaporateSpeed", erosionData.evaporateSpeed);
        erosionShader.SetFloat("gravity", erosionData.gravity);
        erosionShader.SetFloat("startWater", erosionData.startWater);
        erosionShader.SetFloat("startSpeed", erosionData.startSpeed);

        int brushEdgeLength = erosionData.particleBrushSize * 2;
        erosionShader.SetInt("brushEdgeLength", brushEdgeLength);
        erosionShader.SetInt("mapSize", mapSize);

        // One thread group per 512 droplets, rounded up; for example, 1000 droplets give 2 groups.
        int threadGroupsSize = Mathf.CeilToInt(erosionBrush.particlesCount / 512f);
        erosionShader.Dispatch(0, threadGroupsSize, 1, 1);

        mapBuffer.GetData(heightMap);
        mapBuffer.Release();
        brushBuffer.Release();
        positionsBuffer.Release();
        hardnessMapBuffer.Release();
        brush.Dispose();
        positions.Dispose();
        hardnessMap.Dispose();
    }

    /// <summary>
    /// Builds a square brush of edge 2·brushRadius. Each weight falls off linearly with distance
    /// from the centre and reaches 0 at brushRadius. The weights are then scaled so they sum to 1,
    /// which keeps the total amount eroded independent of the brush size.
    /// </summary>
    NativeArray<float> CreateBrush(int brushRadius)
    {
        float brushTotal = 0;

        int brushEdgeLength = brushRadius * 2;
        // The centre sits between the middle cells, so the weights are symmetric on an even grid.
        float2 center = new float2(brushRadius - .5f, brushRadius - .5f);

        NativeArray<float> brush = new NativeArray<float>(brushEdgeLength * brushEdgeLength, Allocator.TempJob);
        for (int x = 0; x < brushEdgeLength; x++)
        {
            for (int y = 0; y < brushEdgeLength; y++)
            {
                // Example with radius 2 and centre (1.5, 1.5): cell (1,1) is 0.707 away and weighs
                // 1.293, while corner (0,0) is 2.121 away and weighs 0.
                float brushWeight = math.max(0, brushRadius - math.length(center - new float2(x, y)));
                brushTotal += brushWeight;
                brush[y * brushEdgeLength + x] = brushWeight;
            }
        }

        for (int i = 0; i < brush.Length; i++)
        {
            brush[i] /= brushTotal;
        }

        return brush;
    }

    /// <summary>
    /// Picks one start cell per droplet. Every position stays within 0..mapSize-2 on both axes, so
    /// the erosion code can read the right and lower neighbours without going out of bounds.
    /// </summary>
    NativeArray<int2> GetRandomPositions(ErosionBrush erosionBrush, int mapSize)
    {
        NativeArray<int2> positions = new NativeArray<int2>(erosionBrush.particlesCount, Allocator.TempJob);

        switch (erosionBrush.brushType)
        {
            case ErosionBrushType.WholeMap:
                for (int i = 0; i < erosionBrush.particlesCount; i++)
                {
                    // The integer Range excludes its upper bound, so the largest coordinate is
                    // mapSize-2.
                    int x = UnityEngine.Random.Range(0, mapSize - 1);
                    int y = UnityEngine.Random.Range(0, mapSize - 1);
                    positions[i] = new int2(x, y);
                }
                break;

            case ErosionBrushType.Circle:
                for (int i = 0; i < erosionBrush.particlesCount; i++)
                {
                    // Samples a disc of radius·10 around point and redraws until the sample lands
                    // inside the valid interior.
                    Vector2 position = UnityEngine.Random.insideUnitCircle * erosionBrush.radius * 10f + erosionBrush.point;
                    while (position.x < 0 || position.y < 0 || position.x >= mapSize - 1 || position.y >= mapSize - 1)
                    {
                        position = UnityEngine.Random.insideUnitCircle * erosionBrush.radius * 10f + erosionBrush.point;
                    }

                    // The int2 conversion truncates toward zero, and the coordinates are
                    // non-negative here, so this picks the cell that contains the sample.
                    positions[i] = new int2(position);
                }
                break;
        }

        return positions;
    }

    /// <summary>
    /// Returns one resistance value per cell, from 0 to 1, which scales erosion by (1 - hardness).
    /// With useHardness set, cells with heights strictly between 0.4 and 0.7 get 0.8 and so erode
    /// at a fifth of the normal rate.
    /// </summary>
    public NativeArray<float> CreateHardnessMap(float[] heightMap, bool useHardness)
    {
        NativeArray<float> hardnessMap = new NativeArray<float>(heightMap.Length, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

        if (useHardness)
        {
            for (int i = 0; i < heightMap.Length; i++)
            {
                hardnessMap[i] = heightMap[i] > .4 && heightMap[i] < .7 ? .8f : 0;
            }
        }
        else
        {
            // The array was allocated uninitialized, so every cell must be written explicitly even
            // when hardness is off.
            for (int i = 0; i < heightMap.Length; i++)
            {
                hardnessMap[i] = 0;
            }
        }

        return hardnessMap;
    }
}
