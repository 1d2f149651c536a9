/*
 * Drives a fresh Host through text commands such as set, click, mouse, key, wait and screen, then
 * checks its mesh, texture, camera, the GUI.controls text list and the files it writes. Run
 * replays commands in order on one new Host, and tests send further commands with host.Command.
 * Heights reads vertex y values in vertex order as the height map, and Difference sums the
 * absolute per-cell change between two such maps. Tests that read files delete earlier copies
 * first so only this run's output is found.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class HostTests
{
    static Host Run(params string[] commands)
    {
        var host = new Host();
        foreach (string command in commands)
            host.Command(command);
        return host;
    }

    static float[] Heights(Host host) => host.meshGenerator.mesh.vertices.Select(v => v.y).ToArray();

    static double Difference(float[] a, float[] b) => a.Zip(b).Sum(p => System.Math.Abs(p.First - p.Second));

    [Fact]
    public void GenerateBuildsTextureAndMeshOfMeshSize()
    {
        var host = Run("set Mesh Size = 64", "click Hills", "click Simplex", "click Generate");
        Assert.Equal(64, host.textureGenerator.texture.width);
        Assert.Equal(64 * 64, host.meshGenerator.mesh.vertices.Length);
        Assert.Equal(NoiseType.Simplex, host.manager.noiseDataPresets[0].noiseType);
        Assert.True(Heights(host).Max() - Heights(host).Min() > 1);
    }

    [Fact]
    public void AutoUpdateRegeneratesOnAChangedSlider()
    {
        var host = Run("click Auto Update", "set Mesh Size = 80");
        Assert.Equal(80 * 80, host.meshGenerator.mesh.vertices.Length);
        Assert.Contains("Toggle: [x] Auto Update", GUI.controls);
    }

    [Fact]
    public void ErodeChangesTheMapAndRefreshStartsAgain()
    {
        var host = Run("set Mesh Size = 64", "click Generate", "click Erosion", "set Particles Count = 1000");
        float[] generated = Heights(host);
        host.Command("click Erode");
        float[] once = Heights(host);
        host.Command("click Erode");
        float[] twice = Heights(host);
        host.Command("click Refresh and Erode");
        Assert.True(Difference(generated, once) > 0.1);
        Assert.True(Difference(once, twice) > 0.1);
        // The same seed gives the same map and droplets; only racing writes differ.
        Assert.True(Difference(Heights(host), once) < Difference(twice, once) / 10);

        // A map of another size than the slider's is made anew before it is eroded.
        host.Command("click Mesh");
        host.Command("set Mesh Size = 80");
        host.Command("click Erosion");
        host.Command("click Erode");
        Assert.Equal(80 * 80, host.meshGenerator.mesh.vertices.Length);
        Assert.Equal(80, host.textureGenerator.texture.width);
    }

    [Fact]
    public void LeftDragErodesAroundTheHit()
    {
        var host = Run("click Generate", "click Erosion");
        float[] before = Heights(host);
        // A click on the panel does not reach the mesh.
        host.Command("mouse 0 100 360");
        Assert.Equal(before, Heights(host));

        Assert.True(host.meshGenerator.RaycastMesh(Camera.main.ScreenPointToRay(new Vector3(640, 360, 0)), out float distance));
        Vector3 hit = Camera.main.ScreenPointToRay(new Vector3(640, 360, 0)).GetPoint(distance);
        // The grid spans -10 to 10 world units over 256 cells, so cell = (world / 10 + 1) * 128,
        // and world 0 is cell 128.
        var hitCell = new float2((hit.x / 10 + 1) * 128, (hit.z / 10 + 1) * 128);
        // Two frames of the held button at the screen centre, whose ray was just found to hit the
        // mesh.
        host.Command("mouse 0 640 360");
        host.Command("mouse 0 640 360");
        float[] after = Heights(host);

        // Droplets start within 20 cells, run 30 steps and erode 3 cells around them; the second
        // frame's ray meets the eroded mesh a few cells off.
        int changed = 0;
        for (int i = 0; i < after.Length; i++)
        {
            if (after[i] == before[i]) continue;
            changed++;
            // 20 start cells, 30 steps and 3 brush cells give 53, so the bound of 64 leaves 11
            // cells for the second frame's shifted hit.
            Assert.True(math.length(new float2(i % 256, i / 256) - hitCell) < 64);
        }
        Assert.True(changed > 100);
    }

    [Fact]
    public void CameraMovesAndTurns()
    {
        var host = Run();
        Vector3 start = host.cameraTransform.position, forward = host.cameraTransform.forward;
        // One frame with Vertical at 1, then released; the move must point along the camera's
        // forward within 0.001.
        host.Command("key Vertical 1");
        host.Command("key Vertical 0");
        Vector3 moved = host.cameraTransform.position - start;
        Assert.True(moved.magnitude > 0);
        Assert.Equal(0, (moved.normalized - forward).magnitude, 3);

        // Dragging 40 pixels to the right turns 10 degrees about the world's up.
        host.Command("mouse 1 640 360");
        host.Command("mouse 1 680 360");
        // 40 pixels for 10 degrees is 0.25 degrees per pixel.
        Vector3 expected = Quaternion.AngleAxis(10, new Vector3(0, 1, 0)) * forward;
        Assert.Equal(0, (host.cameraTransform.forward - expected).magnitude, 3);
    }

    [Fact]
    public void TestDifferenceShowsTheDifferenceMap()
    {
        var host = Run("set Mesh Size = 64", "click Generate", "click Map");
        var heightMap = host.textureGenerator.texture.GetPixels();
        host.Command("click Test Difference");
        Assert.Equal(64, host.textureGenerator.texture.width);
        Assert.NotEqual(heightMap, host.textureGenerator.texture.GetPixels());
        Assert.Contains("Label: texture 64x64", GUI.controls);

        host.Command("click Mesh");
        host.Command("set Mesh Size = 80");
        host.Command("click Map");
        host.Command("click Test Difference");
        Assert.Equal(80 * 80, host.meshGenerator.mesh.vertices.Length);
        Assert.Equal(80, host.textureGenerator.texture.width);
    }

    [Fact]
    public void ProfileRunsAddRowsAndClearEmptiesThem()
    {
        // Batches 1 with one map size and one particle count gives one row per run; wait lets the
        // run finish, and the assertions read GUI.controls after screen.
        var host = Run("click Profile", "set Batches = 1", "set Map Sizes = 64", "set Particle Counts = 100", "click Test Height Map", "wait", "screen");
        Assert.Contains("Label: Map Generation:", GUI.controls);
        Assert.Single(GUI.controls, c => c.StartsWith("Label: 64; "));
        host.Command("click Test Erosion");
        host.Command("wait");
        host.Command("screen");
        Assert.Single(GUI.controls, c => c.StartsWith("Label: 100; "));
        host.Command("click Clear");
        host.Command("screen");
        Assert.DoesNotContain("Label: Map Generation:", GUI.controls);
        host.Command("click Test All");
        host.Command("wait");
        host.Command("screen");
        // Ending in n: picks out the section headers, which Test All must add with map generation
        // before erosion.
        Assert.Equal(new[] { "Label: Map Generation:", "Label: Erosion:" }, GUI.controls.Where(c => c.EndsWith("n:")));
    }

    [Fact]
    public void SaveTextureWritesThePng()
    {
        // Deleting first means a stale file cannot satisfy the read.
        File.Delete("Saved map.png");
        Run("set Mesh Size = 64", "click Generate", "click Map", "set Texture Name = Saved map", "click Save Texture");
        byte[] png = File.ReadAllBytes("Saved map.png");
        // The PNG header holds the width and height, big-endian, from byte 16.
        Assert.Equal(new byte[] { 0, 0, 0, 64, 0, 0, 0, 64 }, png.Skip(16).Take(8));
    }

    [Fact]
    public void SaveResultsWritesTheRows()
    {
        // Invariant culture fixes how numbers are formatted on this thread, so the written rows
        // match the expected text.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Old result files are removed so Single finds only this run's file.
        foreach (string old in Directory.GetFiles(".", "Test results *.txt"))
            File.Delete(old);
        Run("click Profile", "set Batches = 1", "set Map Sizes = 64", "click Test Height Map", "wait", "click Save results");
        string results = File.ReadAllText(Directory.GetFiles(".", "Test results *.txt").Single());
        Assert.StartsWith(SystemInfo.processorType, results);
        Assert.Contains("Map Generation:", results);
        // Carriage returns are dropped so the check holds with either line ending.
        Assert.Contains("\n64; ", results.Replace("\r", ""));
    }
}
