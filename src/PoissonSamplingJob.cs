/*
 * Places points with Poisson-disc sampling inside a square region, from one seeded generator so
 * the output repeats between runs. Starting from the centre, it tries up to
 * sampleCountBeforeRejection candidates around a random active point at a distance between r and
 * 2r. It accepts the first candidate that keeps at least pointRadius from all nearby points, and
 * drops an active point once all its tries fail. grid keeps a 1-based index into points for each
 * cell, where 0 means empty, so neighbour checks scan only nearby cells.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct PoissonSamplingJob : IJob
{
    public NativeList<Vector2> points;
    public float pointRadius;
    public float regionSize;
    public int sampleCountBeforeRejection;
    public NativeArray<int> grid;
    public NativeList<Vector2> spawnPoints;
    public float cellSize;
    public int gridSize;
    public float padding;

    public void Execute()
    {
        Unity.Mathematics.Random rand = new Unity.Mathematics.Random(256);
        // The centre only seeds the search; it is never added to points or to the grid.
        spawnPoints.Add(new Vector2(regionSize, regionSize) / 2);

        while (spawnPoints.Length > 0)
        {
            int selectedIndex = rand.NextInt(0, spawnPoints.Length);
            Vector2 selectedPoint = spawnPoints[selectedIndex];

            bool isSampleRejected = true;
            for (int i = 0; i < sampleCountBeforeRejection; i++)
            {
                float angle = rand.NextFloat() * math.PI * 2;
                Vector2 direction = new Vector2(math.sin(angle), math.cos(angle));
                Vector2 sample = selectedPoint + direction * rand.NextFloat(pointRadius, pointRadius * 2);

                if (IsValid(sample, cellSize))
                {
                    points.Add(sample);
                    spawnPoints.Add(sample);
                    int cellIndex = (int)(sample.y / cellSize) * gridSize + (int)(sample.x / cellSize);
                    // A 1-based index is stored so that a zeroed grid reads as empty everywhere.
                    grid[cellIndex] = points.Length;
                    isSampleRejected = false;
                    break;
                }
            }

            if (isSampleRejected)
            {
                spawnPoints.RemoveAtSwapBack(selectedIndex);
            }
        }
    }

    private bool IsValid(Vector2 point, float cellSize)
    {
        // Samples within padding of any edge are rejected, which keeps every point inside the
        // padded square.
        if (point.x < padding || point.x > regionSize - padding || point.y < padding || point.y > regionSize - padding)
        {
            return false;
        }

        int cellX = (int)(point.x / cellSize);
        int cellY = (int)(point.y / cellSize);

        // A window of ±2 cells finds every point closer than pointRadius only if cellSize is at
        // least pointRadius/2.
        int startX = math.max(0, cellX - 2);
        int endX = math.min(cellX + 2, gridSize - 1);
        int startY = math.max(0, cellY - 2);
        int endY = math.min(cellY + 2, gridSize - 1);

        for (int x = startX; x <= endX; x++)
        {
            for (int y = startY; y <= endY; y++)
            {
                int otherPointIndex = GridCell(x, y) - 1;
                if (otherPointIndex != -1)
                {
                    float squaredDist = math.lengthsq(point - points[otherPointIndex]);

                    float r = pointRadius * pointRadius;
                    if (squaredDist < r)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    private int GridCell(int x, int y)
    {
        int cellIndex = y * gridSize + x;
        return grid[cellIndex];
    }
}
