/*
 * Executes an embedded, encrypted Python script as the VALTAREX_ScaleCube command. On its first
 * run RunCommand fetches the resource named after the command, decrypts it with DecryptString and
 * compiles it. It caches the engine and the compiled code. Every run then sets the active document
 * on the engine and runs the compiled script.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This script scales cubes.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_ScaleCube : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_ScaleCube"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Only the first successful run compiles. If Compile returns null, the field stays null and
    // the next run reloads.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_ScaleCube");
      // A missing key makes GetString return null, and DecryptString throws before the engine is
      // created.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is set per run because the cached engine spans many runs.
    m_script.ScriptContextDoc = doc;
    // Setting __name__ to "__main__" makes the script's main guard pass.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success ignores the script's outcome; only an exception from Execute changes the result.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Bad base64 throws FormatException. For example, 88 characters decode to 64 bytes, which is
    // four 16-byte blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // The GUID's 16 bytes match the 128-bit key size. They also serve, unchanged, as the IV.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // PKCS7 strips 1 to 16 pad bytes from the last block. Bad data
    // throws CryptographicException.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
