// Stand-in for RhinoCommon's Rhino.Runtime.PythonScript: a plain replacement that hands the
// scripts to IronPython 3.4.2. `import Rhino` resolves to this stand-in, `import scriptcontext`
// gives the document set through ScriptContextDoc, and print reaches the console.
using System;
using System.IO;
using System.Text;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Rhino.Runtime
{
  public class PythonScript
  {
    // One engine serves every script, as in Rhino; each script has its own scope.
    static ScriptEngine engine;
    static ScriptScope scriptcontext;
    internal readonly ScriptScope scope = engine.CreateScope();

    public static PythonScript Create()
    {
      if (engine == null) {
        engine = Python.CreateEngine();
        engine.Runtime.LoadAssembly(typeof(RhinoApp).Assembly);
        engine.Runtime.IO.SetOutput(new ConsoleStream(), Encoding.UTF8);
        scriptcontext = Python.CreateModule(engine, "scriptcontext");
      }
      return new PythonScript();
    }

    public object ScriptContextDoc { set { scriptcontext.SetVariable("doc", value); } }

    public void SetVariable(string name, object value) { scope.SetVariable(name, value); }

    /// <summary>Compiles the script as statements; a syntax error is printed and gives null.</summary>
    public PythonCompiledCode Compile(string script)
    {
      try {
        return new PythonCompiledCode(engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements).Compile());
      } catch (SyntaxErrorException e) {
        RhinoApp.WriteLine("Syntax error in line {0}: {1}", e.Line, e.Message);
        return null;
      }
    }
  }

  public class PythonCompiledCode
  {
    readonly CompiledCode code;

    internal PythonCompiledCode(CompiledCode code) { this.code = code; }

    public void Execute(PythonScript scope) { code.Execute(scope.scope); }
  }

  // Python's output, written to whatever Console.Out is at the time.
  class ConsoleStream : Stream
  {
    public override bool CanRead { get { return false; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return true; } }
    public override long Length { get { throw new NotSupportedException(); } }
    public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    public override void Flush() { Console.Out.Flush(); }
    public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
    public override void SetLength(long value) { throw new NotSupportedException(); }
    public override void Write(byte[] buffer, int offset, int count) { Console.Out.Write(Encoding.UTF8.GetString(buffer, offset, count)); }
  }
}
