/*
 * Renders a float map as a grayscale, point-filtered texture and saves that texture as a PNG under
 * the project's data folder. Create reuses the texture unless the width changes, stretches the
 * values to 0 to 1 between the map's minimum and maximum, and uploads the result with Apply.
 */
using System.IO;
using UnityEngine;

public class TextureGenerator : MonoBehaviour
{
    [HideInInspector]
    public Texture2D texture;

    public void SaveTexture(string fileName)
    {
        string dirPath = Application.dataPath + "/";

        byte[] bytes = texture.EncodeToPNG();
        File.WriteAllBytes(dirPath + fileName, bytes);
        Debug.Log("Texture saved");
    }

    public void Create(int resolution, float[] map, bool normalize = true)
    {
        // Only the width is checked, since textures are always made square.
        if (texture == null || texture.width != resolution)
        {
            texture = new Texture2D(resolution, resolution);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
        }

        float minValue = float.MaxValue, maxValue = float.MinValue;
        for (int i = 0; i < map.Length; i++)
        {
            if (minValue > map[i]) minValue = map[i];
            if (maxValue < map[i]) maxValue = map[i];
        }

        Color[] colorMap = new Color[map.Length];
        for (int i = 0; i < map.Length; i++)
        {
            // With minimum -2 and maximum 3, a value of 0.5 maps to 0.5; if all values are equal,
            // InverseLerp returns 0 and the texture is black.
            var value = normalize ? Mathf.InverseLerp(minValue, maxValue, map[i]) : map[i];
            colorMap[i] = new Color(value, value, value);
        }

        // SetPixels expects one colour per pixel, so the map length must equal resolution squared.
        texture.SetPixels(colorMap);
        texture.Apply();
    }
}
