/*
 * Executes an embedded, encrypted Python script as the VALTAREX_DeleteHiddenLayers command.
 * RunCommand loads the script lazily: it reads the resource named after the command, decrypts it
 * through DecryptString and compiles it once. It keeps the engine and the compiled code for reuse.
 * On each invocation it attaches the active document and runs the compiled code.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This script deletes hidden layers.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_DeleteHiddenLayers : Command
{
  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  
  public override string EnglishName
  {
    get { return "VALTAREX_DeleteHiddenLayers"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // The script is compiled only once. If compilation yields null, nothing is cached and the load
    // is retried on the next invocation.
    if (null == m_compiledCode) {
      System.Resources.ResourceManager stringResources = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var code = stringResources.GetString("VALTAREX_DeleteHiddenLayers");
      // If the resource key is absent, the string is null and DecryptString throws, so m_script is
      // never assigned.
      code = DecryptString(code);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(code);
    }
    
    if (null == m_compiledCode) {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    // The document is assigned anew on each invocation, since the engine persists between
    // invocations.
    m_script.ScriptContextDoc = doc;
    // Code inside the usual main guard runs only when __name__ is "__main__".
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    // Success does not reflect what the script did; only an exception escaping Execute prevents
    // it.
    return Result.Success;
  }
  
  // The decrypt routine that deciphers encrypted strings in the resources file.
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException("text"); }
    if (text.Length == 0) { return string.Empty; }

    // Non-base64 text throws FormatException. For example, 64 characters decode to 48 bytes, which
    // is three cipher blocks.
    byte[] cipherBytes = Convert.FromBase64String(text);

    RijndaelManaged rijn = new RijndaelManaged();
    rijn.KeySize = 128;
    rijn.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // ToByteArray returns 16 bytes, which fits the 128-bit key. The identical bytes double as the
    // IV.
    rijn.Key = guid.ToByteArray();
    rijn.IV = guid.ToByteArray();
    rijn.Mode = CipherMode.CBC;
    rijn.Padding = PaddingMode.PKCS7;

    ICryptoTransform trans = rijn.CreateDecryptor();
    // The plain bytes come back with the padding removed. Corrupt input throws.
    byte[] plainBytes = trans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    return Encoding.UTF8.GetString(plainBytes);
  }
}
