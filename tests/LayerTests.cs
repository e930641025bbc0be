/*
 * Runs the plug-in's layer commands through Host on one model whose layers form two trees, and
 * checks what each command prints and where objects end up. Deleted layers keep their table index,
 * so objects are compared by layer index and live layers by name.
 */
using System.Linq;
using Rhino;
using Xunit;

public class LayerTests
{
  // Building > Walls > Windows; Scaffolding (hidden) > Props.
  const string Model = """
    { "layers": [
        { "Name": "Default" },
        { "Name": "Building", "Id": "00000000-0000-0000-0000-0000000000b1" },
        { "Name": "Walls", "Id": "00000000-0000-0000-0000-0000000000a2", "ParentLayerId": "00000000-0000-0000-0000-0000000000b1" },
        { "Name": "Windows", "ParentLayerId": "00000000-0000-0000-0000-0000000000a2" },
        { "Name": "Scaffolding", "Id": "00000000-0000-0000-0000-0000000000c4", "IsVisible": false },
        { "Name": "Props", "ParentLayerId": "00000000-0000-0000-0000-0000000000c4" } ],
      "objects": [
        { "Attributes": { "LayerIndex": 0 }, "Geometry": { "Type": "Point" } },
        { "Attributes": { "LayerIndex": 2 }, "Geometry": { "Type": "Mesh" } },
        { "Attributes": { "LayerIndex": 3 }, "Geometry": { "Type": "Brep" } },
        { "Attributes": { "LayerIndex": 4 }, "Geometry": { "Type": "Point" } },
        { "Attributes": { "LayerIndex": 5 }, "Geometry": { "Type": "Brep" } } ] }
    """;

  static int[] LayerIndexes() { return RhinoDoc.ActiveDoc.Objects.Select(o => o.Attributes.LayerIndex).ToArray(); }

  /// <summary>
  /// The layer table also enumerates deleted layers, so they are filtered out here.
  /// </summary>
  static string[] LiveLayers() { return RhinoDoc.ActiveDoc.Layers.Where(l => !l.IsDeleted).Select(l => l.Name).ToArray(); }

  [Fact]
  public void ConsolidateLayersMovesObjectsToTopLevelLayersAndDeletesSublayers()
  {
    string output = Host.Run(Model, "VALTAREX_ConsolidateLayers");

    Assert.Contains("Moved 3 objects to their top-level layers and deleted 3 sublayers.", output);
    // Objects on Walls (2) and Windows (3) go to Building (1), and the one on Props (5) goes to
    // Scaffolding (4).
    Assert.Equal(new[] { 0, 1, 1, 4, 4 }, LayerIndexes());
    Assert.Equal(new[] { "Default", "Building", "Scaffolding" }, LiveLayers());
  }

  [Fact]
  public void ConsolidateLayersWithoutSublayersChangesNothing()
  {
    // Neither layer has a parent.
    string output = Host.Run("""{ "layers": [ { "Name": "Default" }, { "Name": "Walls" } ] }""", "VALTAREX_ConsolidateLayers");

    Assert.Contains("nothing to consolidate", output);
    Assert.Equal(new[] { "Default", "Walls" }, LiveLayers());
  }

  [Fact]
  public void DeleteHiddenLayersPurgesThemWithSublayersAndObjects()
  {
    string output = Host.Run(Model, "VALTAREX_DeleteHiddenLayers");

    // Scaffolding (4) and Props (5) are purged along with their objects.
    Assert.Contains("Deleted 2 layers and 2 objects.", output);
    Assert.Equal(new[] { "Default", "Building", "Walls", "Windows" }, LiveLayers());
    Assert.Equal(new[] { 0, 2, 3 }, LayerIndexes());
  }

  [Fact]
  public void OnlyGeoDeletesWhatIsNotExportedGeometry()
  {
    string output = Host.Run(Model, "VALTAREX_OnlyGeo");

    Assert.Contains("Deleted 2 objects that are not exported geometry.", output);
    // The points on layers 0 and 4 go, while the empty mesh and the Breps stay.
    Assert.Equal(new[] { 2, 3, 5 }, LayerIndexes());
  }
}
