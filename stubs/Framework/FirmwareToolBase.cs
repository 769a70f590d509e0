// Stand-in for the ToolboxOne framework's tool base class (ToolboxOne.Common): what a tool that the host
// loads derives from, with the host's one entry, Run, and the device connection that the tools share.
using DigitizerTools.Common;
using NCPTransport;
using NLog;
using TelmetryInfra;

namespace ToolboxOne.Common
{
    public abstract class FirmwareToolBase
    {
        protected readonly Logger _log;
        protected readonly HostTelemetryClient _telemetryClient;
        protected AccessNcpTransport _device;

        protected FirmwareToolBase()
        {
            _log = LogManager.GetLogger(GetType().FullName);
            _telemetryClient = new HostTelemetryClient(GetType().Assembly);
        }

        public abstract string Author();

        public abstract string ToolDescription { get; }

        protected abstract void ConfigSpecificOptions(object option);

        protected abstract int Execute();

        public int Run(object option)
        {
            ConfigSpecificOptions(option);
            return Execute();
        }

        protected bool ConnectDevice(string deviceId, int generalPort, int unsolicitedPort, bool verbose, string commLogFilename)
        {
            _device = new AccessNcpTransport(deviceId, generalPort, unsolicitedPort, verbose, commLogFilename);
            return _device.Open();
        }

        protected void DisconnectDevice()
        {
            if (_device != null && _device.IsOpen)
                _device.Close();
        }

        protected void CloseCommunicationDump(int result, CommunicationDump dump)
        {
            System.IO.File.AppendAllText(dump.FileName, $"Result: {result}{System.Environment.NewLine}");
        }
    }
}
