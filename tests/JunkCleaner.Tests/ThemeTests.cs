/*
 * Checks that Theme splits a byte count into a number and a unit, joined by one space in
 * FormatSize.
 */
using Xunit;

namespace Welraro.JunkCleaner.Tests
{
    public sealed class ThemeTests
    {
        /// <summary>
        /// In 1024 steps: 15872 gives 15.5 KB, 1048575 rounds up to 1.00 MB, and 2^50 bytes stays
        /// 1024 TB.
        /// </summary>
        [Theory]
        [InlineData(0L, "0", "B")]
        [InlineData(1023L, "1023", "B")]
        [InlineData(1024L, "1.00", "KB")]
        [InlineData(15872L, "15.5", "KB")]
        [InlineData(1048575L, "1.00", "MB")]
        [InlineData(1610612736L, "1.50", "GB")]
        [InlineData(1099511627776L, "1.00", "TB")]
        [InlineData(1125899906842624L, "1024", "TB")]
        public void FormatSizeSplitsIntoNumberAndUnit(long bytes, string number, string unit)
        {
            Assert.Equal(number, Theme.FormatSizeNumber(bytes));
            Assert.Equal(unit, Theme.SizeUnit(bytes));
            Assert.Equal(number + " " + unit, Theme.FormatSize(bytes));
        }
    }
}
