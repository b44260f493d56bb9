/*
 * Checks how Up and Down walk the entries of History.
 */
using System.Linq;
using Xunit;

namespace jalvoza.lanrera.Tests
{
    public class HistoryTests
    {
        [Fact]
        public void StepsThroughEachEntryOnceClampedAtBothEnds()
        {
            Assert.Equal("", new History().Down());
            var history = new History();
            foreach (var text in new[] { "a", "b", "c" }) history.Add(text);
            // After adding a, b and c, Up starts at b and ends on an empty string; Down then
            // climbs back to c and stays there.
            Assert.Equal(new[] { "b", "a", "", "" }, Enumerable.Range(0, 4).Select(_ => history.Up()));
            Assert.Equal(new[] { "a", "b", "c", "c" }, Enumerable.Range(0, 4).Select(_ => history.Down()));
            Assert.Equal(new[] { "b", "a" }, Enumerable.Range(0, 2).Select(_ => history.Up()));
        }
    }
}
