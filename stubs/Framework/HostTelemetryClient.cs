// Stand-in for the maker's telemetry service client (TelmetryInfra): it writes what it tracks to the NLog log.
using System;
using System.Reflection;
using NLog;

namespace TelmetryInfra
{
    public class HostTelemetryClient
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        private readonly string _assemblyName;

        public HostTelemetryClient(Assembly assembly)
        {
            _assemblyName = assembly.GetName().Name;
        }

        public void TrackException(Exception ex)
        {
            _log.Error(ex, $"{_assemblyName}: {ex.Message}");
        }
    }
}
