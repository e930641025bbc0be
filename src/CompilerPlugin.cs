/*
 * Defines the plug-in class Rhino loads. OnLoad writes a loading message to the command line after
 * the base load, and LoadLibraries, called by each command before running, only sets a static
 * one-time flag.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

public class CompilerPlugin : PlugIn
{
  private static bool librariesLoaded = false;

  internal static void LoadLibraries() {
    if (librariesLoaded) {
      return;
    }
    librariesLoaded = true;
  }

  protected override LoadReturnCode OnLoad(ref string errorMessage) {
    LoadReturnCode rc = base.OnLoad(ref errorMessage);

    string msg = "Loading Brightwater Studio Tools";
    if(msg != null && msg.Trim() != string.Empty) {
      RhinoApp.WriteLine(msg);
    }

    return rc;
  }
}
