/*
 * Checks that VerifyNumberFormat rewrites "3.5" into the comma decimal form of de-DE and leaves
 * "3,5" as it is.
 */
using System.Globalization;
using Conversions;
using Xunit;

namespace Tests
{
    public class ConversionsTests
    {
        [Fact]
        public void UsDecimalTextIsReadUnderACommaDecimalCulture()
        {
            CultureInfo german = CultureInfo.GetCultureInfo("de-DE");
            Assert.Equal("3,5", StringConversions.VerifyNumberFormat("3.5", german));
            Assert.Equal("3,5", StringConversions.VerifyNumberFormat("3,5", german));
        }
    }
}
