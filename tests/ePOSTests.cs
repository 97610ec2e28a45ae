using IXVOTEC.IXVOTEC;
using Xunit;

namespace IXVOTEC.Tests
{
    public class ePOSTests
    {
        [Fact]
        public void SaleWithoutAmountIsRefused()
        {
            var pos = new ePOS();
            pos.SetVariable(1, "INV001");
            pos.SetVariable(2, "");
            pos.SetVariable(44, "0");

            Assert.False(pos.PAX_Sale());
            Assert.Equal("Transaction Amount Missing", pos.GetVariable(11));
        }
    }
}
