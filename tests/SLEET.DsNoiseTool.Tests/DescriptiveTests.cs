using SLEET.DsNoiseTool.DsNoiseTest;
using Xunit;

namespace SLEET.DsNoiseTool.Tests
{
    public class DescriptiveTests
    {
        [Fact]
        public void Analyze_GivesMeanQuartilesStdDevAndPercentiles()
        {
            var descriptive = new Descriptive(new double[] { 10, 4, 2, 5, 4 });
            descriptive.Analyze();
            DescriptiveResult result = descriptive.Result;

            Assert.Equal(5, result.Mean, 9);
            Assert.Equal(4, result.Median, 9);
            Assert.Equal(4, result.FirstQuartile, 9);
            Assert.Equal(5, result.ThirdQuartile, 9);
            Assert.Equal(3, result.StdDev, 9);
            Assert.Equal(8, result.Percentile(90), 9);
            Assert.Equal(2.8, result.Percentile(10), 9);
            Assert.Equal(10, result.Percentile(100), 9);
        }
    }
}
