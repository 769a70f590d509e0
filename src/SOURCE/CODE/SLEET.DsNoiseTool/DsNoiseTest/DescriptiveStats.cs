using System;
using System.Collections.Generic;
using System.Linq;

namespace SLEET.DsNoiseTool.DsNoiseTest
{
    /// <summary>
    /// One complex sample for one antenna in one iteration. Magnitude is sqrt(Real² + Image²),
    /// filled in by whoever builds the record.
    /// </summary>
    public class DsNoiseDataStructure
    {
        public string PadAntenna { get; set; }
        public int Index { get; set; }
        public double Real { get; set; }
        public double Image { get; set; }
        public double Magnitude { get; set; }
        public int Iteration { get; set; }
        public int DeviceNumber { get; set; }
    }


    // The descriptive statistics class expects an 'data' vector of observations.
    // It returns all the common descriptive statistics such as count, min, max, range, mean, variance,
    // standard deviation, skewness and kurtosis.
    public class Descriptive
    {
        // Input variable
        private double[] data;
        // 'private', array sorted to be included in result
        private double[] sortedData;

        // Constructor
        public Descriptive() { }
        /// <summary>
        /// The array is kept by reference, not copied. Analyze only reads it.
        /// </summary>
        public Descriptive(double[] dataVariable) { data = dataVariable; }

        // This is the actual calculation algorithm
        public void Analyze()
        {
            // Initialization
            Result.Count = 0;
            // Sum must start at zero because the loop adds into it. The other fields are reset so
            // a second Analyze on the same instance overwrites rather than mixes results.
            Result.Min = Result.Max = Result.Range = Result.Mean = Result.Sum = Result.StdDev = Result.Variance = 0;
            double sum_squared = 0;
            double variance = 0;
            double[] squared_data = new double[data.Length];

            double productAll = 1;
            double sumLogAll = 0;
            double sumReciprocal = 0;

            // Calculation of min, max, total count, sum, sum of squares
            for (int i = 0; i < data.Length; ++i)
            {
                // The first element seeds Min and Max, so no sentinel is needed. With an empty
                // array they stay 0 and Mean becomes 0/0, which is NaN.
                if (i == 0)
                {
                    Result.Min = data[i];
                    Result.Max = data[i];
                    Result.Mean = data[i];
                    Result.Range = 0;
                }
                else
                {
                    if (data[i] < Result.Min)
                    {
                        Result.Min = data[i];
                    }
                    if (data[i] > Result.Max)
                    {
                        Result.Max = data[i];
                    }
                }
                Result.Sum += data[i];
                squared_data[i] = Math.Pow(data[i], 2);
                sum_squared += squared_data[i];
                // Signs only: the magnitudes go into a sum of logs, which doesn't underflow or overflow
                productAll *= data[i] < 0 ? -1 : 1;
                // Math.Log(0) is negative infinity, so a single zero sample drives GeometricMean
                // to 0. 1/0 is infinity, so HarmonicMean also becomes 0.
                sumLogAll += Math.Log(Math.Abs(data[i]));
                sumReciprocal += 1 / data[i];
            }
            Result.Count = (uint)data.Length;
            double nr = Result.Count;

            Result.Mean = Result.Sum / nr;
            // Math.Pow of -1 with a fractional exponent gives NaN, so an odd count of negatives
            // among two or more values yields NaN. Example {2, 8}: exp(ln 16 / 2) = 4.
            Result.GeometricMean = Math.Pow(productAll, 1 / nr) * Math.Exp(sumLogAll / nr);
            // Example {1, 2, 4}: the reciprocals sum to 1.75, 1.75 / 3 = 0.583, so HarmonicMean is
            // about 1.714.
            Result.HarmonicMean = 1 / (sumReciprocal / nr);
            Result.Range = Result.Max - Result.Min;

            //Calculation of Standard deviation
            double sumOfError = 0;
            double sumOfErrorSquared = 0;
            double sumOfError3 = 0;
            double sumOfError4 = 0;

            // For Standard Deviation
            for (int i = 0; i < data.Length; ++i)
            {
                double error = data[i] - Result.Mean;
                double errorSquared = error * error;
                double error3 = errorSquared * error;
                double error4 = error3 * error;

                sumOfError += Math.Abs(error);
                sumOfErrorSquared += errorSquared;
                sumOfError3 += error3;
                sumOfError4 += error4;
            }
            // For MAE sum of absolute error
            Result.SumOfError = sumOfError;
            //For variance sum of squared error
            Result.SumOfErrorSquare = sumOfErrorSquared;

            //Calculation of variance s2 unbiased variance
            variance = sumOfErrorSquared;
            // Sample variance divides by n - 1, so a single value gives 0/0 = NaN. Example {2, 4,
            // 6}: mean 4, squared errors sum to 8, variance 4, StdDev 2.
            Result.Variance = variance / ((double)Result.Count - 1);
            Result.StdDev = Math.Sqrt(Result.Variance);


            //Calculation of Skewness (3rd moment divided by cubed standard deviation)
            double sum_Skewness = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sum_Skewness += Math.Pow((data[i] - Result.Mean) / Result.StdDev, 3);
            }
            // Divides by n - 2, so fewer than three values gives an infinite or NaN skewness.
            Result.Skewness = (nr / (nr - 1) / (nr - 2)) * sum_Skewness;
            //Calculation of Kurtosis  (4rth moment divided by hypercubed standard deviation)
            double variance2 = Math.Pow(variance, 2);
            // Squares the raw sum of squared errors rather than Variance. The (n-2)(n-3) divisor
            // needs at least four values for a finite result.
            Result.Kurtosis = ((nr + 1) * nr * (nr - 1) / ((nr - 2) * (nr - 3))) * (sumOfError4 / (variance2)) - 3 * (Math.Pow((nr - 1), 2) / ((nr - 2) * (nr - 3)));

