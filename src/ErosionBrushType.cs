/// <summary>
/// Chooses whether erosion covers the whole height map or only a circle around a point.
/// </summary>
public enum ErosionBrushType
{
    WholeMap,
    Circle,
}
