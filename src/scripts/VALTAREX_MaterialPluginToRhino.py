"""VALTAREX Material Plugin To Rhino: materials of other render plug-ins go to Rhino's renderer."""
import Rhino
import scriptcontext as sc


def material_plugin_to_rhino():
    rhino_id = Rhino.Render.Utilities.DefaultRenderPlugInId
    changed = 0
    for material in sc.doc.Materials:
        if not material.IsDeleted and material.RenderPlugInId != rhino_id:
            material.RenderPlugInId = rhino_id
            material.CommitChanges()
            changed += 1
    if changed == 0:
        print("All materials are Rhino's already.")
    else:
        print("Handed {0} materials to Rhino's renderer.".format(changed))


if __name__ == "__main__":
    material_plugin_to_rhino()
