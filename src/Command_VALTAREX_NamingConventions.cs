/*
 * Provides the VALTAREX_NamingConventions command by running a Python script stored encrypted in
 * the resources. RunCommand reads the resource named after the command on the first run, decrypts
 * it via DecryptString and compiles it. It then keeps the engine and the compiled code. Each run
 * attaches the active document and executes the compiled script.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// VALTAREX Rhino Naming Conventions
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_NamingConventions : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_NamingConventions"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // The script is loaded only once. If compilation returns null nothing is cached, and the next
    // run tries again.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_NamingConventions");
      // A resource key that does not exist returns null, and DecryptString then throws.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is reassigned each run since the engine persists across runs.
    m_script.ScriptContextDoc = doc;
    // The value "__main__" lets the script's main-guarded block execute.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // The script's effect is not checked, so Success is returned unless Execute throws.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Invalid base64 throws FormatException. For example, 44 characters give 32 bytes, two cipher
    // blocks, which hold up to 31 plaintext bytes.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // The 16 bytes from ToByteArray fill the 128-bit key exactly, and the IV uses the same bytes.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // The plain bytes come back with the padding removed. Invalid padding throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
