/*
 * Runs a Python script kept encrypted in the assembly resources as the
 * VALTAREX_MaterialPluginToRhino command. The first run fetches the resource under the command
 * name, decrypts it with DecryptString and compiles it. The engine and the compiled code are then
 * cached in fields. Each run sets the active document on the engine and executes the compiled
 * script.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// VALTAREX Material Plugin To Rhino
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_MaterialPluginToRhino : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_MaterialPluginToRhino"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Only an uncached state triggers the load. If Compile returns null the state stays uncached
    // and is retried on the next run.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_MaterialPluginToRhino");
      // A resource key that is not found yields null, and DecryptString throws before the engine
      // exists.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is rebound each run because m_script is reused across runs.
    m_script.ScriptContextDoc = doc;
    // This value lets script code under the standard "__main__" check run.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success is returned no matter what the script does, unless Execute throws.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Malformed base64 throws FormatException. For example, 88 characters decode to 64 bytes,
    // which is four 16-byte blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // The 16 bytes from ToByteArray meet the 128-bit key size, and the same bytes are set as the
    // IV.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // The cipher bytes decrypt with the padding removed. Bad padding throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
