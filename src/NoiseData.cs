/*
 * Noise preset asset holding the settings edited in the panel, with two ways to hand them to a
 * generator. InitializeJob fills a HeightMapJob and draws one random 2D offset per octave from
 * UnityEngine.Random, so the seed set beforehand decides the offsets. InitializeCompute writes the
 * settings into a compute shader's uniforms.
 */
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

[CreateAssetMenu]
public class NoiseData : ScriptableObject
{
    [Space] public NoiseType noiseType;
    public int octaves = 2;
    public float lacunarity = 1f;
    [Range(0f, 1f)] public float persistance = 0.5f;
    public float initScale = 2;
    public float heightMultiplier = 5f;

    public void InitializeJob(out HeightMapJob job, NativeArray<float> map, int mapSize)
    {
        // TempJob allocation handed over inside the job, so whoever runs the job must dispose it.
        var offsets = new NativeArray<float2>(octaves, Allocator.TempJob);
        for (int i = 0; i < offsets.Length; i++)
        {
            offsets[i] = float2(UnityEngine.Random.Range(-10000f, 10000f), UnityEngine.Random.Range(-10000f, 10000f));
        }

        job = new HeightMapJob()
        {
            octaves = octaves,
            lacunarity = lacunarity,
            persistance = persistance,
            initScale = initScale,
            type = noiseType,
            map = map,
            mapSize = mapSize,
            offsets = offsets,
        };
    }

    /// <summary>
    /// Sets only size and octave settings; noise type, offsets and height multiplier are not passed
    /// here.
    /// </summary>
    public void InitializeCompute(ComputeShader compute, int mapSize)
    {
        compute.SetInt("mapSize", mapSize);
        compute.SetInt("octaves", octaves);
        compute.SetFloat("lacunarity", lacunarity);
        compute.SetFloat("persistance", persistance);
        compute.SetFloat("initScale", initScale);
    }
}
