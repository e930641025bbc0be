/*
 * Exposes the VALTAREX_MaterialToLayer command, which executes a Python script embedded encrypted
 * in the resources. RunCommand reads the resource named after the command on the first run,
 * decrypts it with DecryptString and compiles it. It holds the engine and the compiled code for
 * later runs. Each run binds the current document and executes the compiled code.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// VALTAREX Material To Layer
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_MaterialToLayer : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_MaterialToLayer"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // The compile step is skipped once the code is cached. A null compile result keeps the load
    // pending for the next run.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_MaterialToLayer");
      // A missing resource string arrives as null, so DecryptString throws and no engine is made.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document must be set on every run because the same engine serves all runs.
    m_script.ScriptContextDoc = doc;
    // With __name__ set to "__main__", the script's main-guarded code executes.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success does not depend on the script's result; only an exception from Execute changes the
    // outcome.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // A non-base64 string throws FormatException. For example, 24 characters give 16 bytes, one
    // block, which holds at most 15 plaintext bytes once padding is added.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // ToByteArray gives 16 bytes, matching the 128-bit key. Key and IV are the same bytes.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // The plain bytes are what remains once PKCS7 padding is stripped. Corrupt input
    // throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
