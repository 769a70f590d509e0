/*
 * Pins what Descriptive reports after Analyze: mean, quartiles, sample standard deviation,
 * percentiles and geometric mean, on a small set checked by hand, on one value and on none, and on
 * long runs of tiny or huge values.
 */
using System.Linq;
using SLEET.DsNoiseTool.DsNoiseTest;
using Xunit;

namespace SLEET.DsNoiseTool.Tests
{
    public class DescriptiveTests
    {
        [Fact]
        public void Analyze_GivesMeanQuartilesStdDevAndPercentiles()
        {
            // Sorted, the values are 2,4,4,5,10, and the expected results fit interpolation at
            // rank p/100·(n−1): the 90th percentile lies at rank 3.6, so 5+0.6·5=8.
            var descriptive = new Descriptive(new double[] { 10, 4, 2, 5, 4 });
            descriptive.Analyze();
            DescriptiveResult result = descriptive.Result;

            Assert.Equal(5, result.Mean, 9);
            Assert.Equal(4, result.Median, 9);
            Assert.Equal(4, result.FirstQuartile, 9);
            Assert.Equal(5, result.ThirdQuartile, 9);
            // The squared deviations from 5 sum to 36, and 36/4=9 gives 3, so the divisor is n−1.
            Assert.Equal(3, result.StdDev, 9);
            Assert.Equal(8, result.Percentile(90), 9);
            Assert.Equal(2.8, result.Percentile(10), 9);
            Assert.Equal(10, result.Percentile(100), 9);
        }

        [Fact]
        public void Analyze_OneValueIsItsOwnQuartilesAndNoValuesGiveNaN()
        {
            var one = new Descriptive(new double[] { 7 });
            one.Analyze();
            Assert.Equal(7, one.Result.Median);
            Assert.Equal(7, one.Result.FirstQuartile);
            Assert.Equal(7, one.Result.Percentile(100));

            var none = new Descriptive(new double[0]);
            none.Analyze();
            Assert.True(double.IsNaN(none.Result.Median));
        }

        [Fact]
        public void Analyze_GeometricMeanOfManySmallOrLargeValues()
        {
            // A product of 100 such values, 1e-500 or 1e500, is out of double range, so a root of
            // the plain product can't meet these; the negative run also wants a positive result.
            var small = new Descriptive(Enumerable.Repeat(1e-5, 100).ToArray());
            small.Analyze();
            Assert.Equal(1e-5, small.Result.GeometricMean, 12);

            var large = new Descriptive(Enumerable.Repeat(-1e5, 100).ToArray());
            large.Analyze();
            Assert.Equal(1e5, large.Result.GeometricMean, 6);
        }
    }
}
