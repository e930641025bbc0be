"""This script deletes hidden layers, with their objects and sublayers."""
import scriptcontext as sc


def live_layers():
    return len([layer for layer in sc.doc.Layers if not layer.IsDeleted])


def delete_hidden_layers():
    hidden = [layer for layer in sc.doc.Layers if not layer.IsDeleted and not layer.IsVisible]
    if not hidden:
        print("No layer is hidden; nothing was deleted.")
        return
    layers_before = live_layers()
    objects_before = len(list(sc.doc.Objects))
    for layer in hidden:
        sc.doc.Layers.Purge(layer.Index, True)
    print("Deleted {0} layers and {1} objects.".format(
        layers_before - live_layers(), objects_before - len(list(sc.doc.Objects))))


if __name__ == "__main__":
    delete_hidden_layers()
