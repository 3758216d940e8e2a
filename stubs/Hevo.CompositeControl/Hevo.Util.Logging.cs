// Stand-in for the absent host platform: the host's log channels (Hevo.Util.LogHelper). Lines go
// to Trace with their level and channel.
using System;
using System.Diagnostics;

namespace Hevo.Util
{
    public sealed class LogChannel
    {
        private readonly string _name;

        internal LogChannel(string name) { _name = name; }

        private void Write(string level, string message) => Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{_name}] {level} {message}");

        public void LogInfo(string message) => Write("INFO", message);
        public void LogWarn(string message) => Write("WARN", message);
        public void LogError(string message) => Write("ERROR", message);
        public void LogFatal(string message) => Write("FATAL", message);
    }

    public static class LogHelper
    {
        public static LogChannel Trade { get; } = new LogChannel("Trade");
        public static LogChannel Quote { get; } = new LogChannel("Quote");
    }
}

namespace Privotec.Util
{
    public static class LogHelper
    {
        public static Hevo.Util.LogChannel Trade => Hevo.Util.LogHelper.Trade;
        public static Hevo.Util.LogChannel Quote => Hevo.Util.LogHelper.Quote;
    }
}
