// Stand-in for the absent host platform: the chart settings of the host (ChartConfigManager): the
// one ChartShowConfig the charts and trade windows share, and the subscriptions to its changes.
// ExecuteEvent calls the handlers subscribed for that kind of change with the settings.
// The class lives here because namespace Hevo.Sdk.ChartConfigManager exists; a HostAliases line
// makes the simple name mean it in every file.
using System;
using System.Collections.Generic;
using System.Linq;
using Flight.API;
using Hevo.Sdk;

namespace Flight.TradeCore.Business
{
    public static class ChartConfigManager
    {
        private static readonly object Sync = new object();
        private static readonly List<KeyValuePair<ChartConfigEunm, Action<ChartShowConfig>>> Handlers = new List<KeyValuePair<ChartConfigEunm, Action<ChartShowConfig>>>();

        public static ChartShowConfig ChartShowConfig { get; } = new ChartShowConfig();

        public static void SubscribeChartConfigEvent(Action<ChartShowConfig> handler, ChartConfigEunm kind)
        {
            if (handler == null) return;
            lock (Sync) Handlers.Add(new KeyValuePair<ChartConfigEunm, Action<ChartShowConfig>>(kind, handler));
        }

        public static void StopSubscribeChartConfigEvent(Action<ChartShowConfig> handler, ChartConfigEunm kind)
        {
            lock (Sync) Handlers.RemoveAll(h => h.Key == kind && h.Value == handler);
        }

        /// <summary>Tells the handlers subscribed for the kind of change that the settings changed.</summary>
        public static void ExecuteEvent(ChartConfigEunm kind)
        {
            Action<ChartShowConfig>[] handlers;
            lock (Sync) handlers = Handlers.Where(h => h.Key == kind).Select(h => h.Value).ToArray();
            foreach (var handler in handlers) handler(ChartShowConfig);
        }
    }
}
