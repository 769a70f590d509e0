/*
 * Turns noise samples taken per iteration (real, imaginary and magnitude for each antenna) into
 * pass/fail results for a noise test. The samples are either set beforehand through the properties
 * or read back from a raw CSV. RunDsNoiseCalculation then finds, over all iterations, each
 * antenna's largest magnitude, each 8-antenna cluster's largest mean-vector length and each
 * cluster pair's largest distance between means. Three dump methods each write one result set as a
 * labelled block to the log file and the console, compare it with its spec limit and fold any
 * failure into one returned error code. The calculation methods fill private arrays that the dump
 * methods read, so the calls must run in the order RunDsNoiseCalculation uses.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using SLEETTools.Common;

namespace SLEET.DsNoiseTool.DsNoiseTest
{
    /// <summary>
    /// This Class reads the Ds Noise Csv files.  It calculates the Max Noise per Antenna, 
    /// Cluster, and Distance between Clusters.  Outputs are a csv file with results and test results against specifications.
    /// </summary>
    public class DsModeCalculation
    {
        private const string FILE_NAME = "Project.ini";
        /// <summary>
        /// One iteration's samples are laid out device after device, so one iteration spans 48 ×
        /// NumberOfDevices entries of DsNoiseData.
        /// </summary>
        private const int NUMBER_OF_ANTENNAS_PER_DEVICE = 48;
        private string _logfileName = "";
        private string _datafileName = "";
        /// <summary>
        /// Cleared by checkLimit when a block holds any F. Once false it stays false for the rest
        /// of the run, so later blocks are no longer checked and the first failure's code is kept.
        /// </summary>
        private bool _testResult = true;

        /// <summary>
        /// Filled by the two calculation methods and read by the dump methods, so they are null
        /// until those calculations have run.
        /// </summary>
        private double[] _maxValuesPerCluster;
        private double[] _maxValuesPerChannel;
        private double[] _maxDistanceBetweenClusters;

        /// <summary>
        /// A cluster is 8 consecutive antenna samples; 48 antennas / 8 gives the 6 clusters per
        /// device declared below.
        /// </summary>
        private const int CLUSTER_SIZE = 8;
        private const int NUMBER_OF_CLUSTERS_PER_DEVICE = 6;
        private const int NUMBER_OF_CSV_FIELDS = 6;

        /// <summary>
        /// Holds SUCCESS until the first failing block sets its own code; later failures don't
        /// overwrite it.
        /// </summary>
        private SLEETErrorCodes _firstDefectCode = SLEETErrorCodes.SUCCESS;

        public int NumberOfDevices { get; set; }
        public int NumberOfIterations { get; set; }
        /// <summary>
        /// Flat array indexed as iteration × (48 × NumberOfDevices) + device × 48 + antenna. The
        /// calculations find samples by this position, not by the Iteration or DeviceNumber fields.
        /// </summary>
        public DsNoiseDataStructure[] DsNoiseData { get; set; }
        public double DsNoiseSpecMaxPerChannel { get; set; }
        public double DsNoiseSpecMaxPerCluster { get; set; }
        public double DsNoiseSpecDiffBetweenCluster { get; set; }
        /// <summary>
        /// Reads and writes the same field as the data file argument of RunDsNoiseCalculation, so
        /// that call replaces any value set here.
        /// </summary>
        public string ResultFileName
        {
            get { return _datafileName; }
            set { _datafileName = value; }
        }

        /// <summary>
        /// Returns SUCCESS or the error code of the first block that exceeded its limit. With an
        /// empty data file name, the caller must already have set DsNoiseData, NumberOfDevices and
        /// NumberOfIterations.
        /// </summary>
        public SLEETErrorCodes RunDsNoiseCalculation(string logfileName, string datafileName)
        {
            _logfileName = logfileName;
            _datafileName = datafileName;
            //A data file given is a saved raw-data csv to analyse again.
            if (!string.IsNullOrEmpty(_datafileName))
            {
                // Reading sets DsNoiseData and NumberOfDevices, and the iteration count is then
                // taken from the last row, so the read must come first.
                ReadCsvDataFile();
                GetNumberOfIterations();
            }
            //This function locates the max noise values by channel and cluster
            MaxNoisePerChannel();
            MaxNoisePerClusterAndDistance();

            //Test Results and dump to output files.
            DumpToFileMaxNoisePerAntenna();
            // The per-antenna dump creates the log file afresh and these two append to it, so the
            // per-antenna block has to be written first.
            DumpToFileMaxNoisePerCluster();
            DumpToFileDistanceBetweenCluster();
            return _firstDefectCode;
        }

        //This function loops through all devices per Iteration, and saves off 
        //the max per antenna.
        private void MaxNoisePerChannel()
        {
            double[] tempArray = new double[DsNoiseData.Length];
            // Maxima start at zero. Magnitudes are square roots and never negative, so each slot
            // ends up holding the true largest value.
            double[] tempMaxArray = new double[NUMBER_OF_ANTENNAS_PER_DEVICE * NumberOfDevices];
            int antennasPerIteration = NUMBER_OF_ANTENNAS_PER_DEVICE * NumberOfDevices;

            //Pull out of array of structures to perform calculation.
            for (int i = 0; i < DsNoiseData.Length; i++)
            {
                tempArray[i] = DsNoiseData[i].Magnitude;
            }

            // For each antenna slot k, compares that slot across every iteration; with 2 devices
            // antennasPerIteration is 96, so slot 5 is read at 5, 101, 197 and so on.
            for (int j = 0; j < NumberOfIterations; j++)
            {
                for (int k = 0; k < (NUMBER_OF_ANTENNAS_PER_DEVICE * NumberOfDevices); k++)
                {
                    if (tempArray[k + j * antennasPerIteration] > tempMaxArray[k])
                    {
                        tempMaxArray[k] = tempArray[k + j * antennasPerIteration];
                    }
                }
            }
            _maxValuesPerChannel = tempMaxArray;
        }

        //This function calculates the max distance for each Ayalon per each
        //iteration/
        private void MaxNoisePerClusterAndDistance()
        {
            double[] tempArrayReal = new double[DsNoiseData.Length];

            double[] tempArrayImage = new double[DsNoiseData.Length];

            // One entry per cluster across all devices, indexed device × 6 + cluster. meanReal and
            // meanImage are overwritten each iteration, while maxCluster keeps its largest value
            // across iterations.
            double[] meanReal = new double[NUMBER_OF_CLUSTERS_PER_DEVICE * NumberOfDevices];
            double[] meanImage = new double[NUMBER_OF_CLUSTERS_PER_DEVICE * NumberOfDevices];
            double[] maxCluster = new double[NUMBER_OF_CLUSTERS_PER_DEVICE * NumberOfDevices];

            // With 2 devices there are 12 clusters, so distBetweenCluster below holds 12 × 11 / 2
            // = 66 pairs.
            int totalNumberOfClusters = NUMBER_OF_CLUSTERS_PER_DEVICE * NumberOfDevices;
            int antennasPerIteration = NUMBER_OF_ANTENNAS_PER_DEVICE * NumberOfDevices;

            // An array that holds each cluster's difference in distance.  
            // Size is (totalNumberOfClusters! / distinctCombos!(2) 
            double[] distBetweenCluster = new double[(totalNumberOfClusters * (totalNumberOfClusters - 1)) / 2];
            
            //Pull out of array of structures to perform calculation.
            for (int i = 0; i < DsNoiseData.Length; i++)
            {
                tempArrayReal[i] = DsNoiseData[i].Real;
                tempArrayImage[i] = DsNoiseData[i].Image;
            }

            for (int iterationIndex = 0; iterationIndex < NumberOfIterations; iterationIndex++)
            {
                int cluster = 0;
                int meanArray = 0;
                int channelStart = 0;
                // Steps through the iteration 8 antennas at a time, so cluster numbers run from 0
                // to 6 × NumberOfDevices − 1 and match meanArray.
                while (channelStart < NUMBER_OF_ANTENNAS_PER_DEVICE * NumberOfDevices)
                {
                    //Split the iteration into their own clusters to calc avg_i avg_q
                    double[] valuesReal = tempArrayReal.Skip(channelStart + (iterationIndex * antennasPerIteration)).Take(CLUSTER_SIZE).ToArray();
                    // Skip/Take pulls the 8 samples that start at channelStart inside this
                    // iteration's block of the flat array.
                    double[] valuesImage = tempArrayImage.Skip(channelStart + (iterationIndex * antennasPerIteration)).Take(CLUSTER_SIZE).ToArray();

                    // Use the existing Descriptive class in order to calculate the means for each i/q
                    Descriptive descriptiveStatReal = new Descriptive(valuesReal);
                    Descriptive descriptiveStatImage = new Descriptive(valuesImage);

                    // Only Result.Mean is used from each analysis, which is the sum of the 8
                    // values divided by 8.
                    descriptiveStatReal.Analyze();
                    descriptiveStatImage.Analyze();

                    double meanReal1 = descriptiveStatReal.Result.Mean;
                    double meanImage1 = descriptiveStatImage.Result.Mean;

                    meanReal[meanArray] = meanReal1;
                    meanImage[meanArray] = meanImage1;
                    meanArray++;

                    // By the end of this if statement: maxCluster[X] will hold the largest value 
                    // obtained for cluster X through all the iterations.
                    double maxValue = Math.Sqrt(Math.Pow(meanReal1, 2) + Math.Pow(meanImage1, 2));
                    // The length of the mean vector is what gets compared; for example, means of 3
                    // and 4 give 5.
                    if (maxValue > maxCluster[cluster])
                    {
                        maxCluster[cluster] = maxValue;
                    }
                    cluster++;
                    channelStart += CLUSTER_SIZE;

                }
                // Dist is an index
                int dist = 0;
                int j = 0;

                // Calculate the distance between each two clusters
                for (int i = 0; i < totalNumberOfClusters; i++)
                {
                    // Pairs each cluster i with every later cluster j + 1, in the order (0,1),
                    // (0,2) … (0,n−1), (1,2) and so on. dist counts through these pairs, so a slot
                    // holds the same pair in every iteration, and the label loop in
                    // DumpToFileDistanceBetweenCluster walks the pairs in the same order.
                    j = i;
                    while (j < totalNumberOfClusters - 1)
                    {
                        // Euclidean distance between the two clusters' mean points in the
                        // real/imaginary plane.
                        double distanceCalc = Math.Sqrt(Math.Pow((meanReal[i] - meanReal[j + 1]), 2) + Math.Pow((meanImage[i] - meanImage[j + 1]), 2));
                        if (distanceCalc > distBetweenCluster[dist])
                        {
                            // Save the max distance between 2 differant clusters over all the iterations.
                            distBetweenCluster[dist] = distanceCalc;
                        }
                        dist++;
                        j++;
                    }
                }
            }

            _maxDistanceBetweenClusters = distBetweenCluster;
            _maxValuesPerCluster = maxCluster;
        }

        //This function reads in the csv files 
        private void ReadCsvDataFile()
        {
            //PadAntenna[0] Index[1] real[2] imag[3] NumberOfIterations[4] DeviceNum[5]
            string[] rows = File.ReadAllLines(_datafileName);

            // The first two rows are a device-count row and a column header, so the data array is
            // two entries shorter than the file; the file must have at least two rows.
            DsNoiseDataStructure[] dsData = new DsNoiseDataStructure[rows.Length - 2];

            for (int i = 0; i < rows.Length; i++)
            {
                string[] parts = rows[i].Split(new char[] { ',' });
                if (i == 0)
                {
                    // Row 0 holds a label and then the device count, as the test writes it; the
                    // integer parse accepts the space after the comma.
                    NumberOfDevices = Convert.ToInt32(parts[1]);
                }
                //Skip first two rows of Csv File
                if (i > 1)
                {
                    dsData[i - 2] = new DsNoiseDataStructure();
                    dsData[i - 2].PadAntenna = parts[0];
                    // Columns are pad name, antenna index, real, imaginary, iteration and device.
                    // Magnitude isn't stored in the file, so it is recomputed from real and
                    // imaginary.
                    dsData[i - 2].Index = Convert.ToInt32(parts[1]);
                    dsData[i - 2].Real = Convert.ToDouble(parts[2]);
                    dsData[i - 2].Image = Convert.ToDouble(parts[3]);
                    dsData[i - 2].Magnitude = Math.Sqrt(Math.Pow(Convert.ToDouble(parts[2]), 2) + Math.Pow(Convert.ToDouble(parts[3]), 2));
                    dsData[i - 2].Iteration = Convert.ToInt32(parts[4]);
                    dsData[i - 2].DeviceNumber = Convert.ToInt32(parts[5]);
                }
            }
            DsNoiseData = dsData;
        }

        private void GetNumberOfIterations()
        {
            // Assumes the rows were written in iteration order, so the last row carries the
            // highest iteration; a last iteration of 4 gives a count of 5.
            int length = DsNoiseData.Length - 1;
            NumberOfIterations = DsNoiseData[length].Iteration + 1; //Iterations are 0-based
        }

        private void DumpToFileMaxNoisePerAntenna()
        {
            
            // Creating the StreamWriter this way truncates or creates the log file, so each run
            // starts it fresh.
            StreamWriter file = new StreamWriter(_logfileName);
            StringBuilder testResults = new StringBuilder();
            StringBuilder valueList = new StringBuilder();
            StringBuilder labelList = new StringBuilder();
            StringBuilder specValue = new StringBuilder();

            // Each block is four rows built side by side: labels, values, spec limit and P/F for
            // each entry. The last three start with a row title, and the label row starts with a
            // comma so its first cell stays empty and the columns line up.
            valueList.Append("MaxNoisePerChannel,");
            specValue.Append("SpecMaxNoise,");
            testResults.Append("TestResults,");

            for (int i = 0; i < NumberOfDevices; i++)
            {
                for (int j = 0; j < NUMBER_OF_ANTENNAS_PER_DEVICE; j++)
                {
                    // Labels name each antenna by its device position i in this run and antenna j;
                    // A1P7 is device 1, antenna 7, read from index 7 + 1 × 48 = 55.
                    labelList.Append(",A" + i.ToString() + "P" + j.ToString());
                    valueList.Append(_maxValuesPerChannel[j + i * NUMBER_OF_ANTENNAS_PER_DEVICE].ToString() + ",");
                    specValue.Append(this.DsNoiseSpecMaxPerChannel.ToString() + ",");
                }
            }
            foreach (double value in _maxValuesPerChannel)
            {
                // An entry fails only when it is strictly above the limit, so a value equal to the
                // limit passes.
                testResults.Append(value > DsNoiseSpecMaxPerChannel ? "F," : "P,");
            }

            if (_testResult)
            {
                // checkLimit runs only while no earlier block has failed.
                checkLimit(testResults);
            }

            // Sets the channel failure code only if this check failed and no earlier block has
            // already set a code.
            _firstDefectCode = (!_testResult) ? ((_firstDefectCode != SLEETErrorCodes.SUCCESS) ? _firstDefectCode : SLEETErrorCodes.CHANNEL_DS_NOISE_TEST_FAILED) : _firstDefectCode;

            try
            {
                file.WriteLine(labelList.ToString());
                System.Console.WriteLine(labelList.ToString());
                file.WriteLine(valueList.ToString());
                System.Console.WriteLine(valueList.ToString());
                file.WriteLine(specValue.ToString());
                System.Console.WriteLine(specValue.ToString());
                file.WriteLine(testResults.ToString());
                System.Console.WriteLine(testResults.ToString());
                // A row with a single comma separates this block from the next one appended to the
                // same file.
                file.WriteLine(",");
                System.Console.WriteLine(",");
                file.Close();
            }
            catch (Exception)
            {
                throw;
            }

        }

        private void DumpToFileDistanceBetweenCluster()
        {
            StreamWriter file = File.AppendText(_logfileName);
            StringBuilder testResults = new StringBuilder();
            StringBuilder valueList = new StringBuilder();
            StringBuilder labelList = new StringBuilder();
            StringBuilder specValue = new StringBuilder();

            // Number of clusters; the inner loop stops one short because the second cluster of
            // each pair is j + 1.
            int lastElement = this.NumberOfDevices * NUMBER_OF_CLUSTERS_PER_DEVICE;

            valueList.Append("DistanceBetweenCluster,");
            specValue.Append("SpecDistanceBetweenCluster,");
            testResults.Append("TestResults,");

            for (int i = 0; i < NUMBER_OF_CLUSTERS_PER_DEVICE * NumberOfDevices; i++)
            {
                for (int j = i; j < (lastElement - 1); j++)
                {
                    // Turns flat cluster numbers back into device and cluster; flat cluster 7 is
                    // device 1, cluster 1, so the pair (0,7) is labelled A0C0_A1C1.
                    int clusterIndex1 = i % NUMBER_OF_CLUSTERS_PER_DEVICE;
                    int deviceNum1 = i / NUMBER_OF_CLUSTERS_PER_DEVICE;

                    int clusterIndex2 = (j + 1) % NUMBER_OF_CLUSTERS_PER_DEVICE;
                    int deviceNum2 = (j + 1) / NUMBER_OF_CLUSTERS_PER_DEVICE;

                    labelList.Append(",A" + deviceNum1.ToString() + "C" + clusterIndex1.ToString() + "_A" + deviceNum2.ToString() + "C" + clusterIndex2.ToString());
                }
            }

            // The values come from the array filled in pair order, so they line up with the labels
            // above.
            for (int i = 0; i < _maxDistanceBetweenClusters.Length; i++)
            {
                valueList.Append(_maxDistanceBetweenClusters[i].ToString() + ",");
                specValue.Append(DsNoiseSpecDiffBetweenCluster.ToString() + ",");
            }

            foreach (double value in _maxDistanceBetweenClusters)
            {
                testResults.Append(value > DsNoiseSpecDiffBetweenCluster ? "F," : "P,");
            }

            if (_testResult)
            {
                checkLimit(testResults);
            }

            // Keeps an earlier block's code; otherwise records the between-cluster failure.
            _firstDefectCode = (!_testResult) ? ((_firstDefectCode != SLEETErrorCodes.SUCCESS) ? _firstDefectCode : SLEETErrorCodes.DS_NOISE_DISTANCENCE_BETWEEN_CLUSTER_TEST_FAILED) : _firstDefectCode;

            try
            {
                file.WriteLine(labelList.ToString());
                System.Console.WriteLine(labelList.ToString());
                file.WriteLine(valueList.ToString());
                System.Console.WriteLine(valueList.ToString());
                file.WriteLine(specValue.ToString());
                System.Console.WriteLine(specValue.ToString());
                file.WriteLine(testResults.ToString());
                System.Console.WriteLine(testResults.ToString());
                file.WriteLine(",");
                System.Console.WriteLine(",");
                file.Close();
            }
            catch (Exception)
            {
                throw;
            }


        }

        /// <summary>
        /// Written second, between the per-antenna and distance blocks; label A{device}C{cluster}
        /// lines up with _maxValuesPerCluster at index cluster + device × 6.
        /// </summary>
        private void DumpToFileMaxNoisePerCluster()
        {
            StreamWriter file = System.IO.File.AppendText(_logfileName);
            StringBuilder testResults = new StringBuilder();
            StringBuilder valueList = new StringBuilder();
            StringBuilder labelList = new StringBuilder();
            StringBuilder specValue = new StringBuilder();

            valueList.Append("MaxNoisePerCluster,");
            specValue.Append("SpecMaxNoisePerCluster,");
            testResults.Append("TestResults,");

            for (int i = 0; i < NumberOfDevices; i++)
            {
                for (int j = 0; j < NUMBER_OF_CLUSTERS_PER_DEVICE; j++)
                {
                    labelList.Append(",A" + i.ToString() + "C" + j.ToString());
                    valueList.Append(_maxValuesPerCluster[j + i * NUMBER_OF_CLUSTERS_PER_DEVICE].ToString() + ",");
                    specValue.Append(this.DsNoiseSpecMaxPerCluster.ToString() + ",");
                }
            }
            foreach (double value in _maxValuesPerCluster)
            {
                testResults.Append(value > DsNoiseSpecMaxPerCluster ? "F," : "P,");
            }

            if (_testResult)
            {
                checkLimit(testResults);
            }

            _firstDefectCode = (!_testResult) ? ((_firstDefectCode != SLEETErrorCodes.SUCCESS) ? _firstDefectCode : SLEETErrorCodes.DS_NOISE_CLUSTER_TEST_FAILED) : _firstDefectCode;

            try
            {
                file.WriteLine(labelList.ToString());
                System.Console.WriteLine(labelList.ToString());
                file.WriteLine(valueList.ToString());
                System.Console.WriteLine(valueList.ToString());
                file.WriteLine(specValue.ToString());
                System.Console.WriteLine(specValue.ToString());
                file.WriteLine(testResults.ToString());
                System.Console.WriteLine(testResults.ToString());
                file.WriteLine(",");
                System.Console.WriteLine(",");
                file.Close();
            }
            catch (Exception)
            {
                throw;
            }


        }

        /// <summary>
        /// Looks for an exact F token after splitting on commas, so neither the TestResults title
        /// nor the empty trailing field counts as a failure.
        /// </summary>
        private void checkLimit(StringBuilder stringToCheck)
        {
            _testResult = !stringToCheck.ToString().Split(new char[] { ',' }).Contains("F");
        }
                
        //Read the Test Limits from project ini file
        private void ReadTestLimits()
        {
            string path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            string p = "";
            string[] Spath = path.Split(new char[] { '\\' });
            for (int k = 0; k < (Spath.Length - 2); k++)
            {
                p = p + Spath[k] + "\\";
            }
            p = p + @"INI Files\" + FILE_NAME;

            try
            {
                string[] file = File.ReadAllLines(p);
                int row1 = Array.FindIndex(file, row => row.Contains("DsNoiseSpecMaxPerChannel"));
                int row2 = Array.FindIndex(file, row => row.Contains("DsNoiseSpecMaxPerCluster"));
                int row3 = Array.FindIndex(file, row => row.Contains("DsNoiseSpecDiffBetweenCluster"));

                string[] temp1 = file[row1].Split(new char[] { '=' });
                string[] temp2 = file[row2].Split(new char[] { '=' });
                string[] temp3 = file[row3].Split(new char[] { '=' });

                this.DsNoiseSpecMaxPerChannel = Convert.ToDouble(temp1[1]);
                this.DsNoiseSpecMaxPerCluster = Convert.ToDouble(temp2[1]);
                this.DsNoiseSpecDiffBetweenCluster = Convert.ToDouble(temp3[1]);
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
