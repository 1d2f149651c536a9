// The host: does the engine's part for the stand-in in stubs/. It builds the scene, loads the presets,
// runs the frames and turns the commands read from standard input into mouse, keyboard and GUI input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// Builds a fixed scene of camera, terrain mesh, generators and a Manager, then drives it from
/// standard input, one command per line. The constructor sets every Manager field and loads the
/// presets before Awake is sent, so Awake sees a finished scene. Each command writes the static
/// Input or GUI state, runs frames, then reads that state back. GUI clears clickText or setLabel
/// once a control uses it, so a value still set after the frame means nothing matched.
/// </summary>
public class Host
{
    public readonly Manager manager;
    public readonly Transform cameraTransform;
    public readonly MeshGenerator meshGenerator;
    public readonly TextureGenerator textureGenerator;
    /// <summary>
    /// Receivers of every message, in send order: the mesh, height map and texture generators, then
    /// the manager.
    /// </summary>
    readonly List<MonoBehaviour> m_Behaviours = new List<MonoBehaviour>();

    public static void Main()
    {
        var host = new Host();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            try
            {
                host.Command(line);
            }
            catch (Exception e)
            {
                // A failing command, such as mouse with too few numbers, prints only its message
                // and reading goes on with the next line.
                Console.WriteLine(e.Message);
            }
        }
        // At end of input, a wait with no count runs frames until no behaviour has a coroutine
        // left, so started work finishes before exit.
        host.Command("wait");
    }

    public Host()
    {
        // Shaders and presets are read beside the executable, not from the working directory; a
        // missing file throws out of the constructor, before the command loop and its try.
        string dir = AppContext.BaseDirectory;
        // Input starts at rest, with the cursor in the middle of the screen.
        Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        Array.Clear(Input.mouseButtons);
        Input.axes.Clear();
        GUI.clickText = GUI.setLabel = null;

        // The camera looks down at 45 degrees at the middle of the mesh.
        var cameraObject = new GameObject("Main Camera");
        cameraObject.AddComponent<Camera>();
        cameraTransform = cameraObject.transform;
        cameraTransform.position = new Vector3(0, 20, -20);
        // Turning forward (0, 0, 1) by 45 degrees about world x gives (0, -0.71, 0.71); from (0,
        // 20, -20) that line meets y = 0 at the origin.
        cameraTransform.Rotate(new Vector3(1, 0, 0), 45, Space.World);

        var terrain = new GameObject("Terrain");
        terrain.AddComponent<MeshFilter>();
        terrain.AddComponent<MeshRenderer>();
        meshGenerator = terrain.AddComponent<MeshGenerator>();

        var generators = new GameObject("Generators");
        var heightMapGenerator = generators.AddComponent<HeightMapGenerator>();
        heightMapGenerator.heightMapShader = new ComputeShader(Path.Combine(dir, "Shaders", "HeightMap.compute"));
        heightMapGenerator.erosionShader = new ComputeShader(Path.Combine(dir, "Shaders", "Erosion.compute"));
        textureGenerator = generators.AddComponent<TextureGenerator>();

        manager = new GameObject("Manager").AddComponent<Manager>();
        manager.cameraTransform = cameraTransform;
        manager.heightMapGenerator = heightMapGenerator;
        manager.meshGenerator = meshGenerator;
        manager.textureGenerator = textureGenerator;
        manager.noiseDataPresets = LoadPresets<NoiseData>(Path.Combine(dir, "Presets", "Noise"));
        manager.erosionDataPresets = LoadPresets<ErosionData>(Path.Combine(dir, "Presets", "Erosion"));

        m_Behaviours.AddRange(new MonoBehaviour[] { meshGenerator, heightMapGenerator, textureGenerator, manager });
        // AddComponent does not call Awake, so it is sent here, after all the fields above are
        // set.
        Send(b => b.SendMessage("Awake"));
    }

    /// <summary>
    /// Reads the "field: value" lines of each .asset file; Unity writes enums and bools as numbers.
    /// </summary>
    static List<T> LoadPresets<T>(string folder) where T : ScriptableObject, new()
    {
        var presets = new List<T>();
        foreach (string file in Directory.GetFiles(folder, "*.asset").Order())
        {
            var preset = ScriptableObject.CreateInstance<T>();
            foreach (string line in File.ReadLines(file))
            {
                // Splits at the first ": " only: "  x: 6" gives key "x" and value "6" after
                // trimming, while a line with no ": ", such as a bare "MonoBehaviour:", is
                // skipped.
                string[] pair = line.Split(": ", 2);
                if (pair.Length < 2)
                    continue;
                string key = pair[0].Trim(), value = pair[1].Trim();
                // Only public instance fields match, by exact name, and keys without one are
                // ignored. Numbers convert with the invariant culture, so "0.5" reads the same in
                // any locale; a value that cannot convert to the field's type throws.
                var field = typeof(T).GetField(key);
                if (key == "m_Name")
                    preset.name = value;
                else if (field != null && field.FieldType == typeof(bool))
                    field.SetValue(preset, value != "0");
                else if (field != null && field.FieldType.IsEnum)
                    field.SetValue(preset, Enum.ToObject(field.FieldType, int.Parse(value)));
                else if (field != null)
                    field.SetValue(preset, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }
            presets.Add(preset);
        }
        return presets;
    }

    /// <summary>
    /// Calls the message on each behaviour. An exception is printed and the frame goes on.
    /// </summary>
    void Send(Action<MonoBehaviour> message)
    {
        foreach (var behaviour in m_Behaviours)
        {
            try
            {
                message(behaviour);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }

    /// <summary>
    /// Runs one frame, at most 60 a second.
    /// </summary>
    public void Frame()
    {
        // The budget is 1000 / 60 = 16 ms in integer milliseconds: a frame whose work takes 5 ms
        // sleeps 11, and one over budget sleeps 0.
        long frameEnd = Environment.TickCount64 + 1000 / 60;
        Time.NextFrame();
        Send(b => b.SendMessage("Update"));
        Send(b => b.SendMessage("LateUpdate"));
        // Cleared before OnGUI, so controls lists only this pass and a label left from the last
        // pass cannot take this pass's set.
        GUI.BeginPass();
        Send(b => b.SendMessage("OnGUI"));
        Send(b => b.StepCoroutines());
        Thread.Sleep((int)Math.Max(0, frameEnd - Environment.TickCount64));
    }

    /// <summary>
    /// Runs one command: each runs one frame, but wait, which runs as many as it says.
    /// </summary>
    public void Command(string line)
    {
        // Splits off the first word; an empty or blank line gives no words, reaches case null and
        // runs no frame.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words.FirstOrDefault())
        {
            case "click":
                GUI.clickText = rest;
                Frame();
                if (GUI.clickText != null)
                    Console.WriteLine($"No control with the text \"{rest}\"");
                GUI.clickText = null;
                break;
            case "set":
                string[] pair = rest.Split('=', 2);
                // "set Octaves: = 6" gives label "Octaves" and value "6". Without "=" the value is
                // empty, which a slider still counts as matched but leaves its value unchanged.
                GUI.setLabel = pair[0].Trim().TrimEnd(':');
                GUI.setValue = pair.Length > 1 ? pair[1].Trim() : "";
                Frame();
                if (GUI.setLabel != null)
                    Console.WriteLine($"No text field or slider after the label \"{GUI.setLabel}\"");
                GUI.setLabel = null;
                break;
            case "mouse":
                // "mouse 0 640 100" puts the cursor at (640, 620) and holds button 0 for exactly
                // this frame.
                int[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                // Commands count from the top left, Unity's mouse from the bottom left.
                Input.mousePosition = new Vector3(args[1], Screen.height - args[2], 0);
                Input.mouseButtons[args[0]] = true;
                Frame();
                Input.mouseButtons[args[0]] = false;
                break;
            case "key":
                string[] axis = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The axis keeps its value after the frame, so it still acts on later frames until
                // another key command sets it, for example to 0.
                Input.axes[axis[0]] = float.Parse(axis[1], CultureInfo.InvariantCulture);
                Frame();
                break;
            case "wait":
                if (rest == "")
                {
                    while (m_Behaviours.Any(b => b.runningCoroutines > 0))
                        Frame();
                }
                else
                {
                    // A count of zero or less runs no frame.
                    for (int i = int.Parse(rest); i > 0; i--)
                        Frame();
                }
                break;
            case "screen":
                // Runs a frame first, so the listed controls come from a fresh OnGUI pass.
                Frame();
                foreach (string control in GUI.controls)
                    Console.WriteLine(control);
                Console.WriteLine($"Camera: position {cameraTransform.position}, forward {cameraTransform.forward}");
                var mesh = meshGenerator.mesh;
                Console.WriteLine($"Mesh: {mesh.vertices.Length} vertices, {mesh.triangles.Length / 3} triangles");
                break;
            case null:
                break;
            default:
                // An unknown command prints the usage and runs no frame.
                Console.WriteLine("Commands: click TEXT | set LABEL = VALUE | mouse BUTTON X Y | key AXIS VALUE | wait [N] | screen");
                break;
        }
    }
}
