using System;
using System.IO;
using Rhino;
using Rhino.PlugIns;
using Xunit;

// The tests swap Console in and out, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-in as the host does and runs its commands on a model written for a test.</summary>
static class Host
{
  public static readonly string LoadOutput;

  // The plug-in is loaded once, before any test runs a command.
  static Host()
  {
    LoadOutput = Capture("", () => PlugIn.LoadPlugIn(Path.Combine(AppContext.BaseDirectory, "BrightwaterStudioTools.dll"), out _));
  }

  /// <summary>Opens the model as the active document, runs the command with the given answers to
  /// its prompts, and returns what it printed.</summary>
  public static string Run(string model, string command, string input = "")
  {
    string path = Path.GetTempFileName();
    File.WriteAllText(path, model);
    RhinoDoc.ActiveDoc = RhinoDoc.OpenHeadless(path);
    File.Delete(path);
    return Capture(input, () => RhinoApp.RunScript(command, false));
  }

  static string Capture(string input, Action action)
  {
    TextReader oldIn = Console.In;
    TextWriter oldOut = Console.Out;
    var output = new StringWriter();
    Console.SetIn(new StringReader(input));
    Console.SetOut(output);
    try {
      action();
    } finally {
      Console.SetIn(oldIn);
      Console.SetOut(oldOut);
    }
    return output.ToString();
  }
}
