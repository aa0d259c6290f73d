using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient;
using Garveno.ProductionClient.ApiResultErrorFormaters;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Utility;
using Xunit;

namespace Garveno.Tests.ProductionClient
{
    public class BarcodeAndErrorTests
    {
        [Theory]
        [InlineData(" T01#MK0001 ", "MK0001", "T01")]
        [InlineData("MK0001", "MK0001", null)]
        [InlineData("#MK0001", "MK0001", null)]
        [InlineData("T01#", null, "T01")]
        [InlineData("  ", null, null)]
        public void BarcodeSplitsIntoPrefixAndCode(string barcode, string code, string prefix)
        {
            Assert.Equal(code, BarcodeHelper.ParseBarcodeWithPrefix(barcode, out var parsedPrefix));
            Assert.Equal(prefix, parsedPrefix);
        }

        [Fact]
        public void ScannerPortThatNeverOpenedClosesQuietly()
        {
            var input = new SerialInputBuffer("/dev/garveno-no-such-port");
            Assert.ThrowsAny<System.Exception>(() => input.Open());
            input.Close();
            input.Dispose();
            Assert.False(input.IsOpen);
        }

        [Fact]
        public void ScannerStatusReachesEveryHandler()
        {
            var input = new SerialInputBuffer("/dev/garveno-no-such-port");
            using (var reached = new System.Threading.CountdownEvent(2))
            {
                input.StatusChanged += (s, e) => reached.Signal();
                input.StatusChanged += (s, e) => reached.Signal();
                input.IsOpen = true;
                Assert.True(reached.Wait(5000));
            }
        }

        [Fact]
        public void MaterialShortageIsFormattedAndShownAsWarning()
        {
            ApiResult.ErrorFormaters.Add(new NotEnoughMaterialsErrorFormater());
            ApiResult.ErrorFormaters.Add(new PreviousProcedureNotReportedErrorFormater());
            try
            {
                var result = new ApiResult(false, "Not enough") { ErrorCode = "notenoughmaterials" };
                result.Errors = new[] { new MemberError("M-01", "3") };
                var ex = Assert.Throws<ApiException>(() => result.ThrowIfError());
                Assert.Equal("Shortage Materials:" + System.Environment.NewLine + "M-01: 3", ex.Message);
                Assert.Equal(MessageLevel.Warning, ErrorCodes.GetErrorLevel(ex.ErrorCode));
                Assert.Equal(MessageLevel.Error, ErrorCodes.GetErrorLevel("Other"));
            }
            finally
            {
                ApiResult.ErrorFormaters.Clear();
            }
        }
    }
}
