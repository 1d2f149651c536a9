/*
 * Provides a static cursor for immediate-mode GUI rectangles that packs controls into equal
 * columns inside a scroll view. Begin resets the cursor, Next hands out cells and wraps rows,
 * NewLine and Space move the cursor down, and End closes the scroll view. The calls need to run in
 * that order during each GUI pass.
 */
using UnityEngine;

public static class Layout
{
    public const int RowHeight = 24;

    static Rect m_Current;
    static int m_ColumnWidth;
    static int m_NextRowHeight;
    static int m_Columns;
    static int m_CurrentColumn;
    static Vector2 m_ScrollPos;

    public static Rect Begin(int columnsCount, int panelWidth)
    {
        m_ColumnWidth = panelWidth / columnsCount;
        // The content height comes from the cursor's y in the previous pass, which is read before
        // it is reset on the next line.
        m_ScrollPos = GUI.BeginScrollView(new Rect(0, 0, panelWidth + 25, Screen.height), m_ScrollPos, new Rect(0, 0, panelWidth, m_Current.y));
        m_Current = new Rect(0, 0, m_ColumnWidth, RowHeight);
        m_NextRowHeight = RowHeight;
        m_Columns = columnsCount;
        m_CurrentColumn = 0;
        return m_Current;
    }

    public static void End()
    {
        GUI.EndScrollView();
    }

    /// <summary>
    /// Returns a rectangle xCount columns wide and yCount rows tall. When the row is full it wraps,
    /// advancing by the tallest item in that row.
    /// </summary>
    public static Rect Next(int xCount, int yCount = 1)
    {
        Rect rect = m_Current;
        rect.width = m_ColumnWidth * xCount;
        rect.height = RowHeight * yCount;

        m_NextRowHeight = Mathf.Max(m_NextRowHeight, RowHeight * yCount);
        m_Current.x += m_ColumnWidth * xCount;
        m_CurrentColumn += xCount;

        if (m_CurrentColumn >= m_Columns)
        {
            NewLine();
        }

        return rect;
    }

    public static Rect NewLine()
    {
        m_Current.x = 0;
        m_Current.y += m_NextRowHeight;
        m_NextRowHeight = RowHeight;
        m_CurrentColumn = 0;
        return m_Current;
    }

    /// <summary>
    /// Only moves down; the column position and the current row's height stay the same.
    /// </summary>
    public static void Space(int space)
    {
        m_Current.y += space;
    }
}
