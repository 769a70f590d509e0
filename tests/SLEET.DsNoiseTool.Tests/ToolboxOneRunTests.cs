using System;
using System.IO;
using System.Linq;
using CommandLineLocal;
using SLEET.DsNoiseTool.DsNoiseTest;
using SLEETTools.Common;
using Xunit;

namespace SLEET.DsNoiseTool.Tests
{
    public class ToolboxOneRunTests
    {
        // As the ToolboxOne host joins them: the parser fills the option, FirmwareToolBase.Run runs the tool.
        private static SLEETErrorCodes Run(params string[] args)
        {
            // Assert.True turns a rejected argument into a failed test rather than an error code.
            var option = new DsNoiseToolOption();
            Assert.True(Parser.ParseArguments(args, option));
            return (SLEETErrorCodes)new DsNoiseToolExecutor().Run(option);
        }

        [Fact]
        public void DsNoise_ReadsTheDeviceReportsAndSavesTheRawData()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string device = Path.Combine(dir, "device.csv");
            string report = Path.Combine(dir, "report.csv");
            // Ayalon 0, two readings: channel j is (j,1), then (0,2).
            File.WriteAllLines(device, new[]
            {
                "0," + string.Join(",", Enumerable.Range(0, 48).Select(j => $"{j},1")),
                "0," + string.Join(",", Enumerable.Range(0, 48).Select(j => "0,2"))
            });

            // The parser reads 0x1 as hex; the three limits of 100 match the specs used by the
            // re-analysis below.
            Assert.Equal(SLEETErrorCodes.SUCCESS, Run("-r", "2", "-b", "0x1", "-h", "100", "-l", "100", "-d", "100",
                "--device", device, "-o", report, "-w", Path.Combine(dir, "raw.csv")));
            // Channel j reads (j,1) and then (0,2), which gives magnitudes sqrt(j²+1) and 2:
            // channel 0 peaks at 2 and channel 7 at sqrt 50 ≈ 7.07.
            Assert.Equal(Enumerable.Range(0, 48).Select(j => Math.Max(Math.Sqrt(j * j + 1), 2)),
                DsModeCalculationTests.Row(report, "MaxNoisePerChannel"));
            // The file is found by pattern, so the saved name only has to start with raw and end
            // in .csv.
            string rawData = Directory.GetFiles(dir, "raw*.csv").Single();
            string[] rows = File.ReadAllLines(rawData);
            // Each row holds pad antenna, index, real, imag, iteration and Ayalon.
            Assert.Contains("A0VIN7,7,7,1,0,0", rows);
            Assert.Contains("A0VIN7,7,0,2,1,0", rows);

            // The saved raw data, analysed again with the same specs, gives the same report.
            string again = Path.Combine(dir, "again.csv");
            new DsModeCalculation { DsNoiseSpecMaxPerChannel = 100, DsNoiseSpecMaxPerCluster = 100, DsNoiseSpecDiffBetweenCluster = 100 }
                .RunDsNoiseCalculation(again, rawData);
            // An identical report shows the saved rows keep all that the analysis uses.
            Assert.Equal(File.ReadAllText(report), File.ReadAllText(again));

            // With 40 below the largest channel magnitude, sqrt(47²+1) ≈ 47.01, the run must fail
            // on the channel spec.
            Assert.Equal(SLEETErrorCodes.CHANNEL_DS_NOISE_TEST_FAILED, Run("-r", "2", "-b", "0x1", "-h", "40",
                "--device", device, "-o", report, "-w", Path.Combine(dir, "fail.csv")));
            // none.csv doesn't exist, so Open fails before any read.
            Assert.Equal(SLEETErrorCodes.DEVICE_INIT_FAILED, Run("-b", "0x1", "--device", Path.Combine(dir, "none.csv"),
                "-o", report, "-w", Path.Combine(dir, "none.csv")));
            // 0x11 also sets bit 4, and the samples file holds readings for Ayalon 0 alone, so a
            // read gets no answer.
            Assert.Equal(SLEETErrorCodes.DS_NOISE_TEST_ERROR, Run("-b", "0x11", "--device", device,
                "-o", report, "-w", Path.Combine(dir, "missing.csv")));
        }
    }
}
