/*
 * Checks the message printed on load and that the dependency check, run on an empty model, reports
 * three of three working.
 */
using Xunit;

public class PlugInTests
{
  [Fact]
  public void LoadingThePlugInPrintsItsMessage()
  {
    Assert.Contains("Loading Brightwater Studio Tools", Host.LoadOutput);
  }

  [Fact]
  public void TestDependenciesFindsRhinoScriptcontextAndSystem()
  {
    string output = Host.Run("{}", "VALTAREX_TestDependencies");

    Assert.Contains("Rhino: OK", output);
    Assert.Contains("scriptcontext: OK", output);
    Assert.Contains("System: OK", output);
    Assert.Contains("3 of 3 dependencies work.", output);
  }
}
