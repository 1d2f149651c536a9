using UnityEngine;

[CreateAssetMenu]
public class ErosionData : ScriptableObject
{
    public int maxLifeTime;
    [Range(0, 1)] public float inertia;
    [Space]
    public float sedimentCapacityFactor; // Multiplier for how much sediment a droplet can carry
    /// <summary>
    /// Keeps erosion running on flat ground where the height drop gives almost no capacity.
    /// </summary>
    public float minSedimentCapacity; // Used to prevent carry capacity getting too close to zero on flatter terrain
    [Range(0, 1)] public float depositionSpeed;
    [Range(0, 1)] public float erodeSpeed;
    [Range(0, 1)] public float evaporateSpeed;
    public float gravity;
    public float startWater;
    public float startSpeed;

    // Brush properties
    [Space]
    [Range(1, 8)] public int particleBrushSize;

    public bool useHardnessMap;
}
