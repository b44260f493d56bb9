/*
 * Checks that comparison lines naming no field on either side, null or empty, give no SQL.
 */
using Xunit;

namespace jalvoza.lanrera.Tests
{
    public class CmpDataTests
    {
        [Fact]
        public void NoFieldChosenGivesNull()
        {
            var lines = new[] { new CmpData(null, "=", ""), new CmpData("", "<>", null) };
            Assert.Null(CmpData.GetStrSql(lines, "[a]", "[b]"));
        }
    }
}
