"""Meshes everything in model: each object that converts to a Brep is replaced by its mesh."""
import Rhino
import scriptcontext as sc


def mesh_it_all():
    meshed = 0
    for obj in list(sc.doc.Objects):
        brep = Rhino.Geometry.Brep.TryConvertBrep(obj.Geometry)
        if brep is None:
            continue
        mesh = Rhino.Geometry.Mesh()
        for piece in Rhino.Geometry.Mesh.CreateFromBrep(brep, Rhino.Geometry.MeshingParameters.Default):
            mesh.Append(piece)
        sc.doc.Objects.AddMesh(mesh, obj.Attributes)
        sc.doc.Objects.Delete(obj, True)
        meshed += 1
    if meshed == 0:
        print("Nothing to mesh: no object converts to a Brep.")
    else:
        print("Meshed {0} objects.".format(meshed))


if __name__ == "__main__":
    mesh_it_all()
