"""This script scales cubes: every cube Brep is scaled about its centre to the size asked for."""
import Rhino
import scriptcontext as sc

TOLERANCE = 1e-9


def edges(box):
    return (box.Max.X - box.Min.X, box.Max.Y - box.Min.Y, box.Max.Z - box.Min.Z)


def scale_cubes():
    result, size = Rhino.Input.RhinoGet.GetNumber("Cube size", False, 1.0)
    if result != Rhino.Commands.Result.Success:
        return
    if size <= 0:
        print("The cube size must be positive; nothing was scaled.")
        return
    scaled = 0
    for obj in list(sc.doc.Objects):
        if obj.ObjectType != Rhino.DocObjects.ObjectType.Brep:
            continue
        box = obj.Geometry.GetBoundingBox(True)
        x, y, z = edges(box)
        if x <= 0 or abs(x - y) > TOLERANCE * x or abs(x - z) > TOLERANCE * x:
            continue
        sc.doc.Objects.Transform(obj, Rhino.Geometry.Transform.Scale(box.Center, size / x), True)
        scaled += 1
    print("Scaled {0} cubes to size {1}.".format(scaled, size))


if __name__ == "__main__":
    scale_cubes()
