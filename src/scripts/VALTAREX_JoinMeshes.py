"""Joins meshes: all mesh objects become one mesh with the attributes of the first."""
import Rhino
import scriptcontext as sc


def join_meshes():
    meshes = [obj for obj in sc.doc.Objects if obj.ObjectType == Rhino.DocObjects.ObjectType.Mesh]
    if len(meshes) < 2:
        print("At least two meshes are needed to join; the model has {0}.".format(len(meshes)))
        return
    joined = Rhino.Geometry.Mesh()
    for obj in meshes:
        joined.Append(obj.Geometry)
    sc.doc.Objects.AddMesh(joined, meshes[0].Attributes)
    for obj in meshes:
        sc.doc.Objects.Delete(obj, True)
    print("Joined {0} meshes into one.".format(len(meshes)))


if __name__ == "__main__":
    join_meshes()
