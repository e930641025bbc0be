/*
 * Runs a Python script stored in the ScriptCode resources under the command's name. The first run
 * decrypts and compiles the script, then keeps the engine and the compiled code in fields so later
 * runs reuse them, each bound to the active document.
 */
#pragma warning disable 1591

using System;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Security.Cryptography;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;

[CommandStyle(Style.ScriptRunner)]
public class Command_VALTAREX_MaterialsTools : Rhino.Commands.Command
{
  public override string EnglishName { get { return "VALTAREX_MaterialsTools"; } }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();
    // Compiling happens only while nothing is cached, so decrypting and compiling are paid once
    // per successful load.
    if (null == m_compiledCode)
    {
      var manager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      string text = manager.GetString(EnglishName);
      #region Decode script text
      text = DecryptString(text);
      #endregion
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(text);
    }
    if (null == m_compiledCode)
    {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    m_script.ScriptContextDoc = doc;
    // Setting __name__ to __main__ lets code guarded by a main check run as if launched directly.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);

    return Result.Success;
  }

  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;
  /// <summary>
  /// Base64-decodes the text, then decrypts it with AES-128 in CBC mode using the same GUID bytes
  /// as key and IV; null input throws.
  /// </summary>
  private string DecryptString(string text){
    if (text == null)
      throw new ArgumentNullException("text");
    if (text.Length == 0)
      return String.Empty;

    byte[] buffer = Convert.FromBase64String(text);
    RijndaelManaged aes = new RijndaelManaged();
    aes.KeySize = 128;
    aes.BlockSize = 128;
    Guid g = new Guid("a2328c33-0e55-68c7-b630-22a440211201");
    aes.Key = g.ToByteArray();
    aes.IV = g.ToByteArray();
    aes.Mode = CipherMode.CBC;
    aes.Padding = PaddingMode.PKCS7;

    ICryptoTransform dec = aes.CreateDecryptor();
    byte[] result = dec.TransformFinalBlock(buffer, 0, buffer.Length);
    return Encoding.UTF8.GetString(result);
  }  
}

#pragma warning restore 1591
