"""VALTAREX Unreal Engine Bridge: writes each mesh as an OBJ file for Unreal Engine's importer."""
import Rhino
import scriptcontext as sc
import System


def obj_text(name, mesh):
    lines = ["o " + name]
    for i in range(mesh.Vertices.Count):
        vertex = mesh.Vertices[i]
        lines.append("v {0} {1} {2}".format(vertex.X, vertex.Y, vertex.Z))
    for i in range(mesh.Faces.Count):
        face = mesh.Faces[i]
        corners = [face.A, face.B, face.C, face.D] if face.IsQuad else [face.A, face.B, face.C]
        lines.append("f " + " ".join([str(corner + 1) for corner in corners]))
    return "\n".join(lines) + "\n"


def export_meshes():
    result, folder = Rhino.Input.RhinoGet.GetString("Folder to export to", True, "")
    if result == Rhino.Commands.Result.Cancel:
        return
    if not folder:
        print("No folder was given; nothing was exported.")
        return
    System.IO.Directory.CreateDirectory(folder)
    written = 0
    skipped = 0
    for obj in sc.doc.Objects:
        if obj.ObjectType != Rhino.DocObjects.ObjectType.Mesh:
            skipped += 1
            continue
        name = obj.Attributes.Name or str(obj.Id)
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, name + ".obj"), obj_text(name, obj.Geometry))
        written += 1
    if skipped:
        print("Skipped {0} objects that are not meshes; run VALTAREX_MeshItAll first to export them.".format(skipped))
    print("Wrote {0} OBJ files to {1}.".format(written, folder))


if __name__ == "__main__":
    export_meshes()
