/*
 * Turns an encrypted Python script resource into the VALTAREX_MaterialsReplace command. On the
 * first run, RunCommand reads the resource named after the command, decrypts it through
 * DecryptString and compiles it. The engine and the compiled code persist in fields across runs.
 * Each run hands the active document to the engine and executes the compiled script.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// VALTAREX MaterialReplace
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_MaterialsReplace : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_MaterialsReplace"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // The load happens once per command instance. If Compile yields null, the field stays null and
    // the next run reloads.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_MaterialsReplace");
      // GetString returns null when the key is missing, and DecryptString rejects null by
      // throwing.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is set on every run because the cached engine is shared by all runs.
    m_script.ScriptContextDoc = doc;
    // Main-guarded script code runs only when __name__ holds "__main__", so it is set before
    // Execute.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // The outcome of the script is not checked, so Success comes back unless Execute throws.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Text that is not valid base64 throws FormatException. For example, 44 characters decode to
    // 32 bytes, which is two blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // ToByteArray produces 16 bytes, which fits the 128-bit key size. The IV is given those same
    // bytes.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // PKCS7 padding is stripped here. A mismatched key or tampered text throws
    // CryptographicException.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
