using Xunit;

namespace View.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void GetOptionReadsTheValueAfterTheOption()
        {
            Assert.Equal("a.jpg", Program.GetOption(new[] { "-f", "a.jpg" }, "-f"));
        }
    }
}
