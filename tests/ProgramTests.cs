using System;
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

        [Fact]
        public void OptionsMissingOrLastHaveNoValueAndBadArgumentsThrow()
        {
            Assert.Null(Program.GetOption(new[] { "a.jpg", "-f" }, "-f"));
            Assert.Null(Program.GetOption(new[] { "a.jpg" }, "-f"));
            Assert.True(Program.IsOptionDefined(new[] { "a.jpg", "-f" }, "-f"));
            Assert.False(Program.IsOptionDefined(new[] { "a.jpg" }, "-f"));
            Assert.Throws<ArgumentNullException>(() => Program.GetOption(null, "-f"));
            Assert.Throws<ArgumentNullException>(() => Program.IsOptionDefined(null, "-f"));
            Assert.Throws<ArgumentException>(() => Program.GetOption(new string[0], null));
            Assert.Throws<ArgumentException>(() => Program.IsOptionDefined(new string[0], ""));
        }
    }
}
