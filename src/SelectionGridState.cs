/*
 * Draws a labelled selection grid six layout columns wide and stores the chosen index.
 */
using UnityEngine;

public struct SelectionGridState
{
    public int selected;
    public string[] labels;
    public int xCount;

    public void Draw()
    {
        // For example, 7 labels at 3 per row need 3 rows.
        int ySize = Mathf.CeilToInt((float)labels.Length / xCount);
        selected = GUI.SelectionGrid(Layout.Next(6, ySize), selected, labels, xCount);
    }
}
