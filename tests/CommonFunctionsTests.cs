/*
 * Checks that IsBitSet reads bits 0 to 7 of one byte, lowest first.
 */
using System.Linq;
using CommonModule;
using Xunit;

namespace TrackpadModule.Tests
{
    public class CommonFunctionsTests
    {
        [Fact]
        public void IsBitSetReadsEachOfTheEightBits()
        {
            bool[] bits = Enumerable.Range(0, 8).Select(bit => CommonFunctions.IsBitSet(0xA5, bit)).ToArray();
            // 0xA5 is 1010 0101, so bits 0, 2, 5 and 7 are set.
            Assert.Equal(new[] { true, false, true, false, false, true, false, true }, bits);
        }
    }
}
