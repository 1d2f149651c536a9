/*
 * Simulates one water droplet per job index over a shared height map. Each step, the droplet reads
 * a bilinear height and gradient, moves one unit downhill with inertia, and compares the old and
 * new heights. From that it either deposits sediment at its cell or erodes the area around it
 * through the normalized brush, scaled by the hardness map. Speed and water then change, and the
 * droplet stops when it goes flat, leaves the interior or reaches maxLifeTime.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using System.Runtime.CompilerServices;
using static Unity.Mathematics.math;

[BurstCompile]
public struct HydraulicErosionJob : IJobParallelFor, IDisposable
{
    /// <summary>
    /// Without the parallel-for restriction, a droplet could only write its own index; here
    /// droplets write anywhere they travel.
    /// </summary>
    [NativeDisableParallelForRestriction] public NativeArray<float> map;
    [ReadOnly] public NativeArray<float> hardnessMap;
    [ReadOnly] public NativeArray<float> brush;
    [ReadOnly] public NativeArray<int2> startPositions;

    [ReadOnly] public int mapSize;
    public int brushEdgeLength;

    [ReadOnly] public int maxLifeTime;
    [ReadOnly] public float inertia;
    [ReadOnly] public float sedimentCapacityFactor;
    [ReadOnly] public float minSedimentCapacity;
    [ReadOnly] public float depositSpeed;
    [ReadOnly] public float erodeSpeed;
    [ReadOnly] public float evaporateSpeed;
    [ReadOnly] public float gravity;
    [ReadOnly] public float startWater;
    [ReadOnly] public float startSpeed;

    public void Execute(int index)
    {
        float2 pos = startPositions[index];
        float2 dir = float2(0);
        float speed = startSpeed;
        float water = startWater;
        float sediment = 0;

        for (int i = 0; i < maxLifeTime; i++)
        {
            // Get center cell and offset to it
            int2 centerPos = (int2)pos;
            // The position stays within 0..mapSize-2 on each axis, so centerId+mapSize+1 is always
            // a valid index.
            int centerId = centerPos.y * mapSize + centerPos.x;
            float2 offset = pos - centerPos;

            // Calculate gradient and current height
            float2 gradient = CalculateGradient(centerPos, offset);
            float currentHeight = CalculateHeight(centerPos, offset);

            // Calculate direction with inertia and check it
            dir = lerp(-gradient, dir, inertia);
            // inertia 0 follows the slope exactly and 1 keeps the previous direction; a zero
            // result has no direction to normalize.
            if (dir.x == 0 && dir.y == 0)
                break;

            // normalize dir
            dir = normalize(dir);

            // Increment pos and offset with direction
            pos += dir;
            // The upper bound is mapSize-1 so the next bilinear read of the right and lower
            // neighbours stays in range.
            if (pos.x < 0 || pos.x >= mapSize - 1 || pos.y < 0 || pos.y >= mapSize - 1)
                break;

            int2 newCenterPos = (int2)(pos);
            float2 newOffset = pos - newCenterPos;

            // Calculate new height and delta height
            float newHeight = CalculateHeight(newCenterPos, newOffset);
            float deltaHeight = newHeight - currentHeight;

            // Calculate sediment capacity
            float sedimentCapacity = max(-deltaHeight * speed * water * sedimentCapacityFactor, minSedimentCapacity);

            // Deposit sediment if conditions are right
            if (sediment > sedimentCapacity || deltaHeight > 0)
            {
                // Uphill, the droplet fills the rise up to the sediment it carries; otherwise it
                // drops a depositSpeed fraction of the excess.
                float deltaSediment = (deltaHeight > 0) ? min(deltaHeight, sediment) : (sediment - sedimentCapacity) * depositSpeed;
                sediment -= deltaSediment;

                // The four bilinear weights sum to 1, so the full deltaSediment is spread over the
                // corners of the cell just left.
                map[centerId] += deltaSediment * (1 - offset.x) * (1 - offset.y);
                map[centerId + 1] += deltaSediment * offset.x * (1 - offset.y);
                map[centerId + mapSize] += deltaSediment * (1 - offset.x) * offset.y;
                map[centerId + mapSize + 1] += deltaSediment * offset.x * offset.y;
            }

            // Erode sediment
            else
            {
                // Capping at -deltaHeight keeps a single step from digging the cell below the
                // point the droplet moved to.
                float sedimentToErode = min((sedimentCapacity - sediment) * erodeSpeed, -deltaHeight);

                int brushRadius = brushEdgeLength / 2;
                for (int x = 0; x < brushEdgeLength; x++)
                {
                    for (int y = 0; y < brushEdgeLength; y++)
                    {
                        // The brush square covers centerPos-r through centerPos+r-1 on each axis;
                        // cells off the map are skipped and their share is lost.
                        int2 erosionPos = int2(centerPos.x + x - brushRadius, centerPos.y + y - brushRadius);
                        if (erosionPos.x >= 0 && erosionPos.x < mapSize && erosionPos.y >= 0 && erosionPos.y < mapSize)
                        {
                            int brushIndex = y * brushEdgeLength + x;
                            int mapIndex = erosionPos.y * mapSize + erosionPos.x;
                            float weightedErodeAmount = sedimentToErode * brush[brushIndex] * (1 - hardnessMap[mapIndex]);
                            map[mapIndex] -= weightedErodeAmount;
                            sediment += weightedErodeAmount;
                        }
                    }
                }
            }

            // Update speed and water
            speed = sqrt(max(0, speed * speed - deltaHeight * gravity));
            // Evaporation is geometric; for example, evaporateSpeed 0.01 leaves about 74% of the
            // water after 30 steps.
            water *= (1 - evaporateSpeed);
        }
    }

    /// <summary>
    /// Bilinear interpolation of the four corner heights, with offset in [0,1) measured from coord.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private float CalculateHeight(int2 coord, float2 offset)
    {
        int index = coord.y * mapSize + coord.x;
        float height00 = map[index];
        float height01 = map[index + 1];
        float height10 = map[index + mapSize];
        float height11 = map[index + mapSize + 1];

        return height00 * (1 - offset.x) * (1 - offset.y) + height01 * offset.x * (1 - offset.y) + height10 * (1 - offset.x) * offset.y + height11 * offset.x * offset.y;
    }

    /// <summary>
    /// The partial derivatives of the bilinear surface: x uses the horizontal differences blended
    /// by offset.y, and y uses the vertical differences blended by offset.x.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private float2 CalculateGradient(int2 coord, float2 offset)
    {
        int index = coord.y * mapSize + coord.x;
        float height00 = map[index];
        float height01 = map[index + 1];
        float height10 = map[index + mapSize];
        float height11 = map[index + mapSize + 1];

        float gradientX = (height01 - height00) * (1 - offset.y) + (height11 - height10) * offset.y;
        float gradientY = (height10 - height00) * (1 - offset.x) + (height11 - height01) * offset.x;

        return float2(gradientX, gradientY);
    }

    /// <summary>
    /// The map is not freed here; the callers free it themselves.
    /// </summary>
    public void Dispose()
    {
        brush.Dispose();
        startPositions.Dispose();
        hardnessMap.Dispose();
    }
}
