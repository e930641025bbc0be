/*
 * Runs an encrypted Python script from the resources as the VALTAREX_OnlyGeo command. The first
 * run reads the resource named after the command, decrypts it with DecryptString and compiles it.
 * The engine and the compiled code are held in fields for reuse. Each run binds the active
 * document and executes the cached code.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_OnlyGeo : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_OnlyGeo"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Loading happens only while no code is cached. A null compile result keeps it uncached, so
    // the next run retries.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_OnlyGeo");
      // A missing resource gives null here, and DecryptString throws ArgumentNullException.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is rebound every run because the engine is reused.
    m_script.ScriptContextDoc = doc;
    // Main-guarded script code executes only when __name__ is "__main__".
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success is returned whatever the script did, unless Execute throws.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Malformed base64 throws FormatException. For example, 24 characters decode to 16 bytes, one
    // block.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // ToByteArray yields 16 bytes, fitting the 128-bit key. The same bytes become the IV.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // PKCS7 padding is stripped here. Corrupt data throws
    // CryptographicException.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
