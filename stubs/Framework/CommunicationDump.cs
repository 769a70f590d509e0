// Stand-in for the maker's communication dump (DigitizerTools.Common): names the file that the
// transport writes each command and answer to.
using System;
using System.IO;
using TelmetryInfra;

namespace DigitizerTools.Common
{
    public class CommunicationDump
    {
        public CommunicationDump(HostTelemetryClient telemetryClient)
        {
        }

        public string TestName { get; set; }

        public string FileName { get; private set; }

        // The dump file is named after the test and the time, in the working directory.
        public string SetDumpFileName()
        {
            FileName = Path.Combine(Directory.GetCurrentDirectory(), $"{TestName}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            return FileName;
        }
    }
}
