/// <summary>
/// Noise algorithms to choose from; Count only sizes the selection grid.
/// </summary>
public enum NoiseType
{
    Perlin,
    Simplex,
    Count,
}
