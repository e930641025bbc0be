"""Checks to ensure that common dependencies are working."""


def check_dependencies():
    working = 0
    for name in ("Rhino", "scriptcontext", "System"):
        try:
            __import__(name)
            print("{0}: OK".format(name))
            working += 1
        except Exception as error:
            print("{0}: missing ({1})".format(name, error))
    print("{0} of 3 dependencies work.".format(working))


if __name__ == "__main__":
    check_dependencies()
