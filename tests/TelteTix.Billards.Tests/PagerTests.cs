using System.Collections.Generic;
using TelteTix.Billards.PC.ViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    public class PagerTests
    {
        [Fact]
        public void EverySetOfPageIndexLoadsThePage()
        {
            var pages = new List<object>();
            var pager = new BaseMultiPagerVModel(pages.Add);
            pager.PageIndex = 0;
            pager.PageIndex = 0;
            pager.PageDataCount = 40;
            Assert.Equal(2, pages.Count);
        }
    }
}
