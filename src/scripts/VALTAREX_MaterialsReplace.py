"""VALTAREX MaterialReplace: objects and layers that use one material take another instead."""
import Rhino
import scriptcontext as sc


def replace_material():
    result, old_name = Rhino.Input.RhinoGet.GetString("Material to replace", False, "")
    if result != Rhino.Commands.Result.Success:
        return
    result, new_name = Rhino.Input.RhinoGet.GetString("Replacement material", False, "")
    if result != Rhino.Commands.Result.Success:
        return
    old_index = sc.doc.Materials.Find(old_name, True)
    new_index = sc.doc.Materials.Find(new_name, True)
    for name, index in ((old_name, old_index), (new_name, new_index)):
        if index < 0:
            print("Material {0} is not found; nothing was changed.".format(name))
            return
    objects = 0
    for obj in sc.doc.Objects:
        if obj.Attributes.MaterialIndex == old_index:
            obj.Attributes.MaterialIndex = new_index
            obj.CommitChanges()
            objects += 1
    layers = 0
    for layer in sc.doc.Layers:
        if not layer.IsDeleted and layer.RenderMaterialIndex == old_index:
            layer.RenderMaterialIndex = new_index
            layers += 1
    print("Replaced {0} with {1} on {2} objects and {3} layers.".format(old_name, new_name, objects, layers))


if __name__ == "__main__":
    replace_material()
