// Stand-in for the maker's SLEET framework (SLEETTools.Common): the options that every SLEET tool shares,
// the SLEET error codes, and the wrapper that sends NCP messages to the digitizer.
using System;
using System.Numerics;
using CommandLineLocal;
using NCPTransport;

namespace SLEETTools.Common
{
    public abstract class SLEETOptionBase
    {
        public virtual string SpecificHelp { get; set; }

        [Option("device", HelpText = "Device id (with the stand-in device: its samples file)")]
        public string DeviceID { get; set; }

        [Option("generalport", DefaultValue = 0, HelpText = "General port")]
        public int GeneralPort { get; set; }

        [Option("unsolicitedport", DefaultValue = 0, HelpText = "Unsolicited port")]
        public int UnsolicitedPort { get; set; }

        [Option("verbose", DefaultValue = false, HelpText = "Echo the communication on the console")]
        public bool Verbose { get; set; }

        [Option('s', "entityindex", DefaultValue = (byte)0, HelpText = "Entity index")]
        public byte EntityIndex { get; set; }
    }

    public enum SLEETErrorCodes
    {
        SUCCESS = 0,
        FAILURE = 1,
        DEVICE_INIT_FAILED = 2,
        EXCEPTION_THROWN_FROM_TOOL = 3,
        DS_NOISE_TEST_ERROR = 4,
        CHANNEL_DS_NOISE_TEST_FAILED = 5,
        DS_NOISE_CLUSTER_TEST_FAILED = 6,
        DS_NOISE_DISTANCENCE_BETWEEN_CLUSTER_TEST_FAILED = 7,
    }

    public static class SLEETWrapperNcpMessagesApi
    {
        // Reads the DS noise of the one Ayalon in deviceValue: 48 real/imag pairs, interleaved.
        public static SLEETErrorCodes SendReadDsNoiseCmd(ref AccessNcpTransport device, ushort ayalonsBitmap, ushort deviceValue,
            ref short[] responseArray, ref byte ucRespArrayLen, byte entityIndex)
        {
            int ayalon = BitOperations.Log2(deviceValue) / 4;
            short[] answer = device.Send($"ReadDsNoise bitmap=0x{ayalonsBitmap:X} ayalon={ayalon} entity={entityIndex}", ayalon);
            if (answer == null)
                return SLEETErrorCodes.FAILURE;

            Array.Copy(answer, responseArray, answer.Length);
            ucRespArrayLen = (byte)(answer.Length / 2);
            return SLEETErrorCodes.SUCCESS;
        }
    }
}
