/*
 * Wraps an encrypted Python script resource as the VALTAREX_JoinMeshes command. On the first run
 * the resource named after the command is read, decrypted by DecryptString and compiled. The
 * engine and the compiled code are then held in fields. Every run attaches the current document to
 * that engine and executes the cached code.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Joins meshes.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_JoinMeshes : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_JoinMeshes"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Loading happens only while the compiled code is null. A failed compile keeps it null, so the
    // next run tries again.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_JoinMeshes");
      // A null string from a missing resource makes DecryptString throw ArgumentNullException
      // here.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is bound per run because the engine is created once and kept.
    m_script.ScriptContextDoc = doc;
    // The main guard in the script passes only when __name__ equals "__main__".
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // The result ignores the script's outcome; an exception from Execute is the only other exit.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Bad base64 throws FormatException. For example, 44 characters decode to 32 bytes, which is a
    // valid multiple of the 16-byte block size.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // A GUID converts to 16 bytes, the size a 128-bit key requires. The IV reuses the same bytes.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // PKCS7 removes 1 to 16 padding bytes. A mismatched key throws
    // CryptographicException.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
