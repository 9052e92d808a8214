// Stand-in for the maker's telemetry (older name: DrabeRex): events are kept in memory and
// dropped when "sent"; there is no telemetry server.
using System.Collections.Generic;
using System.Globalization;
using AbCommons.Models;
using AbLog.Commons.Interfaces;

namespace AbTelemetry
{
    public static class AbTelemetryFacade
    {
        private static readonly List<string> Events = new List<string>();
        private static IAbLog _logger;

        public static void Compose(AppInformation appInformation, CultureInfo culture, IAbLog logger = null)
        {
            _logger = logger;
        }

        public static void AddLocalEventTelemetry(string category, string action, object label = null)
        {
            lock (Events)
                Events.Add(category + "/" + action + (label == null ? "" : "/" + label));
        }

        public static void SendOrAddEventTelemetry(string category, string action, bool forceSend = false)
        {
            AddLocalEventTelemetry(category, action);
            if (forceSend)
                SendLocalTelemetry(true);
        }

        public static int GetTelemetryEntryCount()
        {
            lock (Events)
                return Events.Count;
        }

        public static void SendLocalTelemetry(bool async)
        {
            lock (Events)
            {
                _logger?.Debug("Telemetry not sent (no server): " + string.Join(", ", Events));
                Events.Clear();
            }
        }
    }
}
