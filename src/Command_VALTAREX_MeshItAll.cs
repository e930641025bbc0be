/*
 * Runs an encrypted, embedded Python script as the VALTAREX_MeshItAll command. The first run loads
 * the resource named after the command, decrypts it with DecryptString and compiles the result.
 * The engine and the compiled code are cached. Every run binds the current document to the engine
 * and executes the cached code.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Meshes everything in model.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_MeshItAll : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_MeshItAll"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Loading runs only while nothing is compiled. A null result from Compile means the next run
    // repeats the load.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_MeshItAll");
      // If the resource is missing, the null string makes DecryptString throw
      // ArgumentNullException.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is bound anew each run because the engine is kept between runs.
    m_script.ScriptContextDoc = doc;
    // Script code under the standard main guard needs __name__ set to "__main__" to run.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success is reported regardless of the script's effect; only an exception from Execute stops
    // that.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Malformed base64 throws FormatException. For example, 64 characters decode to 48 bytes,
    // which is three 16-byte blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // ToByteArray returns 16 bytes, matching the 128-bit key. The IV takes the same 16 bytes.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // The final block drops the PKCS7 padding. A bad key or bad
    // data throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
