// Stand-in for RhinoCommon's Rhino.Geometry: a plain replacement for the CAD host's geometry, not
// McNeel's library. It holds meshes of vertices and faces, points, and Breps that are axis-aligned
// boxes; meshing and transforming are done plainly for those.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Rhino.Geometry
{
  public struct Point3d
  {
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public void Transform(Transform xform)
    {
      double x = X, y = Y, z = Z;
      X = xform.M00 * x + xform.M01 * y + xform.M02 * z + xform.M03;
      Y = xform.M10 * x + xform.M11 * y + xform.M12 * z + xform.M13;
      Z = xform.M20 * x + xform.M21 * y + xform.M22 * z + xform.M23;
    }
  }

  public struct Point3f
  {
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }

    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
  }

  public struct BoundingBox
  {
    public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

    public Point3d Min { get; set; }
    public Point3d Max { get; set; }
    public Point3d Center { get { return new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2); } }
  }

  /// <summary>The affine rows of Rhino's 4x4 transform; the last row is 0 0 0 1.</summary>
  public struct Transform
  {
    public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23;

    public static Transform Scale(Point3d anchor, double scaleFactor)
    {
      var xform = new Transform { M00 = scaleFactor, M11 = scaleFactor, M22 = scaleFactor };
      xform.M03 = anchor.X * (1 - scaleFactor);
      xform.M13 = anchor.Y * (1 - scaleFactor);
      xform.M23 = anchor.Z * (1 - scaleFactor);
      return xform;
    }
  }

  [JsonPolymorphic(TypeDiscriminatorPropertyName = "Type")]
  [JsonDerivedType(typeof(Mesh), "Mesh")]
  [JsonDerivedType(typeof(Brep), "Brep")]
  [JsonDerivedType(typeof(Point), "Point")]
  public abstract class GeometryBase
  {
    /// <summary>
    /// Only Brep overrides this, so meshes and points stay unmoved and report false, unlike
    /// RhinoCommon, which transforms every kind of geometry.
    /// </summary>
    public virtual bool Transform(Transform xform) { return false; }
  }

  public class Point : GeometryBase
  {
    public Point3d Location { get; set; }
  }

  public class Brep : GeometryBase
  {
    [JsonInclude]
    internal BoundingBox Box { get; set; }

    /// <summary>
    /// Only a Brep comes back and anything else gives null, while RhinoCommon also converts
    /// geometry such as extrusions and surfaces.
    /// </summary>
    public static Brep TryConvertBrep(GeometryBase geometry) { return geometry as Brep; }

    public BoundingBox GetBoundingBox(bool accurate) { return Box; }

    /// <summary>
    /// Only the two corners are transformed and re-sorted into an axis-aligned box, so a rotation
    /// gives the box around those corners; RhinoCommon transforms the Brep's real surfaces.
    /// </summary>
    public override bool Transform(Transform xform)
    {
      Point3d a = Box.Min, b = Box.Max;
      a.Transform(xform);
      b.Transform(xform);
      Box = new BoundingBox(new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)),
                            new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)));
      return true;
    }
  }

  public class MeshingParameters
  {
    public static MeshingParameters Default { get { return new MeshingParameters(); } }
  }

  public struct MeshFace
  {
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    // A triangle repeats C here.
    public int D { get; set; }
    public bool IsQuad { get { return C != D; } }
  }

  public class MeshVertexList : List<Point3f> { }

  public class MeshFaceList : List<MeshFace> { }

  public class Mesh : GeometryBase
  {
    // Corner i of a box is at (x, y, z) = (i & 1, i & 2, i & 4); each face winds outward.
    static readonly int[] boxFaces = { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 };

    [JsonInclude]
    public MeshVertexList Vertices { get; private set; } = new MeshVertexList();
    [JsonInclude]
    public MeshFaceList Faces { get; private set; } = new MeshFaceList();

    public void Append(Mesh other)
    {
      int offset = Vertices.Count;
      Vertices.AddRange(other.Vertices);
      foreach (MeshFace f in other.Faces) { Faces.Add(new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset)); }
    }

    /// <summary>Meshes the box Brep as its 8 corners and 6 quad faces.</summary>
    public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
    {
      var mesh = new Mesh();
      Point3d min = brep.Box.Min, max = brep.Box.Max;
      for (int i = 0; i < 8; i++) {
        mesh.Vertices.Add(new Point3f((float)((i & 1) == 0 ? min.X : max.X), (float)((i & 2) == 0 ? min.Y : max.Y), (float)((i & 4) == 0 ? min.Z : max.Z)));
      }
      for (int i = 0; i < boxFaces.Length; i += 4) { mesh.Faces.Add(new MeshFace(boxFaces[i], boxFaces[i + 1], boxFaces[i + 2], boxFaces[i + 3])); }
      return new[] { mesh };
    }
  }
}
