using Xunit;

namespace MeldaVia.Tests
{
    public class WordsTests
    {
        [Fact]
        public void PoolStatusNames()
        {
            Assert.Equal("Started", PoolLib.ConvertStatus(PoolStatus.STARTED));
            Assert.Equal("Stopped", PoolLib.ConvertStatus(PoolStatus.STOPPED));
            Assert.Equal("Paused", PoolLib.ConvertStatus(PoolStatus.PAUSED));
            Assert.Equal("Unknown", PoolLib.ConvertStatus(42));
        }

        [Fact]
        public void StringToUtf16BytesAndBack()
        {
            byte[] bytes = Other.GetBytesFromStr("AB");
            Assert.Equal(new byte[] { 65, 0, 66, 0 }, bytes);
            Assert.Equal("AB", Other.GetStringFromBytes(bytes));
            Assert.Equal("AB", Other.GetStringFromBytes(new byte[] { 65, 0, 66, 0, 67 }));
        }
    }
}
