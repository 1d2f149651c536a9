// Stand-in for Unity's immediate-mode GUI. Nothing is drawn: each pass records its controls as text,
// and the input that the host sets acts on the control that it names.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class GUI
    {
        public static bool changed;
        public static bool enabled = true;

        // Input for the next pass, set by the host: a click on the control drawn with clickText, or
        // setValue for the text field or slider drawn right after the label setLabel.
        public static string clickText;
        public static string setLabel;
        public static string setValue;

        /// <summary>
        /// The controls of the current or last pass, one line each.
        /// </summary>
        public static readonly List<string> controls = new List<string>();
        static string s_LastLabel;

        /// <summary>
        /// Called by the host before each OnGUI pass.
        /// </summary>
        public static void BeginPass()
        {
            changed = false;
            controls.Clear();
            s_LastLabel = null;
        }

        public static void Label(Rect position, string text)
        {
            Draw("Label", text);
            s_LastLabel = text.Trim().TrimEnd(':');
        }

        public static void Label(Rect position, Texture image)
        {
            Draw("Label", image == null ? "no texture" : $"texture {image.width}x{image.height}");
        }

        public static bool Button(Rect position, string text)
        {
            Draw("Button", text);
            return Clicked(text);
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            if (Clicked(text)) value = !value;
            Draw("Toggle", (value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static int Toolbar(Rect position, int selected, string[] texts) => Cells("Toolbar", selected, texts);

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => Cells("SelectionGrid", selected, texts);

        public static string TextField(Rect position, string text)
        {
            if (Typed(out string value)) text = value;
            Draw("TextField", text);
            return text;
        }

        /// <summary>
        /// Input is clamped to the range; a value given by the caller is returned as it is.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (Typed(out string text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float typed))
                value = Mathf.Clamp(typed, leftValue, rightValue);
            Draw("Slider", string.Create(CultureInfo.InvariantCulture, $"{value} ({leftValue}..{rightValue})"));
            return value;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;

        public static void EndScrollView() { }

        static int Cells(string kind, int selected, string[] texts)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (Clicked(texts[i])) selected = i;
            }
            var cells = new string[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                cells[i] = i == selected ? "[" + texts[i] + "]" : texts[i];
            }
            Draw(kind, string.Join(" | ", cells));
            return selected;
        }

        static void Draw(string kind, string text)
        {
            controls.Add(kind + ": " + text);
            s_LastLabel = null;
        }

        static bool Clicked(string text)
        {
            if (clickText == null || clickText != text.Trim())
                return false;
            clickText = null;
            changed = true;
            return true;
        }

        static bool Typed(out string value)
        {
            value = setValue;
            if (setLabel == null || setLabel != s_LastLabel)
                return false;
            setLabel = null;
            changed = true;
            return true;
        }
    }
}
