"""Keeps only the geometry that is exported: Breps, extrusions, meshes, surfaces and SubDs."""
import Rhino
import scriptcontext as sc

EXPORTED = (Rhino.DocObjects.ObjectType.Brep, Rhino.DocObjects.ObjectType.Extrusion,
            Rhino.DocObjects.ObjectType.Mesh, Rhino.DocObjects.ObjectType.Surface,
            Rhino.DocObjects.ObjectType.SubD)


def only_geo():
    others = [obj for obj in sc.doc.Objects if obj.ObjectType not in EXPORTED]
    if not others:
        print("Every object is exported geometry; nothing was deleted.")
        return
    deleted = len([obj for obj in others if sc.doc.Objects.Delete(obj, True)])
    print("Deleted {0} objects that are not exported geometry.".format(deleted))


if __name__ == "__main__":
    only_geo()
