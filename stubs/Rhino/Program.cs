// Stand-in for the Rhino program, not McNeel's CAD system: opens the model file, loads the
// plug-in, runs each command typed on standard input, and saves the model when input ends.
using System;
using System.IO;
using Rhino;
using Rhino.PlugIns;

if (args.Length != 1) {
  Console.Error.WriteLine("usage: dotnet run --project stubs/Rhino -- MODEL.json");
  return 2;
}
RhinoDoc.ActiveDoc = RhinoDoc.OpenHeadless(args[0]);
PlugIn.LoadPlugIn(Path.Combine(AppContext.BaseDirectory, "BrightwaterStudioTools.dll"), out _);
for (string line = Console.ReadLine(); line != null; line = Console.ReadLine()) {
  if (line.Trim().Length > 0) { RhinoApp.RunScript(line, true); }
}
RhinoDoc.ActiveDoc.SaveAs(args[0]);
return 0;
