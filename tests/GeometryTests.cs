/*
 * Runs the plug-in's geometry commands through Host on small JSON models and checks what each
 * prints and the document it leaves. A Model holds objects only, so its layer and material tables
 * are empty. The object table lists live objects in the order they were added, so tests check
 * order and pick objects by position.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Xunit;

public class GeometryTests
{
  /// <summary>
  /// Omitted coordinates read as 0, and D repeats C, so this face is a triangle.
  /// </summary>
  const string Triangle = """{ "Type": "Mesh", "Vertices": [ { "X": 0 }, { "X": 1 }, { "Y": 1 } ], "Faces": [ { "A": 0, "B": 1, "C": 2, "D": 2 } ] }""";
  const string Quad = """{ "Type": "Mesh", "Vertices": [ { "X": 0 }, { "X": 1 }, { "X": 1, "Y": 1 }, { "Y": 1 } ], "Faces": [ { "A": 0, "B": 1, "C": 2, "D": 3 } ] }""";

  /// <summary>
  /// Min is omitted, so each box runs from the origin to (x, y, z).
  /// </summary>
  static string Box(int x, int y, int z) { return $$"""{ "Type": "Brep", "Box": { "Max": { "X": {{x}}, "Y": {{y}}, "Z": {{z}} } } }"""; }

  static string Model(params string[] objects) { return """{ "objects": [ """ + string.Join(", ", objects) + " ] }"; }

  static string Object(string name, string geometry) { return $$"""{ "Attributes": { "Name": "{{name}}" }, "Geometry": {{geometry}} }"""; }

  static Mesh[] Meshes() { return RhinoDoc.ActiveDoc.Objects.Select(o => o.Geometry).OfType<Mesh>().ToArray(); }

  [Fact]
  public void JoinMeshesAppendsAllMeshesIntoOneWithTheFirstsAttributes()
  {
    string output = Host.Run(Model(Object("Roof", Triangle), Object("Floor", Quad), Object("Mark", """{ "Type": "Point" }""")), "VALTAREX_JoinMeshes");

    Assert.Contains("Joined 2 meshes into one.", output);
    Mesh joined = Assert.Single(Meshes());
    Assert.Equal(7, joined.Vertices.Count);
    // The quad's face 0 1 2 3 is shifted by the triangle's 3 vertices that come before it.
    Assert.Equal(new[] { 3, 4, 5, 6 }, new[] { joined.Faces[1].A, joined.Faces[1].B, joined.Faces[1].C, joined.Faces[1].D });
    // The point stays first, and the joined mesh is added after it with Roof's attributes.
    Assert.Equal(new[] { "Mark", "Roof" }, RhinoDoc.ActiveDoc.Objects.Select(o => o.Attributes.Name).ToArray());
  }

  [Fact]
  public void MeshItAllReplacesBoxesByTheirMeshes()
  {
    string output = Host.Run(Model(Object("Crate", Box(1, 2, 3)), Object("Roof", Triangle)), "VALTAREX_MeshItAll");

    Assert.Contains("Meshed 1 objects.", output);
    Assert.Equal(new[] { "Roof", "Crate" }, RhinoDoc.ActiveDoc.Objects.Select(o => o.Attributes.Name).ToArray());
    Mesh crate = Meshes()[1];
    Assert.Equal(8, crate.Vertices.Count);
    Assert.Equal(6, crate.Faces.Count(f => f.IsQuad));
    // Only corner 7, the all-max corner, has every coordinate above 0.
    Assert.Equal(new Point3f(1, 2, 3), crate.Vertices.Single(v => v.X > 0 && v.Y > 0 && v.Z > 0));
  }

  [Fact]
  public void ScaleCubeScalesCubesAboutTheirCentresAndLeavesOtherBoxes()
  {
    string output = Host.Run(Model(Object("Cube", Box(2, 2, 2)), Object("Beam", Box(2, 1, 1))), "VALTAREX_ScaleCube", "4\n");

    Assert.Contains("Scaled 1 cubes", output);
    BoundingBox[] boxes = RhinoDoc.ActiveDoc.Objects.Select(o => ((Brep)o.Geometry).GetBoundingBox(true)).ToArray();
    // Cube 0..2 becomes -1..3: scaling by 2 about (1, 1, 1) gives 0*2 + 1*(1-2) = -1 and 2*2 - 1 =
    // 3, so its edges end up 4 long.
    Assert.Equal((-1, 3), (boxes[0].Min.X, boxes[0].Max.Z));
    Assert.Equal((0, 1), (boxes[1].Min.X, boxes[1].Max.Z));
  }

  [Fact]
  public void UERhinoBridgeWritesEachMeshAsAnObjFile()
  {
    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    // The second object has no attributes, hence no name, and the crate is not a mesh.
    string output = Host.Run(Model(Object("Floor", Quad), """{ "Geometry": """ + Triangle + " }", Object("Crate", Box(1, 1, 1))), "VALTAREX_UERhinoBridge", folder + "\n");

    Assert.Contains("Skipped 1 objects that are not meshes; run VALTAREX_MeshItAll first", output);
    Assert.Contains("Wrote 2 OBJ files", output);
    // Faces use 1-based indexes, so 0 1 2 3 is written 1 2 3 4.
    Assert.Equal("o Floor\nv 0.0 0.0 0.0\nv 1.0 0.0 0.0\nv 1.0 1.0 0.0\nv 0.0 1.0 0.0\nf 1 2 3 4\n", File.ReadAllText(Path.Combine(folder, "Floor.obj")));
    // A nameless object's file is named by its id.
    Guid unnamed = RhinoDoc.ActiveDoc.Objects.ElementAt(1).Id;
    Assert.EndsWith("f 1 2 3\n", File.ReadAllText(Path.Combine(folder, unnamed + ".obj")));
    Directory.Delete(folder, true);
  }

  [Fact]
  public void GeometryJobsRefuseTheMistakesTheyCheck()
  {
    Assert.Contains("At least two meshes are needed", Host.Run(Model(Object("Roof", Triangle)), "VALTAREX_JoinMeshes"));
    // Each Host.Run opens a fresh document, so this checks what the refused run left.
    Assert.Equal("Roof", RhinoDoc.ActiveDoc.Objects.Single().Attributes.Name);

    Assert.Contains("must be positive", Host.Run(Model(Object("Cube", Box(2, 2, 2))), "VALTAREX_ScaleCube", "0\n"));
    Assert.Equal(2, ((Brep)RhinoDoc.ActiveDoc.Objects.Single().Geometry).GetBoundingBox(true).Max.X);

    Assert.Contains("No folder was given; nothing was exported.", Host.Run(Model(Object("Roof", Triangle)), "VALTAREX_UERhinoBridge", "\n"));
  }
}
