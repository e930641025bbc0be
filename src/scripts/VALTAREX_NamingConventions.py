"""VALTAREX Rhino Naming Conventions: names of materials (M_) and objects (SM_) as Unreal Engine's."""
import scriptcontext as sc


def unreal_name(prefix, name):
    name = name.replace(" ", "_")
    return name if name.startswith(prefix) else prefix + name


def naming_conventions():
    changed = 0
    for material in sc.doc.Materials:
        if material.IsDeleted:
            continue
        name = unreal_name("M_", material.Name)
        if name != material.Name:
            material.Name = name
            material.CommitChanges()
            changed += 1
    for obj in sc.doc.Objects:
        name = unreal_name("SM_", obj.Attributes.Name or sc.doc.Layers[obj.Attributes.LayerIndex].Name)
        if name != obj.Attributes.Name:
            obj.Attributes.Name = name
            obj.CommitChanges()
            changed += 1
    print("Changed {0} names to Unreal Engine's naming conventions.".format(changed))


if __name__ == "__main__":
    naming_conventions()
