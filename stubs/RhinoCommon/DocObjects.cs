// Stand-in for RhinoCommon's document objects and tables (layers, materials, objects): a plain
// replacement for the CAD host's API, not McNeel's library. Table indexes stay stable: a deleted
// layer or material is flagged, not removed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public enum ObjectType { Point = 1, Surface = 8, Brep = 0x10, Mesh = 0x20, SubD = 0x40000, Extrusion = 0x40000000 }

  public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1 }

  public class Layer
  {
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; }
    public bool IsVisible { get; set; } = true;
    public Guid ParentLayerId { get; set; }
    public int RenderMaterialIndex { get; set; } = -1;
    public int Index { get; internal set; } = -1;
    [JsonInclude]
    public bool IsDeleted { get; internal set; }
  }

  public class Material
  {
    public string Name { get; set; }
    public Guid RenderPlugInId { get; set; } = Render.Utilities.DefaultRenderPlugInId;
    public int Index { get; internal set; } = -1;
    [JsonInclude]
    public bool IsDeleted { get; internal set; }

    // The table hands out its own materials, so a change is in the document already.
    public bool CommitChanges() { return Index >= 0 && !IsDeleted; }
  }

  public class ObjectAttributes
  {
    public string Name { get; set; }
    public int LayerIndex { get; set; }
    public int MaterialIndex { get; set; } = -1;
    public ObjectMaterialSource MaterialSource { get; set; }

    public ObjectAttributes Duplicate() { return (ObjectAttributes)MemberwiseClone(); }
  }

  public class RhinoObject
  {
    [JsonConstructor]
    internal RhinoObject() { }

    [JsonInclude]
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public ObjectAttributes Attributes { get; set; } = new ObjectAttributes();
    [JsonInclude]
    public GeometryBase Geometry { get; internal set; }
    public ObjectType ObjectType {
      // Any geometry that is neither a mesh nor a Brep reports Point here, so no object is ever
      // seen as SubD, Extrusion or Surface; RhinoCommon reports the object's actual type.
      get { return Geometry is Mesh ? ObjectType.Mesh : Geometry is Brep ? ObjectType.Brep : ObjectType.Point; }
    }
    public bool IsDeleted { get; internal set; }

    // The object hands out its own attributes, so a change is in the document already.
    public bool CommitChanges() { return !IsDeleted; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public sealed class LayerTable : IEnumerable<Layer>
  {
    readonly RhinoDoc doc;
    internal List<Layer> items = new List<Layer>();

    internal LayerTable(RhinoDoc doc) { this.doc = doc; }

    public Layer this[int index] { get { return items[index]; } }

    public int Add(Layer layer)
    {
      layer.Index = items.Count;
      items.Add(layer);
      return layer.Index;
    }

    public Layer FindId(Guid layerId) { return items.Find(l => l.Id == layerId); }

    public Layer FindName(string layerName)
    {
      return items.Find(l => !l.IsDeleted && string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Deletes an empty layer: one that still holds objects or sublayers stays.</summary>
    public bool Delete(int layerIndex, bool quiet)
    {
      Layer layer = items[layerIndex];
      if (layer.IsDeleted || doc.Objects.FindByLayer(layer).Length > 0 || Children(layer).Any()) { return false; }
      layer.IsDeleted = true;
      return true;
    }

    /// <summary>Deletes a layer with its objects and its sublayers.</summary>
    public bool Purge(int layerIndex, bool quiet)
    {
      Layer layer = items[layerIndex];
      if (layer.IsDeleted) { return false; }
      foreach (Layer child in Children(layer).ToList()) { Purge(child.Index, quiet); }
      foreach (RhinoObject obj in doc.Objects.FindByLayer(layer)) { doc.Objects.Delete(obj, quiet); }
      layer.IsDeleted = true;
      return true;
    }

    IEnumerable<Layer> Children(Layer layer) { return items.Where(l => !l.IsDeleted && l.ParentLayerId == layer.Id); }

    public IEnumerator<Layer> GetEnumerator() { return items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public sealed class MaterialTable : IEnumerable<Material>
  {
    internal List<Material> items = new List<Material>();

    public Material this[int index] { get { return items[index]; } }

    public int Find(string materialName, bool ignoreDeletedMaterials)
    {
      return items.FindIndex(m => !(ignoreDeletedMaterials && m.IsDeleted) && string.Equals(m.Name, materialName, StringComparison.OrdinalIgnoreCase));
    }

    public bool DeleteAt(int materialIndex)
    {
      if (items[materialIndex].IsDeleted) { return false; }
      items[materialIndex].IsDeleted = true;
      return true;
    }

    public IEnumerator<Material> GetEnumerator() { return items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  /// <summary>The document's objects; enumerating it gives the objects that are not deleted.</summary>
  public sealed class ObjectTable : IEnumerable<RhinoObject>
  {
    internal List<RhinoObject> items = new List<RhinoObject>();

    public RhinoObject[] FindByLayer(Layer layer) { return this.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray(); }

    public Guid AddMesh(Mesh mesh, ObjectAttributes attributes)
    {
      var obj = new RhinoObject { Attributes = attributes.Duplicate(), Geometry = mesh };
      items.Add(obj);
      return obj.Id;
    }

    public bool Delete(RhinoObject obj, bool quiet)
    {
      if (obj.IsDeleted) { return false; }
      obj.IsDeleted = true;
      return true;
    }

    /// <summary>Transforms the object in place, keeping its id; this stand-in always replaces the
    /// original.</summary>
    public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
    {
      return obj.Geometry.Transform(xform) ? obj.Id : Guid.Empty;
    }

    public IEnumerator<RhinoObject> GetEnumerator() { return items.Where(o => !o.IsDeleted).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}
