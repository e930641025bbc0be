/*
 * Runs a Python script kept encrypted in the resources as the VALTAREX_TestDependencies command,
 * whose command style adds Hidden to ScriptRunner. The first run reads the resource named after
 * the command, decrypts it with DecryptString and compiles it. The engine and the compiled code
 * are cached in fields. Each run binds the current document and executes the cached script.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Checks to ensure that common dependencies are working.
/// </summary>
[CommandStyle(Style.Hidden | Style.ScriptRunner)]
public class Command_VALTAREX_TestDependencies : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;

  public override string EnglishName
  {
    get { return "VALTAREX_TestDependencies"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // The compile happens only while nothing is cached. A null compile result leaves it uncached,
    // so the next run retries the load.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_TestDependencies");
      // If the resource is missing the string is null, and DecryptString throws
      // ArgumentNullException.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is reassigned each run because the engine is created once and reused.
    m_script.ScriptContextDoc = doc;
    // With __name__ set to "__main__", code under the standard main guard runs.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success is returned regardless of the script's findings, unless Execute throws.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Non-base64 text throws FormatException. For example, 44 characters decode to 32 bytes, which
    // is two blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // ToByteArray yields 16 bytes, matching the 128-bit key. The IV is set to the same bytes.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // The cipher bytes decrypt with the PKCS7 padding removed. Tampered input
    // throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
