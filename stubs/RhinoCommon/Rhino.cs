// Stand-in for RhinoCommon's RhinoApp, RhinoDoc, commands, plug-in loading, prompts and render
// id: a plain replacement for the CAD host's API, not McNeel's library. The document is one JSON
// model file, read and written with System.Text.Json over the classes of this stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
  public static class RhinoApp
  {
    public static void WriteLine(string message) { Console.WriteLine(message); }

    public static void WriteLine(string format, params object[] args) { Console.WriteLine(format, args); }

    /// <summary>Runs the registered command that the script names on the active document.</summary>
    public static bool RunScript(string script, bool echo)
    {
      string name = script.Trim();
      if (echo) { WriteLine("Command: " + name); }
      return Command.Run(name, RhinoDoc.ActiveDoc);
    }
  }

  public sealed class RhinoDoc : IJsonOnDeserialized
  {
    static readonly JsonSerializerOptions options = new JsonSerializerOptions {
      WriteIndented = true, IgnoreReadOnlyProperties = true, Converters = { new JsonStringEnumConverter() } };

    [JsonConstructor]
    RhinoDoc() { Layers = new LayerTable(this); Objects = new ObjectTable(); }

    public static RhinoDoc ActiveDoc { get; set; }
    [JsonIgnore]
    public LayerTable Layers { get; }
    [JsonIgnore]
    public MaterialTable Materials { get; } = new MaterialTable();
    [JsonIgnore]
    public ObjectTable Objects { get; }

    [JsonInclude, JsonPropertyName("layers")]
    List<Layer> LayerList { get { return Layers.items; } set { Layers.items = value; } }
    [JsonInclude, JsonPropertyName("materials")]
    List<Material> MaterialList { get { return Materials.items; } set { Materials.items = value; } }
    // Deleted objects are not written back; layers and materials keep their places, flagged.
    [JsonInclude, JsonPropertyName("objects")]
    List<RhinoObject> ObjectList { get { return Objects.items.FindAll(o => !o.IsDeleted); } set { Objects.items = value; } }

    public static RhinoDoc OpenHeadless(string file3dmPath)
    {
      return JsonSerializer.Deserialize<RhinoDoc>(File.ReadAllText(file3dmPath), options);
    }

    public bool SaveAs(string file3dmPath)
    {
      File.WriteAllText(file3dmPath, JsonSerializer.Serialize(this, options));
      return true;
    }

    void IJsonOnDeserialized.OnDeserialized()
    {
      for (int i = 0; i < Layers.items.Count; i++) { Layers.items[i].Index = i; }
      for (int i = 0; i < Materials.items.Count; i++) { Materials.items[i].Index = i; }
    }
  }
}

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3 }

  public enum RunMode { Scripted = 1 }

  [Flags]
  public enum Style { Hidden = 1, ScriptRunner = 2 }

  // The host runs every registered command by its name, whatever its style.
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CommandStyleAttribute : Attribute
  {
    public CommandStyleAttribute(Style styles) { }
  }

  public abstract class Command
  {
    static readonly Dictionary<string, Command> registered = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

    public abstract string EnglishName { get; }

    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

    internal static void Register(Command command) { registered[command.EnglishName] = command; }

    // As Rhino does, an exception in a command is reported on the command line and fails it.
    internal static bool Run(string name, RhinoDoc doc)
    {
      if (!registered.TryGetValue(name, out Command command)) {
        RhinoApp.WriteLine("Unknown command: {0}", name);
        return false;
      }
      try {
        return command.RunCommand(doc, RunMode.Scripted) == Result.Success;
      } catch (Exception e) {
        RhinoApp.WriteLine("{0} failed: {1}", command.EnglishName, e.Message);
        return false;
      }
    }
  }
}

namespace Rhino.PlugIns
{
  public enum LoadReturnCode { ErrorShowDialog = 0, Success = 1 }

  public enum LoadPlugInResult { Success = 0, SuccessAlreadyLoaded = 1, ErrorUnknown = 2 }

  public abstract class PlugIn
  {
    static readonly HashSet<Guid> loaded = new HashSet<Guid>();

    protected virtual LoadReturnCode OnLoad(ref string errorMessage) { return LoadReturnCode.Success; }

    /// <summary>Creates the assembly's plug-in, calls OnLoad, then creates and registers its commands.</summary>
    public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
    {
      Type[] types = Assembly.LoadFrom(path).GetTypes();
      Type plugInType = Array.Find(types, t => t.IsSubclassOf(typeof(PlugIn)));
      plugInId = plugInType == null ? Guid.Empty : plugInType.GUID;
      if (plugInType == null) { return LoadPlugInResult.ErrorUnknown; }
      if (!loaded.Add(plugInId)) { return LoadPlugInResult.SuccessAlreadyLoaded; }
      string errorMessage = null;
      if (((PlugIn)Activator.CreateInstance(plugInType)).OnLoad(ref errorMessage) != LoadReturnCode.Success) {
        RhinoApp.WriteLine(errorMessage);
        return LoadPlugInResult.ErrorUnknown;
      }
      foreach (Type type in types) {
        if (type.IsSubclassOf(typeof(Command)) && !type.IsAbstract) { Command.Register((Command)Activator.CreateInstance(type)); }
      }
      return LoadPlugInResult.Success;
    }
  }
}

namespace Rhino.Input
{
  /// <summary>Prompts on standard output and reads the answer from standard input, as Rhino's
  /// command line does; the end of input cancels.</summary>
  public static class RhinoGet
  {
    public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
    {
      string answer = Ask(prompt, acceptNothing);
      if (answer == null) { return Result.Cancel; }
      if (answer.Length == 0) { return Result.Nothing; }
      outputString = answer;
      return Result.Success;
    }

    public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber)
    {
      for (string answer = Ask(prompt, acceptNothing); answer != null; answer = Ask(prompt, acceptNothing)) {
        if (answer.Length == 0) { return Result.Nothing; }
        if (double.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) {
          outputNumber = number;
          return Result.Success;
        }
        RhinoApp.WriteLine("Number required.");
      }
      return Result.Cancel;
    }

    // An empty answer is asked again unless the prompt accepts nothing; null is the end of input.
    static string Ask(string prompt, bool acceptNothing)
    {
      while (true) {
        RhinoApp.WriteLine(prompt + ":");
        string answer = Console.In.ReadLine()?.Trim();
        if (answer == null || answer.Length > 0 || acceptNothing) { return answer; }
      }
    }
  }
}

namespace Rhino.Render
{
  public static class Utilities
  {
    /// <summary>The id of this stand-in's own renderer, which plays Rhino's.</summary>
    public static Guid DefaultRenderPlugInId { get; } = new Guid("5c0b6b3e-93a4-4d7b-9f61-1a2f0e8c7d42");
  }
}
