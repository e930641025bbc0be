"""Lists each material with the objects and layers that use it, then deletes the unused ones."""
import scriptcontext as sc


def materials_tools():
    materials = [material for material in sc.doc.Materials if not material.IsDeleted]
    if not materials:
        print("The model has no materials.")
        return
    unused = []
    for material in materials:
        objects = len([obj for obj in sc.doc.Objects if obj.Attributes.MaterialIndex == material.Index])
        layers = len([layer for layer in sc.doc.Layers if not layer.IsDeleted and layer.RenderMaterialIndex == material.Index])
        print("{0}: {1} objects, {2} layers".format(material.Name, objects, layers))
        if objects + layers == 0:
            unused.append(material.Index)
    deleted = len([index for index in unused if sc.doc.Materials.DeleteAt(index)])
    print("Deleted {0} unused materials.".format(deleted))


if __name__ == "__main__":
    materials_tools()
