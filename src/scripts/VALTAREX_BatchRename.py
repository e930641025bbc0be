"""This script runs a batch rename: a text in object names is replaced by another."""
import Rhino
import scriptcontext as sc


def batch_rename():
    result, find = Rhino.Input.RhinoGet.GetString("Text to find", True, "")
    if result == Rhino.Commands.Result.Cancel:
        return
    if not find:
        print("No text to find was given; nothing was renamed.")
        return
    result, replace = Rhino.Input.RhinoGet.GetString("Replace with", True, "")
    if result == Rhino.Commands.Result.Cancel:
        return
    renamed = 0
    for obj in sc.doc.Objects:
        name = obj.Attributes.Name
        if name and find in name:
            obj.Attributes.Name = name.replace(find, replace)
            obj.CommitChanges()
            renamed += 1
    print("Renamed {0} objects.".format(renamed))


if __name__ == "__main__":
    batch_rename()
