// Stand-in for the absent host platform: the host's Lua runner (Hevo.Interface.DataModel.LuaWrap),
// which runs the broker's settlement-parsing script. The script at the given path is run with the
// MoonSharp Lua engine; a call returns the values the script's function returns. A native Lua
// string is bytes, while MoonSharp's patterns look at each character's low byte: the script, the
// string arguments and the string results pass as their UTF-8 bytes, one character a byte.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MoonSharp.Interpreter;

namespace Hevo.Interface.DataModel
{
    public class LuaWrap : IDisposable
    {
        private readonly Script _script = new Script();

        /// <summary>Runs the script file, which defines the functions called later.</summary>
        public LuaWrap(string scriptPath)
        {
            byte[] bytes = File.ReadAllBytes(scriptPath);
            // A UTF-8 byte-order mark is skipped, as Lua skips it.
            int start = bytes.AsSpan().StartsWith(Encoding.UTF8.Preamble) ? Encoding.UTF8.Preamble.Length : 0;
            _script.DoString(Encoding.Latin1.GetString(bytes, start, bytes.Length - start), null, scriptPath);
        }

        /// <summary>Calls a global function of the script; its return values, as CLR values.</summary>
        public object[] CallFunction(string functionName, params object[] args)
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(LuaWrap));
            args = args.Select(a => a is string text ? Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(text)) : a).ToArray();
            DynValue result = _script.Call(_script.Globals.Get(functionName), args);
            return (result.Type == DataType.Tuple ? result.Tuple : new[] { result })
                .Select(v => v.Type == DataType.String ? Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(v.String)) : v.ToObject()).ToArray();
        }

        public bool IsDisposed { get; private set; }

        public void Dispose() => IsDisposed = true;
    }
}
