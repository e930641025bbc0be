/*
 * Runs the plug-in's material commands through Host on one model and checks what each prints and
 * the material, layer and object indexes it leaves. Materials are 0 Oak Wood, 1 Concrete and 2
 * Glass, and layer 1 renders Concrete. Wall has no material of its own and takes its layer's.
 */
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Xunit;

public class MaterialTests
{
  // Oak Wood belongs to another render plug-in; Glass is used by nothing.
  const string Model = """
    { "materials": [
        { "Name": "Oak Wood", "RenderPlugInId": "00000000-0000-0000-0000-0000000000e1" },
        { "Name": "Concrete" },
        { "Name": "Glass" } ],
      "layers": [ { "Name": "Default" }, { "Name": "Concrete", "RenderMaterialIndex": 1 } ],
      "objects": [
        { "Attributes": { "Name": "Table", "MaterialIndex": 0, "MaterialSource": "MaterialFromObject" }, "Geometry": { "Type": "Point" } },
        { "Attributes": { "Name": "Slab", "MaterialIndex": 1, "MaterialSource": "MaterialFromObject" }, "Geometry": { "Type": "Point" } },
        { "Attributes": { "Name": "Wall", "LayerIndex": 1 }, "Geometry": { "Type": "Point" } } ] }
    """;

  static ObjectAttributes[] Attributes() { return RhinoDoc.ActiveDoc.Objects.Select(o => o.Attributes).ToArray(); }

  [Fact]
  public void MaterialToLayerMovesObjectsToALayerOfTheirMaterial()
  {
    string output = Host.Run(Model, "VALTAREX_MaterialToLayer");

    Assert.Contains("Moved 2 objects to material layers and made 1 layers.", output);
    Layer made = RhinoDoc.ActiveDoc.Layers[2];
    Assert.Equal(("Oak Wood", 0), (made.Name, made.RenderMaterialIndex));
    // Table gets a new layer 2 for Oak Wood, Slab goes to layer 1, which already renders Concrete,
    // and Wall stays on layer 1.
    Assert.Equal(new[] { 2, 1, 1 }, Attributes().Select(a => a.LayerIndex).ToArray());
    Assert.All(Attributes(), a => Assert.Equal(ObjectMaterialSource.MaterialFromLayer, a.MaterialSource));
  }

  [Fact]
  public void MaterialsReplacePutsTheSecondMaterialOnObjectsAndLayersOfTheFirst()
  {
    // The answers name the material to replace, then its replacement.
    string output = Host.Run(Model, "VALTAREX_MaterialsReplace", "Concrete\nGlass\n");

    Assert.Contains("Replaced Concrete with Glass on 1 objects and 1 layers.", output);
    // Slab's 1 becomes 2, and Wall keeps -1.
    Assert.Equal(new[] { 0, 2, -1 }, Attributes().Select(a => a.MaterialIndex).ToArray());
    Assert.Equal(2, RhinoDoc.ActiveDoc.Layers[1].RenderMaterialIndex);
  }

  [Fact]
  public void MaterialsReplaceWithAnUnknownNameChangesNothing()
  {
    string output = Host.Run(Model, "VALTAREX_MaterialsReplace", "Pine\nGlass\n");

    Assert.Contains("Material Pine is not found; nothing was changed.", output);
    Assert.Equal(new[] { 0, 1, -1 }, Attributes().Select(a => a.MaterialIndex).ToArray());
  }

  [Fact]
  public void MaterialPluginToRhinoHandsOtherPlugInsMaterialsToRhino()
  {
    string output = Host.Run(Model, "VALTAREX_MaterialPluginToRhino");

    // Only Oak Wood names another render plug-in; Concrete and Glass have the default id.
    Assert.Contains("Handed 1 materials to Rhino's renderer.", output);
    Material oak = RhinoDoc.ActiveDoc.Materials[0];
    Assert.Equal(("Oak Wood", Rhino.Render.Utilities.DefaultRenderPlugInId), (oak.Name, oak.RenderPlugInId));
  }

  [Fact]
  public void MaterialsToolsCountsUsesAndDeletesUnusedMaterials()
  {
    string output = Host.Run(Model, "VALTAREX_MaterialsTools");

    Assert.Contains("Oak Wood: 1 objects, 0 layers", output);
    // Wall, which takes Concrete from its layer, is counted under layers, not objects.
    Assert.Contains("Concrete: 1 objects, 1 layers", output);
    Assert.Contains("Deleted 1 unused materials.", output);
    // Glass is unused and only flagged, so it keeps index 2.
    Assert.Equal(new[] { false, false, true }, RhinoDoc.ActiveDoc.Materials.Select(m => m.IsDeleted).ToArray());
  }
}
