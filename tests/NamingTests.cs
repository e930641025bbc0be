/*
 * Runs naming commands against a small JSON model with two layers, two materials and four objects,
 * then checks the printed output and the names read back from the active document.
 */
using System.Linq;
using Rhino;
using Xunit;

public class NamingTests
{
  const string Model = """
    { "layers": [ { "Name": "Default" }, { "Name": "Site Walls" } ],
      "materials": [ { "Name": "Oak Wood" }, { "Name": "M_Glass" } ],
      "objects": [
        { "Attributes": { "Name": "Chair 1" }, "Geometry": { "Type": "Point" } },
        { "Attributes": { "Name": "Table" }, "Geometry": { "Type": "Point" } },
        { "Attributes": { "Name": "SM_Lamp" }, "Geometry": { "Type": "Point" } },
        { "Attributes": { "LayerIndex": 1 }, "Geometry": { "Type": "Point" } } ] }
    """;

  /// <summary>
  /// Names come back in document order, so the fourth, unnamed object reads as null.
  /// </summary>
  static string[] Names() { return RhinoDoc.ActiveDoc.Objects.Select(o => o.Attributes.Name).ToArray(); }

  [Fact]
  public void BatchRenameReplacesTheTextInObjectNames()
  {
    // The answers replace "a" with "4", so the three names containing an a change.
    string output = Host.Run(Model, "VALTAREX_BatchRename", "a\n4\n");

    Assert.Contains("Renamed 3 objects.", output);
    Assert.Equal(new[] { "Ch4ir 1", "T4ble", "SM_L4mp", null }, Names());
  }

  [Fact]
  public void BatchRenameWithoutTextToFindRenamesNothing()
  {
    // An empty first answer leaves every name as loaded.
    string output = Host.Run(Model, "VALTAREX_BatchRename", "\n");

    Assert.Contains("No text to find was given; nothing was renamed.", output);
    Assert.Equal(new[] { "Chair 1", "Table", "SM_Lamp", null }, Names());
  }

  [Fact]
  public void NamingConventionsPrefixesMaterialsAndObjects()
  {
    string output = Host.Run(Model, "VALTAREX_NamingConventions");

    // The four changes: Oak Wood becomes M_Oak_Wood, Chair 1 and Table gain SM_, and the unnamed
    // object takes its layer 1 name; M_Glass and SM_Lamp already fit.
    Assert.Contains("Changed 4 names", output);
    Assert.Equal(new[] { "M_Oak_Wood", "M_Glass" }, RhinoDoc.ActiveDoc.Materials.Select(m => m.Name).ToArray());
    Assert.Equal(new[] { "SM_Chair_1", "SM_Table", "SM_Lamp", "SM_Site_Walls" }, Names());
  }
}
