/*
 * Runs an embedded Python script as the VALTAREX_BatchRename command. The first run reads the
 * resource named after the command, decrypts it with DecryptString and compiles it. The engine and
 * the compiled code are kept in two fields and reused on later runs. Every run then binds the
 * active document and executes the script.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This script runs a batch rename.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_BatchRename : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_BatchRename"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Only the first run loads the script. If Compile returns null the field stays null, so the
    // next run repeats the whole load.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_BatchRename");
      // A missing resource string is null, so DecryptString throws ArgumentNullException and both
      // fields stay unset.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is set on every run, not only the first, because the engine is cached across
    // runs.
    m_script.ScriptContextDoc = doc;
    // Setting __name__ to "__main__" lets script code guarded by the usual main check run.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success is returned whatever the script did; only an exception from Execute ends the run
    // otherwise.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Invalid base64 throws FormatException. For example, 44 characters decode to 32 bytes, which
    // is two 16-byte blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // Guid.ToByteArray yields 16 bytes, which matches the 128-bit key size. The same bytes are
    // also used as the IV.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // The whole buffer is transformed at once and its PKCS7 padding stripped. A wrong key or
    // corrupt data throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
