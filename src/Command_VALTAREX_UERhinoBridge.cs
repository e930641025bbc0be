/*
 * Wraps an encrypted Python script resource as the VALTAREX_UERhinoBridge command. The first run
 * reads the resource named after the command, decrypts it via DecryptString and compiles it. The
 * engine and the compiled code are then kept in fields. Each run attaches the active document to
 * the engine and executes the compiled code.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// VALTAREX Unreal Engine Bridge
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_UERhinoBridge : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_UERhinoBridge"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Loading runs only while the compiled code is null. A failed compile keeps it null, so the
    // next run loads again.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_UERhinoBridge");
      // A resource key that is not found returns null, which makes DecryptString throw.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is bound on every run because the engine outlives each run.
    m_script.ScriptContextDoc = doc;
    // The script's main-guarded code needs __name__ to be "__main__" to execute.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success does not reflect the script's outcome; an exception from Execute is the only other
    // exit.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Malformed base64 throws FormatException. For example, 64 characters decode to 48 bytes,
    // which is three blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // ToByteArray returns 16 bytes, fitting the 128-bit key, and the same bytes are used as the
    // IV.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // PKCS7 strips 1 to 16 padding bytes. A wrong key or corrupt data throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