            //Calculation of quartile and percentile
            sortedData = new double[data.Length];
            // Sorting a copy keeps the caller's array in its original order.
            data.CopyTo(sortedData, 0);
            Array.Sort(sortedData);

            // Result gets its own sorted copy so Result.Percentile keeps working independently of
            // this instance.
            Result.sortedData = new double[data.Length];
            sortedData.CopyTo(Result.sortedData, 0);

            Result.FirstQuartile = percentile(sortedData, 25);
            Result.ThirdQuartile = percentile(sortedData, 75);
            Result.Median = percentile(sortedData, 50);//50th percentile is the Median

            Result.IQR = percentile(sortedData, 75) - percentile(sortedData, 25); // Inter Quartile Range is calculated as third quartile - first quartile
        }
        public DescriptiveResult Result = new DescriptiveResult();

        /// <summary>
        /// Expects ascending-sorted input and p in percent, 0 to 100. Fewer than two values returns
        /// the single value or NaN.
        /// </summary>
        internal static double percentile(double[] sortedData, double p)
        {
            // algorithm credit = 'http://cnx.org/content/m10805/latest/'
            if (sortedData.Length < 2)
                return sortedData.Length == 1 ? sortedData[0] : double.NaN;
            // At p = 100, n equals the length, so sortedData[floor(n)] would index one past the
            // end.
            if (p >= 100.0d)
                return sortedData[sortedData.Length - 1];

            // position only chooses the branch. The interpolation uses n, the 1-based rank
            // (p/100)(N-1)+1. Example N = 5, p = 25: n = 2, part 0, returns sortedData[1].
            double position = (sortedData.Length + 1) * p / 100.0;
            double leftNumber = 0.0d, rightNumber = 0.0d;

            double n = (p / 100.0d) * (sortedData.Length - 1) + 1;

            if (position >= 1)
            {
                leftNumber = sortedData[(int)Math.Floor(n) - 1];
                rightNumber = sortedData[(int)Math.Floor(n)];
            }
            else
            {
                leftNumber = sortedData[0]; // first data
                rightNumber = sortedData[1]; // first data
            }

            // Equal neighbours return early. Interpolating would give the same value.
            if (leftNumber == rightNumber)
                return leftNumber;
            else
            {
                double part = n - Math.Floor(n);
                return leftNumber + part * (rightNumber - leftNumber);
            }
        }
    }

    public class DescriptiveResult
    {
        public uint Count;
        public double Sum;
        public double Mean;
        public double GeometricMean;
        public double HarmonicMean;
        public double Min;
        public double Max;
        public double Range;
        public double Variance;
        public double StdDev;
        public double Skewness;
        public double Kurtosis;
        public double IQR;
        // Percentile and other order statistics
        public double Median;
        public double FirstQuartile;
        public double ThirdQuartile;
        internal double[] sortedData;
        internal double SumOfError;
        internal double SumOfErrorSquare;

        /// <summary>
        /// Only valid after Analyze has filled sortedData. Before that the array is null.
        /// </summary>
        public double Percentile(double percent)
        {
            return Descriptive.percentile(this.sortedData, percent);
        }
    }
}
