/*
 * Checks DsModeCalculation's report rows and verdict on two iterations of 48 channels, given in
 * memory or as a raw-data file, with Row reading a labelled line back from the report.
 */
using System;
using System.IO;
using System.Linq;
using SLEET.DsNoiseTool.DsNoiseTest;
using SLEETTools.Common;
using Xunit;

namespace SLEET.DsNoiseTool.Tests
{
    public class DsModeCalculationTests
    {
        private const int CHANNELS = 48;

        // Iteration 0: every channel (3,4), magnitude 5. Iteration 1: channel 0 (6,8), magnitude 10, the others (0,0).
        private static (double Real, double Imag) Sample(int iteration, int channel)
        {
            if (iteration == 0)
                return (3, 4);
            return channel == 0 ? (6, 8) : (0, 0);
        }

        private static DsNoiseDataStructure[] Data()
        {
            // Entry n is channel n % 48 of iteration n / 48, so channels 0..47 of iteration 0 come
            // first, then those of iteration 1.
            return Enumerable.Range(0, 2 * CHANNELS).Select(n =>
            {
                var (real, imag) = Sample(n / CHANNELS, n % CHANNELS);
                return new DsNoiseDataStructure
                {
                    PadAntenna = $"A0VIN{n % CHANNELS}", Index = n % CHANNELS, Real = real, Image = imag,
                    Magnitude = Math.Sqrt(real * real + imag * imag), Iteration = n / CHANNELS
                };
            }).ToArray();
        }

        internal static double[] Row(string reportFile, string label)
        {
            // Single throws unless exactly one line has the label; empty fields, such as one left
            // by a trailing comma, are dropped.
            string row = File.ReadAllLines(reportFile).Single(l => l.StartsWith(label + ","));
            return row.Split(',').Skip(1).Where(v => v.Length > 0).Select(double.Parse).ToArray();
        }

        private static SLEETErrorCodes Run(string report, string dataFile, double chMax, double clMax, double clDiff)
        {
            var calculation = new DsModeCalculation
            {
                DsNoiseSpecMaxPerChannel = chMax,
                DsNoiseSpecMaxPerCluster = clMax,
                DsNoiseSpecDiffBetweenCluster = clDiff
            };
            // An empty path means no file, so the samples and counts are set here; otherwise the
            // calculation takes them from the file.
            if (dataFile == "")
            {
                calculation.DsNoiseData = Data();
                calculation.NumberOfDevices = 1;
                calculation.NumberOfIterations = 2;
            }
            return calculation.RunDsNoiseCalculation(report, dataFile);
        }

        [Fact]
        public void RunDsNoiseCalculation_AppliesTheThreeSpecs_AndKeepsTheFirstDefect()
        {
            string report = Path.GetTempFileName();

            Assert.Equal(SLEETErrorCodes.SUCCESS, Run(report, "", 30, 40, 50));
            // Channel 0 peaks at 10 in iteration 1 and every other channel at 5 in iteration 0;
            // the cluster row stays 5, which fits clusters of eight measured by the modulus of
            // their mean, (3,4).
            Assert.Equal(new double[] { 10 }.Concat(Enumerable.Repeat(5.0, CHANNELS - 1)), Row(report, "MaxNoisePerChannel"));
            Assert.Equal(Enumerable.Repeat(5.0, 6), Row(report, "MaxNoisePerCluster"));
            // Iteration 1: cluster 0's mean is (0.75,1), 1.25 from each of the other five; 15 pairs of clusters in all.
            Assert.Equal(Enumerable.Repeat(1.25, 5).Concat(Enumerable.Repeat(0.0, 10)), Row(report, "DistanceBetweenCluster"));

            Assert.Equal(SLEETErrorCodes.DS_NOISE_CLUSTER_TEST_FAILED, Run(report, "", 30, 4, 50));
            Assert.Equal(SLEETErrorCodes.DS_NOISE_DISTANCENCE_BETWEEN_CLUSTER_TEST_FAILED, Run(report, "", 30, 40, 1));
            // In the two runs before this one, just one spec fails (5 > 4, then 1.25 > 1); here
            // all three fail, and the channel code is the one expected.
            Assert.Equal(SLEETErrorCodes.CHANNEL_DS_NOISE_TEST_FAILED, Run(report, "", 6, 4, 1));
        }

        [Fact]
        public void RunDsNoiseCalculation_WithADataFile_AnalysesTheSavedRawData()
        {
            string report = Path.GetTempFileName();
            string rawData = Path.GetTempFileName();
            // The rows carry no magnitude, so the expected 10 for channel 0 must be worked out
            // again from real and imag.
            File.WriteAllLines(rawData, new[] { "NumberOfDevices, 1", "Pad Antenna,Index,real,imag,Iteration,Ayalon#" }
                .Concat(Data().Select(d => $"{d.PadAntenna},{d.Index},{d.Real},{d.Image},{d.Iteration},0")));

            Assert.Equal(SLEETErrorCodes.SUCCESS, Run(report, rawData, 30, 40, 50));
            Assert.Equal(new double[] { 10 }.Concat(Enumerable.Repeat(5.0, CHANNELS - 1)), Row(report, "MaxNoisePerChannel"));
            Assert.Equal(Enumerable.Repeat(1.25, 5).Concat(Enumerable.Repeat(0.0, 10)), Row(report, "DistanceBetweenCluster"));

            Assert.Equal(SLEETErrorCodes.CHANNEL_DS_NOISE_TEST_FAILED, Run(report, rawData, 6, 40, 50));
        }
    }
}
