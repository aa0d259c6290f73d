using System.Linq;
using Garveno.Client.Models;
using Xunit;

namespace Garveno.Tests.Library
{
    public class DataPageTests
    {
        [Fact]
        public void BuildTakesThePageAndCountsPages()
        {
            var page = DataPage.Build(Enumerable.Range(1, 45), 20, 2);
            Assert.Equal(new[] { 41, 42, 43, 44, 45 }, page.Rows);
            Assert.Equal((45, 3, 5), (page.TotalRecords.Value, page.PageCount.Value, page.CurrentPageRecords));
            Assert.Equal(0, DataPage.Build(Enumerable.Range(1, 5), 20, -1).PageIndex);
            Assert.Equal(40, ApiResult.PackDataPage(Enumerable.Range(1, 40), 20, 0).Value.TotalRecords);
        }

        [Fact]
        public void BuildNoCountEstimatesTheTotal()
        {
            var full = DataPage.BuildNoCount(Enumerable.Range(1, 100), 20, 3);
            Assert.True(full.NoTotal);
            Assert.Equal((100, 5), (full.TotalRecords.Value, full.PageCount.Value));
            // a short page is the last one: its rows count
            Assert.Equal(67, DataPage.BuildNoCount(Enumerable.Range(1, 67), 20, 3).TotalRecords);
            var first = DataPage.BuildNoCount(Enumerable.Range(1, 5), 20, 0);
            Assert.Equal((5, 1), (first.TotalRecords.Value, first.PageCount.Value));
        }
    }
}
