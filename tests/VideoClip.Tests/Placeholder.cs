using Xunit;
namespace VideoClip.Tests
{
    public class Placeholder
    {
        [Fact]
        public void Runs() { Assert.True(true); }
    }
}
