/*
 * Computes one height-map cell per job index by summing several octaves of Perlin or simplex
 * noise. Each octave has its own offset, a scale that grows by lacunarity and an amplitude that
 * shrinks by persistance. The sum is then divided by the total amplitude.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

[BurstCompile]
public struct HeightMapJob : IJobParallelFor, IDisposable
{
    [ReadOnly] public int octaves;
    [ReadOnly] public float lacunarity;
    [ReadOnly] public float persistance;
    [ReadOnly] public NativeArray<float2> offsets;
    [ReadOnly] public float initScale;
    [ReadOnly] public int mapSize;
    [ReadOnly] public NoiseType type;

    public NativeArray<float> map;

    public void Execute(int index)
    {
        // The index is read row-major, so x is the column and y is the row.
        int x = index % mapSize;
        int y = index / mapSize;
        float amplitude = 1;
        float scale = initScale;
        float noiseHeight = 0;
        // After the loop it holds the total of the amplitudes used.
        float amplitudeSum = 0;
        // Maps the cell to the range [-1, 1) before it is scaled, so initScale sets how much noise
        // space the map covers.
        float2 halfPosValue = new float2(x / (float)mapSize, y / (float)mapSize) * 2f - 1f;

        for (int i = 0; i < octaves; i++)
        {
            float2 position = halfPosValue * scale + offsets[i];

            switch (type)
            {
                case NoiseType.Perlin:
                    noiseHeight += noise.cnoise(position) * amplitude;
                    break;

                case NoiseType.Simplex:
                    noiseHeight += noise.snoise(position) * amplitude;
                    break;
            }

            amplitudeSum += amplitude;
            amplitude *= persistance;
            scale *= lacunarity;
        }

        // Example: 3 octaves with persistance 0.5 give amplitudes 1, 0.5 and 0.25, so the weighted
        // sum is divided by 1.75.
        map[index] = noiseHeight / amplitudeSum;
    }

    public void Dispose()
    {
        offsets.Dispose();
    }
}
