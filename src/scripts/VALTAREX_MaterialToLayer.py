"""VALTAREX Material To Layer: objects with their own material move to a layer of that material."""
import Rhino
import scriptcontext as sc


def material_to_layer():
    moved = 0
    made = 0
    for obj in sc.doc.Objects:
        attributes = obj.Attributes
        if attributes.MaterialSource != Rhino.DocObjects.ObjectMaterialSource.MaterialFromObject or attributes.MaterialIndex < 0:
            continue
        material = sc.doc.Materials[attributes.MaterialIndex]
        layer = sc.doc.Layers.FindName(material.Name)
        if layer is None:
            layer = Rhino.DocObjects.Layer()
            layer.Name = material.Name
            layer.RenderMaterialIndex = material.Index
            layer = sc.doc.Layers[sc.doc.Layers.Add(layer)]
            made += 1
        attributes.LayerIndex = layer.Index
        attributes.MaterialSource = Rhino.DocObjects.ObjectMaterialSource.MaterialFromLayer
        obj.CommitChanges()
        moved += 1
    if moved == 0:
        print("No object has its own material; nothing was moved.")
    else:
        print("Moved {0} objects to material layers and made {1} layers.".format(moved, made))


if __name__ == "__main__":
    material_to_layer()
