/*
 * Runs the noise test against connected hardware as a command-line tool. DsNoiseToolExecutor
 * connects to the device and passes the parsed options to SLEETToolsDsNoiseTestData.DsNoiseTest.
 * It then disconnects, closes the communication dump and returns the error code as an int.
 * DsNoiseTest picks devices from a hex bitmap, reads 48 complex samples per device per iteration,
 * hands them to DsModeCalculation for the limit checks, and writes the raw samples to a
 * timestamped CSV in the layout that ReadCsvDataFile reads back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using CommandLineLocal;

using ToolboxOne.Common;
using SLEETTools.Common;
using NLog;
using TelmetryInfra;
using NCPTransport;
using DigitizerTools.Common;

namespace SLEET.DsNoiseTool
{
    //This class executes the tool commands specified in DsNoiseToolOption
    //The command is executed by calling SLEETToolsDsNoiseTestData.DsNoiseTest
    public class DsNoiseToolExecutor : FirmwareToolBase
    {
        private DsNoiseToolOption _options;
        private const string TEST_NAME_DSNOISE = "DS_NOISE"; 
        public override string Author()
        {
            return "Alex";
        }

        public override string ToolDescription
        {
            get { return "Ds Noise test"; }
        }

        protected override void ConfigSpecificOptions(object option)
        {
            // The as cast leaves _options null when the object is of a different type.
            _options = option as DsNoiseToolOption;
        }

        protected override int Execute()
        {
            SLEETErrorCodes result;
            SLEETToolsDsNoiseTestData testRunner = new SLEETToolsDsNoiseTestData();
            CommunicationDump communicationDump = new CommunicationDump(_telemetryClient) {TestName = TEST_NAME_DSNOISE};
            string commLogFilename = communicationDump.SetDumpFileName();

            // A failed connection skips the test but still reaches the disconnect and dump-closing
            // steps below.
            if (!ConnectDevice(_options.DeviceID, _options.GeneralPort, _options.UnsolicitedPort, _options.Verbose, commLogFilename))
                result = SLEETErrorCodes.DEVICE_INIT_FAILED;
            else
            {
                try
                {
                    result = testRunner.DsNoiseTest(ref _device, _options.outFileName, _options.rawDataFilename,
                        _options.loopCount, _options.channelmax, _options.clustermax,
                        _options.clusterdiff, _options.ayalonsBitmap, _options.EntityIndex);

                }
                catch (Exception ex)
                {
                    // Any exception from the test becomes a single tool error code and is logged
                    // and sent to telemetry instead of being rethrown.
                    result = SLEETErrorCodes.EXCEPTION_THROWN_FROM_TOOL;
                    _log.Fatal($"Exception thrown: {ex}");
                    _telemetryClient.TrackException(ex);
                }
            }

            // Runs on every path, including a failed connection, and the dump is then closed with
            // the final code.
            DisconnectDevice();
            CloseCommunicationDump((int)result, communicationDump);
            _log.Info("Ds Noise test completed with result: " + result);
            return (int)result;
        }
    }

    public class DsNoiseToolOption : SLEETOptionBase
    {
        // Specific Help Screen for Tool.
        public override string SpecificHelp
        {
            get { return _SpecificHelp; }
            set { base.SpecificHelp = _SpecificHelp; }
        }

        private string _SpecificHelp = "Specific Usage Example: ToolboxOne SLEET -t DsNoise " +
                                       "[-r] [value] [-h] [value] [-b] [value] [-l] [value] [-d] [value] " +
                                       "[-w] [value] [-o] [value] [-s] [value] [--device] [value] [--verbose]";

        /// <summary>
        /// These feed DsNoiseTest: loopCount sets the number of iterations, and channelmax,
        /// clustermax and clusterdiff become the three spec limits.
        /// </summary>
        [OptionAttribute('r', "repeat", DefaultValue = 1, HelpText = "number of iterations")]
        public int loopCount { get; set; }

        [OptionAttribute('h', "channelmax", DefaultValue = 30, HelpText = "DsNoiseSpecMaxPerChannel")]
        public double channelmax { get; set; }

        /// <summary>
        /// Each hex digit stands for one device, and only bit 0 of a digit selects it; the default
        /// 0x111 selects devices 0, 1 and 2.
        /// </summary>
        [OptionAttribute('b', "ayalonsbitmap", DefaultValue = (ushort)0x111, HelpText = "Ayalons bitmap (Hex bitmap)")]
        public ushort ayalonsBitmap { get; set; }

        [OptionAttribute('l', "clustermax", DefaultValue = 40, HelpText = "DsNoiseSpecMaxPerCluster")]
        public double clustermax { get; set; }

        [OptionAttribute('d', "clusterdiff", DefaultValue = 50, HelpText = "DsNoiseSpecDiffBetweenCluster")]
        public double clusterdiff { get; set; }

        /// <summary>
        /// DsNoiseTest inserts a timestamp before .csv in this name, so each run writes a new raw
        /// data file.
        /// </summary>
        [OptionAttribute('w', "rawfile", DefaultValue = @".\\DsNoiseRawData.csv", HelpText = "Specify a file name to save Ds Noise Data")]
        public string rawDataFilename { get; set; }

        [OptionAttribute('o', "outfile", DefaultValue = @".\\DsNoiseTestResult.csv", HelpText = "Specify a file name to save the report")]
        public string outFileName { get; set; }
    }

    internal class SLEETToolsDsNoiseTestData
    {
        private static readonly HostTelemetryClient _telemetryClient = new HostTelemetryClient(Assembly.GetCallingAssembly());
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public class Complex
        {
            public short Real;
            public short Imag;
        }

        public class DsNoiseResponseData
        {
            public DsNoiseResponseData(int size)
            {
                complex = new Complex[size];
                for (int i = 0; i < size; i++)
                {
                    complex[i] = new Complex();
                }
            }

            /// <summary>
            /// Splits an interleaved array of real/imaginary pairs into complex entries. It returns
            /// false without changing anything unless the array holds exactly twice as many shorts
            /// as there are entries, such as 96 for 48.
            /// </summary>
            public bool ToComplex(short[] sh)
            {
                if (sh.Length / 2 != complex.Length)
                    return false;

                for (int i = 0; i < complex.Length; i++)
                {
                    complex[i].Real = sh[2 * i];
                    complex[i].Imag = sh[2 * i + 1];
                }
                return true;
            }

            public Complex[] complex;
        }

        private void WriteLineToFileAndConsole(System.IO.StreamWriter f, string str)
        {
            f.WriteLine(str);
            _log.Info(str);
        }

        public SLEETErrorCodes DsNoiseTest(ref AccessNcpTransport device, string outFileName,
            string rawFileName,
            int loopCount, double chMax, double clMax, double clDiff, ushort ayalonsBitmap, byte entityIndex = 0)
        {
            SLEETErrorCodes result = SLEETErrorCodes.SUCCESS;
            // Samples per device per read, matching the 48 antennas per device in
            // DsModeCalculation; responseArray holds twice as many shorts because each sample is a
            // real/imaginary pair.
            const int iArraySize = 48;
            List<string> data = new List<string>();
            ushort iMask = 0;
            List<int> devices = new List<int>();
            // Walks the bitmap one hex digit at a time while 16^iMask still fits in it. For 0x111
            // (273): 273/1 with bit 1 gives device 0, 273/16 = 17 with bit 16 gives device 1,
            // 273/256 = 1 with bit 256 gives device 2, and 273/4096 truncates to 0, which ends the
            // loop. A digit such as 2 has bit 0 clear, so it is skipped.
            while ((int)(ayalonsBitmap / Math.Pow(16, iMask)) > 0)
            {
                if ((((int)Math.Pow(16, iMask)) & ayalonsBitmap) > 0)
                {
                    devices.Add(iMask);
                }
                iMask++;
            }

            byte ucRespArrayLen = 0;

            DsNoiseResponseData[] dsData = new DsNoiseResponseData[devices.Count];

            short[] responseArray = new short[iArraySize * 2];

            // Flat sample array in the order DsModeCalculation expects: all devices for iteration
            // 0, then all devices for iteration 1, and so on.
            SLEET.DsNoiseTool.DsNoiseTest.DsNoiseDataStructure[] DsNoiseDataArray
                = new SLEET.DsNoiseTool.DsNoiseTest.DsNoiseDataStructure[devices.Count * iArraySize * loopCount];

            // These two rows are the header that ReadCsvDataFile skips, with the device count in
            // the second field of the first row.
            data.Add(string.Format("NumberOfDevices, {0}", devices.Count));
            data.Add("Pad Antenna,Index,real,imag,Iteration,Ayalon#");

            for (int i = 0; i < loopCount; i++)
            {
                for (byte k = 0; k < devices.Count; k++)
                {
                    // Addresses one device by setting only the low bit of its digit; device 2
                    // gives 0x100.
                    ushort deviceValue = (ushort)Math.Pow(16, devices[k]);
                    SLEETErrorCodes cmdResult = SLEETWrapperNcpMessagesApi.SendReadDsNoiseCmd(
                        ref device, ayalonsBitmap, deviceValue, ref responseArray, ref ucRespArrayLen, entityIndex);

                    // A failed read marks the run as an error, which later skips the calculation
                    // and leaves the raw file empty.
                    if (cmdResult != SLEETErrorCodes.SUCCESS)
                    {
                        result = SLEETErrorCodes.DS_NOISE_TEST_ERROR;
                        break;
                    }

                    dsData[k] = new DsNoiseResponseData(iArraySize);

                    dsData[k].ToComplex(responseArray);

                    for (byte j = 0; j < iArraySize; j++)
                    {
                        short real = dsData[k].complex[j].Real;
                        short imag = dsData[k].complex[j].Imag;
                        string padNumber = $"A{devices[k]}VIN{j}";
                        // With 3 devices, iteration 1, device 2 and antenna 5 land at 1 × 144 + 2
                        // × 48 + 5 = 245.
                        int arrayPosition = (i * devices.Count * iArraySize) + (k * iArraySize) + j;
                        DsNoiseDataArray[arrayPosition] = new SLEET.DsNoiseTool.DsNoiseTest.DsNoiseDataStructure()
                        {
                            PadAntenna = padNumber,
                            Index = j,
                            Real = real,
                            Image = imag,
                            Magnitude = Math.Sqrt(Math.Pow(real, 2) + Math.Pow(imag, 2)),
                            Iteration = i,
                            DeviceNumber = k
                        };
                        // The last CSV column holds the device's bitmap digit, while DeviceNumber
                        // above holds its position in devices.
                        string dataString = string.Format("{0},{1},{2},{3},{4},{5}", padNumber, j, real, imag, i, devices[k]);
                        data.Add(dataString);
                    }
                }
            }

            if (result == SLEETErrorCodes.SUCCESS)
            {
                DsNoiseTest.DsModeCalculation dsCalc = new DsNoiseTest.DsModeCalculation()
                {
                    DsNoiseData = DsNoiseDataArray,
                    DsNoiseSpecMaxPerChannel = chMax,
                    DsNoiseSpecMaxPerCluster = clMax,
                    DsNoiseSpecDiffBetweenCluster = clDiff,
                    NumberOfDevices = devices.Count,
                    NumberOfIterations = loopCount
                };

                // An empty data file name makes the calculation use the array and counts set above
                // instead of reading a file.
                result = dsCalc.RunDsNoiseCalculation(outFileName, "");
            }

            try
            {
                // Replace puts the timestamp before every .csv in the name, so Noise.csv becomes
                // Noise followed by the stamp and .csv.
                string dataFileName = $"{DateTime.Now:yyyy-dd-M--HH-mm-ss}.csv";
                string localDataFilename = rawFileName.Replace(".csv", dataFileName);
                if (localDataFilename == rawFileName)
                {
                    // if we did not replace something that means the extenstion is not the right one
                    localDataFilename += dataFileName;
                }
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(localDataFilename))
                {
                    // The file is created even when the run failed, but only a successful run
                    // writes the header and samples into it.
                    if (result == SLEETErrorCodes.SUCCESS)
                    {
                        foreach (string line in data)
                        {
                            file.WriteLine(line);
                        }
                    }
                    _log.Info("Ds Noise Test Complete");
                }
            }
            catch (Exception ex)
            {
                // A write failure replaces any earlier result, including a limit failure from the
                // calculation.
                result = SLEETErrorCodes.FAILURE;
                _log.Info(ex);
                _telemetryClient.TrackException(ex);
            }

            return result;
        }
    }
}
