/*
 * Provides the VALTAREX_ConsolidateLayers command, which runs a Python script stored encrypted in
 * the assembly resources. On the first call RunCommand fetches the resource under the command's
 * name, passes it through DecryptString and compiles it. The engine and the compiled code are
 * cached in fields. Each call then points the engine at the current document and executes the
 * script.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This script consolidates layers.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_ConsolidateLayers : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_ConsolidateLayers"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // The load runs only while no compiled code is cached. A null result from Compile leaves it
    // uncached, so the next call loads again.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_ConsolidateLayers");
      // GetString returns null for a missing key, and DecryptString then throws before any engine
      // is created.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is reassigned on each call because the cached engine outlives a single
    // document.
    m_script.ScriptContextDoc = doc;
    // The "__main__" name makes blocks guarded by the standard main check execute.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // The script's own outcome is not inspected, so Success is reported unless Execute throws.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // A malformed base64 string throws FormatException. For example, 24 characters decode to 16
    // bytes, which is exactly one AES block.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // The 16 bytes of the GUID fill the 128-bit key exactly, and the same bytes serve as the IV.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // PKCS7 padding is removed here. Bad padding raises
    // CryptographicException.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
