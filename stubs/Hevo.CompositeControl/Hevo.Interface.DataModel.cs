// Stand-in for the absent host platform: the host's Lua runner (Hevo.Interface.DataModel.LuaWrap),
// which runs the broker's settlement-parsing script. No Lua engine is available to the stand-in:
// it records the script path, reports the script as unavailable and every call returns null.
using System;
using Hevo.Util;

namespace Hevo.Interface.DataModel
{
    public class LuaWrap : IDisposable
    {
        public LuaWrap(string scriptPath)
        {
            ScriptPath = scriptPath;
            LogHelper.Trade.LogWarn($"LuaWrap: no Lua engine; script {(string.IsNullOrEmpty(scriptPath) ? "(none)" : scriptPath)} is unavailable");
        }

        public string ScriptPath { get; }

        /// <summary>Whether the script can run; always false without a Lua engine.</summary>
        public bool IsAvailable => false;

        /// <summary>Calls a function of the script; null, since the script cannot run.</summary>
        public object[] CallFunction(string functionName, params object[] args)
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(LuaWrap));
            return null;
        }

        public bool IsDisposed { get; private set; }

        public void Dispose() => IsDisposed = true;
    }
}
