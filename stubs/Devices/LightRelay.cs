using System;
using System.Collections.Concurrent;
using log4net;

namespace TelteTix.Billards.Devices
{
    /// <summary>
    /// Stand-in for the table-light relay: keeps and logs each light's on/off state by its id.
    /// </summary>
    public static class LightRelay
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(LightRelay));
        private static readonly ConcurrentDictionary<Guid, bool> _states = new ConcurrentDictionary<Guid, bool>();

        public static void Switch(Guid lightId, bool on)
        {
            _states[lightId] = on;
            _log.Info("light " + lightId + (on ? " on" : " off"));
        }

        public static bool IsOn(Guid lightId)
        {
            bool on;
            return _states.TryGetValue(lightId, out on) && on;
        }
    }
}
