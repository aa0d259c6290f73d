using Garveno.DesktopAssistant.Utility;
using Xunit;

namespace Garveno.Tests.DesktopAssistant
{
    public class UnitConverterTests
    {
        [Theory]
        [InlineData("2in", 2f)]
        [InlineData("254mm", 10f)]
        [InlineData("5.08CM", 2f)]
        [InlineData("48px", 0.5f)]
        [InlineData(" 192 ", 2f)]
        public void LengthsAreReadInInches(string length, float inches)
        {
            Assert.Equal(inches, UnitConverter.ToInch(length).Value, 3);
        }

        [Fact]
        public void NoLengthGivesNothing()
        {
            Assert.Null(UnitConverter.ToInch("  "));
            Assert.Equal(1.5f, UnitConverter.ToInch("wide", 1.5f));
            Assert.False(UnitConverter.TryParseGhostscriptLength("wide", 720, out _));
        }
    }
}
