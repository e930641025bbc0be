"""This script consolidates layers: objects on sublayers move to their top-level layer."""
import scriptcontext as sc


def parent_of(layer):
    return sc.doc.Layers.FindId(layer.ParentLayerId)


def top_level(layer):
    while parent_of(layer) is not None:
        layer = parent_of(layer)
    return layer


def depth(layer):
    return 0 if parent_of(layer) is None else 1 + depth(parent_of(layer))


def consolidate_layers():
    sublayers = [layer for layer in sc.doc.Layers if not layer.IsDeleted and parent_of(layer) is not None]
    if not sublayers:
        print("There is nothing to consolidate: no layer has sublayers.")
        return
    moved = 0
    for layer in sublayers:
        top = top_level(layer)
        for obj in sc.doc.Objects.FindByLayer(layer):
            obj.Attributes.LayerIndex = top.Index
            obj.CommitChanges()
            moved += 1
    deleted = 0
    for layer in sorted(sublayers, key=depth, reverse=True):
        if sc.doc.Layers.Delete(layer.Index, True):
            deleted += 1
    print("Moved {0} objects to their top-level layers and deleted {1} sublayers.".format(moved, deleted))


if __name__ == "__main__":
    consolidate_layers()
