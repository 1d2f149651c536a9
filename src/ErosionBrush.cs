using UnityEngine;

public class ErosionBrush
{
    // Main properties
    public ErosionBrushType brushType;
    public int particlesCount;

    // Circle brush properties
    public Vector2 point;
    /// <summary>
    /// Radius in brush units; the circle sampler scales it by 10 to get map cells.
    /// </summary>
    public float radius;
}
