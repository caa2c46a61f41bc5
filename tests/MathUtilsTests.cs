using SpaceGame.Utils;
using Xunit;

// The game keeps its state in statics (Config, MathUtils.random, SpaceGame), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceGame.Tests
{
    public class MathUtilsTests
    {
        [Fact]
        public void LoopIntWrapsOnceIntoRange()
        {
            Assert.Equal(7, MathUtils.LoopInt(10, -3));
            Assert.Equal(2, MathUtils.LoopInt(10, 12));
            Assert.Equal(0, MathUtils.LoopInt(10, 10));
        }

        [Fact]
        public void ClampIntToByteClampsBothEnds()
        {
            Assert.Equal(0, MathUtils.ClampIntToByte(-5));
            Assert.Equal(255, MathUtils.ClampIntToByte(300));
            Assert.Equal(128, MathUtils.ClampIntToByte(128));
        }
    }
}
