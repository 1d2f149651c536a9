/*
 * Runs an interactive terrain tool: an IMGUI side panel edits noise and erosion presets, the
 * camera moves with the movement axes and turns on right-drag, and left-clicking the mesh erodes
 * around the point that was hit. GenerateMesh builds a new height map with the compute or the jobs
 * path. ErodeHeightMap passes the stored heightMap to erosion. Both then rebuild the texture and
 * the mesh from that array. A click schedules a parallel raycast job over every mesh triangle in
 * Update, and LateUpdate of the same frame completes it, takes the nearest hit, converts it to map
 * coordinates and erodes with a circle brush. The Profile tab runs coroutines that time the
 * compute and job paths over listed sizes and particle counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/// <summary>
/// Count is not a real mode; it sizes the toolbar label array built in Awake, so it never gets its
/// own button.
/// </summary>
public enum ViewMode
{
    Mesh,
    Erosion,
    Map,                
    Profile,
    Count,
}

public class Manager : MonoBehaviour
{
    /// <summary>
    /// Pixels of mouse movement per frame are multiplied by this to get degrees of camera rotation.
    /// </summary>
    private const float mouseSensitivity = 0.25f;
    /// <summary>
    /// World units per second; the input vector is normalized first, so diagonal movement is no
    /// faster.
    /// </summary>
    private const float cameraMoveSpeed = 15f;

    public Transform cameraTransform;
    public HeightMapGenerator heightMapGenerator;
    public MeshGenerator meshGenerator;
    public TextureGenerator textureGenerator;
    public List<NoiseData> noiseDataPresets;
    public List<ErosionData> erosionDataPresets;

    /// <summary>
    /// Side length of the square height map in samples, so the map holds meshSize * meshSize
    /// values; the slider keeps it between 64 and 1024.
    /// </summary>
    private int meshSize = 256;
    /// <summary>
    /// Hashed with GetHashCode to seed UnityEngine.Random before generating or eroding, unless
    /// useRandomSeed is set.
    /// </summary>
    private string seed = "0";
    /// <summary>
    /// Reparsed every time the erosion panel draws; text that is not a whole number leaves the
    /// brush's previous count in place.
    /// </summary>
    private string particlesCountString = "2000";
    /// <summary>
    /// Added to the end of the preset lists in Awake, so they show up as the last button of each
    /// grid.
    /// </summary>
    private NoiseData customNoiseData;
    private ErosionData customErosionData;
    private bool useRandomSeed;
    /// <summary>
    /// Shared by click erosion, the erosion buttons and profiling; each caller overwrites brushType
    /// or particlesCount before use.
    /// </summary>
    private ErosionBrush erosionBrush = new ErosionBrush();

    private ViewMode viewMode;
    private string[] viewModeTexts;
    private Vector3 mousePreviousPos;
    /// <summary>
    /// The selected index of each grid indexes straight into the matching preset list.
    /// </summary>
    private SelectionGridState noiseSelectionGrid;
    private SelectionGridState erosionSelectionGrid;
    private SelectionGridState noiseTypeSelectionGrid;
    /// <summary>
    /// Null until the first GenerateMesh; its length is compared with meshSize * meshSize to detect
    /// a size change.
    /// </summary>
    private float[] heightMap;
    /// <summary>
    /// Switches both generation and erosion between the compute shader path and the jobs path.
    /// </summary>
    private bool useCompute;
    // mesh raycast
    private Camera mainCamera;
    /// <summary>
    /// The job, its handle and the flag carry a raycast from Update to LateUpdate; while
    /// scheduledJob is true the job's native arrays are still allocated.
    /// </summary>
    private RaycastMeshJob raycastJob;
    private JobHandle raycastJobHandle;
    private bool scheduledJob;
    // map saving
    private string textureName = "Texture";
    // profile timings
    private List<string> testResults = new List<string>();
    /// <summary>
    /// Space-separated lists; entries that do not parse as integers are skipped by the test
    /// coroutines.
    /// </summary>
    private string testParticlesString = "512 1000 10000 50000 500000";
    private string testMapSizesString = "256 512 1024 2048 4096";
    /// <summary>
    /// Number of repeated runs per size or count; a failed parse in the text field sets it to 0, so
    /// no runs happen.
    /// </summary>
    int testBatches = 10;
    // ui
    private bool autoUpdateNoise;
    /// <summary>
    /// Set once in Awake to the left quarter of the screen; clicks inside it do not raycast the
    /// mesh.
    /// </summary>
    private Rect uiRect;

    /// <summary>
    /// Sliders write straight into the returned preset object, so edits stay with that preset when
    /// switching between grid entries.
    /// </summary>
    private NoiseData selectedNoiseData
    { get { return noiseDataPresets[noiseSelectionGrid.selected]; } }

    private ErosionData selectedErosionData
    { get { return erosionDataPresets[erosionSelectionGrid.selected]; } }

    /// <summary>
    /// The custom presets must be appended before the label arrays are built, or they would get no
    /// grid button.
    /// </summary>
    private void Awake()
    {
        // Indices run from 0 to Count - 1, so every real mode gets its enum name as a label.
        viewModeTexts = new string[(int)ViewMode.Count];
        for (int i = 0; i < viewModeTexts.Length; i++)
        {
            viewModeTexts[i] = ((ViewMode)i).ToString();
        }
        customNoiseData = ScriptableObject.CreateInstance<NoiseData>();
        customNoiseData.name = "Custom";
        noiseDataPresets.Add(customNoiseData);
        customErosionData = ScriptableObject.CreateInstance<ErosionData>();
        customErosionData.name = "Custom";
        erosionDataPresets.Add(customErosionData);

        // init noise data grid
        string[] noiseDataPresetsNames = new string[noiseDataPresets.Count];
        for (int i = 0; i < noiseDataPresetsNames.Length; i++)
        {
            noiseDataPresetsNames[i] = noiseDataPresets[i].name;
        }
        noiseSelectionGrid.labels = noiseDataPresetsNames;
        noiseSelectionGrid.xCount = 2;

        // init erosion data grid
        string[] erosionDataPresetsNames = new string[erosionDataPresets.Count];
        for (int i = 0; i < erosionDataPresetsNames.Length; i++)
        {
            erosionDataPresetsNames[i] = erosionDataPresets[i].name;
        }
        erosionSelectionGrid.labels = erosionDataPresetsNames;
        erosionSelectionGrid.xCount = 2;

        string[] noiseTypes = new string[(int)NoiseType.Count];
        for (int i = 0; i < noiseTypes.Length; i++)
        {
            noiseTypes[i] = ((NoiseType)i).ToString();
        }
        noiseTypeSelectionGrid.labels = noiseTypes;
        noiseTypeSelectionGrid.xCount = 2;

        mainCamera = Camera.main;

        // The same width also sizes the GUI layout in OnGUI, so the blocked area matches the drawn
        // panel.
        uiRect = new Rect(0f, 0f, Screen.width / 4, Screen.height); // block clicks on ui

        erosionBrush.radius = 2f;
    }

    private void Update()
    {
        // Previous minus current, so moving the mouse 40 pixels right gives x = -10, and the yaw
        // below turns by +10 degrees.
        var mouseDelta = (mousePreviousPos - Input.mousePosition) * mouseSensitivity;
        // Stored every frame, even when not dragging, so a drag starts without a jump.
        mousePreviousPos = Input.mousePosition;

        var horizontal = Input.GetAxisRaw("Horizontal");
        var vertical = Input.GetAxisRaw("Vertical");

        var moveInput = cameraTransform.forward * vertical + cameraTransform.right * horizontal;
        cameraTransform.position += moveInput.normalized * cameraMoveSpeed * Time.deltaTime;

        if (Input.GetMouseButton(1))
        {
            // Yaw turns around the world up axis and pitch around the camera's own right axis,
            // which keeps the horizon level.
            cameraTransform.Rotate(new Vector3(0f, 1f, 0f), -mouseDelta.x, Space.World);
            cameraTransform.Rotate(cameraTransform.right, mouseDelta.y, Space.World);
        }

        // Runs every frame while the left button is held, so dragging keeps eroding along the
        // path.
        if (Input.GetMouseButton(0) && !uiRect.Contains(Input.mousePosition))
        {
            // Zero before any mesh has been generated, which skips the raycast.
            int triangleAmount = meshGenerator.mesh.triangles.Length / 3;
            if (triangleAmount != 0)
            {
                var ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                // Vertex and index data are copied into TempJob native arrays, with one result
                // slot per triangle; LateUpdate disposes all three.
                raycastJob = new RaycastMeshJob()
                {
                    verts = new NativeArray<Vector3>(meshGenerator.mesh.vertices, Allocator.TempJob),
                    indices = new NativeArray<int>(meshGenerator.mesh.triangles, Allocator.TempJob),
                    ray = ray,
                    result = new NativeArray<float>(triangleAmount, Allocator.TempJob),
                };

                // A parallel-for with one index per triangle, handed out in batches of 8.
                raycastJobHandle = raycastJob.Schedule(raycastJob.result.Length, 8);
                scheduledJob = true;
            }
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so the job can run alongside other scripts
    /// before it is waited on here.
    /// </summary>
    private void LateUpdate()
    {
        if (scheduledJob)
        {
            scheduledJob = false;
            raycastJobHandle.Complete();

            // Takes the smallest per-triangle distance; if no entry is below float.MaxValue, the
            // click is treated as a miss.
            float shortestHit = float.MaxValue;
            for (int i = 0; i < raycastJob.result.Length; i++)
            {
                float result = raycastJob.result[i];
                if (result < shortestHit)
                    shortestHit = result;
            }

            // Disposed before the miss check returns early, so the arrays are freed on every path.
            raycastJob.indices.Dispose();
            raycastJob.verts.Dispose();
            raycastJob.result.Dispose();

            if (shortestHit == float.MaxValue)
                return;

            // modify erosion brush location
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            // The ray is rebuilt from the mouse position in the same frame, so it matches the ray
            // the job tested.
            Vector3 hit = ray.GetPoint(shortestHit);

            Vector2 mapPos = new Vector2();
            // Maps world x and z from -MeshScale to +MeshScale onto 0 to meshSize; with MeshScale
            // 10 and meshSize 256, hit.x = 5 gives 0.75 and then 192. Lerp clamps, so hits past
            // the edge stick to it.
            mapPos.x = Mathf.Lerp(0, meshSize, (hit.x / MeshGenerator.MeshScale) * 0.5f + 0.5f);
            mapPos.y = Mathf.Lerp(0, meshSize, (hit.z / MeshGenerator.MeshScale) * 0.5f + 0.5f);

            erosionBrush.point = mapPos;
            // Clicks erode locally with a circle; both erosion buttons switch the brush back to
            // WholeMap.
            erosionBrush.brushType = ErosionBrushType.Circle;
            ErodeHeightMap();
        }
    }

    private void OnGUI()
    {
        Layout.Begin(6, (int)uiRect.width);

        // The returned index of the clicked button is cast back to a ViewMode.
        viewMode = (ViewMode)GUI.Toolbar(Layout.Next(6, 1), (int)viewMode, viewModeTexts);
        Layout.Space(8);

        GUI.Label(Layout.Next(3, 1), "Seed:");
        seed = GUI.TextField(Layout.Next(3, 1), seed);
        useRandomSeed = GUI.Toggle(Layout.Next(6, 1), useRandomSeed, "Use Random Seed");
        useCompute = GUI.Toggle(Layout.Next(6, 1), useCompute, "Use Shaders");
        Layout.Space(10);

        switch (viewMode)
        {
            case ViewMode.Mesh: DrawMeshSettings(); break;
            case ViewMode.Erosion: DrawErosionSettings(); break;
            case ViewMode.Map: DrawMapSettings(); break;
            case ViewMode.Profile: DrawProfileSettings(); break;
        }

        Layout.End();
    }

    /// <summary>
    /// Returns the slider's value, so callers must write it back; callers storing ints truncate it,
    /// for example a life time of 12.7 becomes 12.
    /// </summary>
    public float LabeledHorizontalSlider(string label, float min, float max, float value)
    {
        GUI.Label(Layout.Next(3, 1), label);
        value = GUI.HorizontalSlider(Layout.Next(2, 1), value, min, max);
        GUI.Label(Layout.Next(1, 1), value.ToString("F2"));
        return value;
    }

    /// <summary>
    /// Every slider edits the selected erosion preset directly; the brush radius is the size of the
    /// circle used for click erosion.
    /// </summary>
    private void DrawErosionSettings()
    {
        GUI.Label(Layout.Next(6, 1), "Presets:");
        erosionSelectionGrid.Draw();
        Layout.Space(10);

        GUI.Label(Layout.Next(3, 1), "Particles Count:");
        particlesCountString = GUI.TextField(Layout.Next(3, 1), particlesCountString);

        // Because the truncated int is read back on the next draw, this slider only moves in whole
        // steps.
        selectedErosionData.maxLifeTime = (int)LabeledHorizontalSlider("Life Time:", 1f, 64f, selectedErosionData.maxLifeTime);
        selectedErosionData.inertia = LabeledHorizontalSlider("Inertia:", 0f, 1f, selectedErosionData.inertia);
        selectedErosionData.sedimentCapacityFactor = LabeledHorizontalSlider("Sediment Capacity:", 0.1f, 20f, selectedErosionData.sedimentCapacityFactor);
        selectedErosionData.minSedimentCapacity = LabeledHorizontalSlider("Min sediment Cap.:", 0f, 15f, selectedErosionData.minSedimentCapacity);
        selectedErosionData.depositionSpeed = LabeledHorizontalSlider("Deposition Speed:", 0f, 1f, selectedErosionData.depositionSpeed);
        selectedErosionData.erodeSpeed = LabeledHorizontalSlider("Erode Speed:", 0f, 15f, selectedErosionData.erodeSpeed);
        selectedErosionData.evaporateSpeed = LabeledHorizontalSlider("Evaporate Speed:", 0f, 15f, selectedErosionData.evaporateSpeed);
        selectedErosionData.gravity = LabeledHorizontalSlider("Gravity:", 1f, 20f, selectedErosionData.gravity);
        selectedErosionData.startWater = LabeledHorizontalSlider("Start Water:", 0f, 30f, selectedErosionData.startWater);
        selectedErosionData.startSpeed = LabeledHorizontalSlider("Start Speed:", 0f, 30f, selectedErosionData.startSpeed);
        selectedErosionData.particleBrushSize = (int)LabeledHorizontalSlider("Particle Brush Size:", 1f, 8f, selectedErosionData.particleBrushSize);
        selectedErosionData.useHardnessMap = GUI.Toggle(Layout.Next(6, 1), selectedErosionData.useHardnessMap, "Use Hardness Map");
        Layout.Space(5);
        erosionBrush.radius = LabeledHorizontalSlider("Erosion Brush Size:", 0.1f, 5f, erosionBrush.radius);

        if (int.TryParse(particlesCountString, out int count))
            erosionBrush.particlesCount = count;

        // Regenerates from noise first, so erosion starts over from fresh terrain instead of
        // adding to earlier passes.
        if (GUI.Button(Layout.Next(6, 1), "Refresh and Erode"))
        {
            erosionBrush.brushType = ErosionBrushType.WholeMap;
            GenerateMesh();
            ErodeHeightMap();
        }
        // Erodes the current map, so repeated presses build on the previous result; a map is
        // generated only if none exists yet.
        if (GUI.Button(Layout.Next(6, 1), "Erode"))
        {
            erosionBrush.brushType = ErosionBrushType.WholeMap;
            if (heightMap == null) GenerateMesh();
            ErodeHeightMap();
        }
    }

    private void DrawMeshSettings()
    {
        GUI.Label(Layout.Next(6, 1), "Presets:");
        noiseSelectionGrid.Draw();
        Layout.Space(10);

        GUI.Label(Layout.Next(6, 1), "Noise Type: ");
        // The grid is synced from the preset before drawing, so switching presets shows that
        // preset's noise type.
        noiseTypeSelectionGrid.selected = (int)selectedNoiseData.noiseType;
        noiseTypeSelectionGrid.Draw();
        selectedNoiseData.noiseType = (NoiseType)noiseTypeSelectionGrid.selected;
        Layout.Space(5);

        meshSize = (int)LabeledHorizontalSlider("Mesh Size:", 64, 1024, meshSize);
        selectedNoiseData.octaves = (int)LabeledHorizontalSlider("Octaves:", 1, 16, selectedNoiseData.octaves);
        selectedNoiseData.lacunarity = LabeledHorizontalSlider("Lacunarity:", 0f, 5f, selectedNoiseData.lacunarity);
        selectedNoiseData.persistance = LabeledHorizontalSlider("Persistance:", 0f, 1f, selectedNoiseData.persistance);
        selectedNoiseData.initScale = LabeledHorizontalSlider("Scale", 0.1f, 5f, selectedNoiseData.initScale);
        selectedNoiseData.heightMultiplier = LabeledHorizontalSlider("Height:", 0.1f, 10f, selectedNoiseData.heightMultiplier);
        autoUpdateNoise = GUI.Toggle(Layout.Next(6, 1), autoUpdateNoise, "Auto Update");

        // GUI.changed is true when any control changed during this OnGUI call, so with auto update
        // on, dragging a slider regenerates the map every time it moves.
        if (autoUpdateNoise && GUI.changed)
            GenerateMesh();


        Layout.Space(10);
        if (GUI.Button(Layout.Next(6, 1), "Generate"))
        {
            GenerateMesh();
        }
    }

    // refreshes mesh
    private void ErodeHeightMap()
    {
        // After the size slider moved, the map is made anew at the new size before it is eroded.
        if (heightMap == null || heightMap.Length != meshSize * meshSize) GenerateMesh();
        // With a fixed seed, reseeding makes each erosion draw the same UnityEngine.Random
        // sequence.
        if (!useRandomSeed) UnityEngine.Random.InitState(seed.GetHashCode());

        if (useCompute)
            heightMapGenerator.ErodeWithCompute(heightMap, selectedErosionData, erosionBrush, meshSize);
        else
            heightMapGenerator.ErodeWithJobs(heightMap, selectedErosionData, erosionBrush, meshSize);

        // The texture and the mesh are rebuilt from heightMap after erosion.
        textureGenerator.Create(meshSize, heightMap);
        meshGenerator.RefreshMesh(heightMap, meshSize, selectedNoiseData.heightMultiplier);
    }

    /// <summary>
    /// Replaces heightMap with a fresh array made from noise, so earlier erosion is dropped.
    /// </summary>
    private void GenerateMesh()
    {
        // NoiseData draws its octave offsets from UnityEngine.Random, so the same seed gives the
        // same terrain.
        if (!useRandomSeed) UnityEngine.Random.InitState(seed.GetHashCode());

        if (useCompute)
            heightMap = heightMapGenerator.CreateHeightMapWithCompute(selectedNoiseData, meshSize);
        else
            heightMap = heightMapGenerator.CreateHeightMapWithJobs(selectedNoiseData, meshSize);

        textureGenerator.Create(meshSize, heightMap);
        meshGenerator.RefreshMesh(heightMap, meshSize, selectedNoiseData.heightMultiplier);
    }

    private void DrawMapSettings()
    {
        GUI.Label(Layout.Next(2, 1), "Texture Name: ");
        textureName = GUI.TextField(Layout.Next(4, 1), textureName);

        if (GUI.Button(Layout.Next(6, 1), "Test Difference"))
        {
            erosionBrush.brushType = ErosionBrushType.WholeMap;
            if (heightMap == null || heightMap.Length != meshSize * meshSize) GenerateMesh();
            // Only the texture is rebuilt, from the returned array; the mesh keeps showing the
            // last terrain.
            var difference = heightMapGenerator.TestDifference(heightMap, selectedErosionData, erosionBrush, meshSize);
            textureGenerator.Create(meshSize, difference);
        }

        if (GUI.Button(Layout.Next(6, 1), "Save Texture"))
        {
            // TextureGenerator writes the file under Application.dataPath, with this name plus
            // ".png".
            StringBuilder sb = new StringBuilder();
            sb.Append(textureName);
            sb.Append(".png");
            textureGenerator.SaveTexture(sb.ToString());
        }

        // The texture preview gets a much taller row than the controls.
        GUI.Label(Layout.Next(6, 30), textureGenerator.texture);
    }

    private void DrawProfileSettings()
    {
        GUI.Label(Layout.Next(6, 1), SystemInfo.processorType);
        GUI.Label(Layout.Next(6, 1), $"CPU Frequency: {SystemInfo.processorFrequency} MHz, Cores: {SystemInfo.processorCount}");
        GUI.Label(Layout.Next(6, 1), SystemInfo.graphicsDeviceName);
        GUI.Label(Layout.Next(6, 1), $"Memory Size: {SystemInfo.systemMemorySize} MB");
        Layout.Space(10);

        GUI.Label(Layout.Next(3, 1), "Batches: ");
        // The field shows the current value, and typing replaces it on the next parse; non-numeric
        // text turns it into 0.
        int.TryParse(GUI.TextField(Layout.Next(3, 1), testBatches.ToString()), out testBatches);
        GUI.Label(Layout.Next(6, 1), "Map Sizes: ");
        testMapSizesString = GUI.TextField(Layout.Next(6, 1), testMapSizesString);
        GUI.Label(Layout.Next(6, 1), "Particle Counts: ");
        testParticlesString = GUI.TextField(Layout.Next(6, 1), testParticlesString);
        if(GUI.Button(Layout.Next(6, 1), "Clear"))
        {
            testResults.Clear();
        }
        Layout.Space(5);

        // Each button starts its own coroutine, so pressing several runs them side by side and
        // mixes their rows in testResults.
        if (GUI.Button(Layout.Next(6, 1), "Test All"))
        {
            StartCoroutine(TestTimings());
        }

        if (GUI.Button(Layout.Next(6, 1), "Test Height Map"))
        {
            StartCoroutine(TestHeightMapGeneration());
        }
        if (GUI.Button(Layout.Next(6, 1), "Test Erosion"))
        {
            StartCoroutine(TestErosion());
        }
        if (GUI.Button(Layout.Next(6, 1), "Save results"))
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(SystemInfo.processorType);
            sb.AppendLine($"CPU Frequency: {SystemInfo.processorFrequency} MHz, Cores: {SystemInfo.processorCount}");
            sb.AppendLine(SystemInfo.graphicsDeviceName);
            sb.AppendLine($"Memory Size: {SystemInfo.systemMemorySize} MB");
            for (int r = 0; r < testResults.Count; r++)
            {
                sb.AppendLine(testResults[r]);
            }
            // Colons are not allowed in Windows file names, nor slashes in any.
            string date = DateTime.Now.ToString().Replace(':', '-').Replace('/', '-');
            // A relative path, so the file lands in the process's working directory.
            File.WriteAllText("Test results " + date + ".txt", sb.ToString());
        }
        GUI.enabled = true;

        for (int i = 0; i < testResults.Count; i++)
        {
            GUI.Label(Layout.Next(6, 1), testResults[i]);
        }
    }

    /// <summary>
    /// Yielding one frame after each run lets the panel redraw and show the rows added so far.
    /// </summary>
    private IEnumerator TestErosion()
    {
        var particles = new List<int>();
        var strings = testParticlesString.Split(' ');
        foreach(string s in strings)
        {
            if(int.TryParse(s, out int count))
            {
                particles.Add(count);
            }
        }

        testResults.Add("Erosion:");
        // Results are stored as semicolon-separated rows, one per batch, with times in whole
        // milliseconds.
        testResults.Add($"Particles; Compute Time; Job Time;");
        for (int i = 0; i < particles.Count; i++)
        {
            for (int r = 0; r < testBatches; r++)
            {
                long computeTime = TestErosionOnce(particles[i], true);
                yield return null;
                long jobTime = TestErosionOnce(particles[i], false);
                yield return null;

                testResults.Add($"{particles[i]}; {computeTime}; {jobTime};");
            }
        }
    }

    private IEnumerator TestHeightMapGeneration()
    {
        var mapSizes = new List<int>();
        var strings = testMapSizesString.Split(' ');
        foreach (string s in strings)
        {
            if (int.TryParse(s, out int count))
            {
                mapSizes.Add(count);
            }
        }

        testResults.Add("Map Generation:");
        testResults.Add($"Mesh Size; Compute Time; Job Time;");
        for (int i = 0; i < mapSizes.Count; i++)
        {
            for (int r = 0; r < testBatches; r++)
            {
                long computeTime = TestHeightMapOnce(mapSizes[i], true);
                yield return null;
                long jobTime = TestHeightMapOnce(mapSizes[i], false);
                yield return null;

                testResults.Add($"{mapSizes[i]}; {computeTime}; {jobTime};");
            }
        }
    }

    /// <summary>
    /// Yielding a nested IEnumerator makes Unity finish the height map tests before the erosion
    /// tests begin.
    /// </summary>
    private IEnumerator TestTimings()
    {
        yield return TestHeightMapGeneration();
        yield return TestErosion();
    }

    /// <summary>
    /// Uses a fixed seed, preset 0 and a 1024 map for both paths, so both start from the same
    /// input; only the erosion call is timed. brushType is left as last set, and particlesCount
    /// stays changed after the test.
    /// </summary>
    private long TestErosionOnce(int particleCount, bool useCompute)
    {
        UnityEngine.Random.InitState(1);
        Stopwatch stopwatch = new Stopwatch();
        // The input map always comes from the compute path, whichever erosion path is being timed.
        var map = heightMapGenerator.CreateHeightMapWithCompute(noiseDataPresets[0], 1024);
        erosionBrush.particlesCount = particleCount;

        if (useCompute)
        {
            stopwatch.Start();
            heightMapGenerator.ErodeWithCompute(map, erosionDataPresets[0], erosionBrush, 1024);
            stopwatch.Stop();
        }
        else
        {
            stopwatch.Start();
            heightMapGenerator.ErodeWithJobs(map, erosionDataPresets[0], erosionBrush, 1024);
            stopwatch.Stop();
        }

        return stopwatch.ElapsedMilliseconds;
    }

    /// <summary>
    /// The generated map is thrown away; only the time spent is kept.
    /// </summary>
    private long TestHeightMapOnce(int mapSize, bool useCompute)
    {
        UnityEngine.Random.InitState(1);
        Stopwatch stopwatch = new Stopwatch();
        if (useCompute)
        {
            stopwatch.Start();
            heightMapGenerator.CreateHeightMapWithCompute(noiseDataPresets[0], mapSize);
            stopwatch.Stop();
        }
        else
        {
            stopwatch.Start();
            heightMapGenerator.CreateHeightMapWithJobs(noiseDataPresets[0], mapSize);
            stopwatch.Stop();
        }

        return stopwatch.ElapsedMilliseconds;
    }
}
