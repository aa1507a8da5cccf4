using Xunit;

namespace BrilaLix.Tests
{
    public class CreateSymlinkTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("-d")]
        public void RunsToItsEndWhereRegistryLinksAreMissing(string args)
        {
            string output;
            string dir = TestProcess.NewFolder("BrilaLixCreateSymlink.exe", "HD-Common.dll");
            Assert.Equal(0, TestProcess.Run("mono", "BrilaLixCreateSymlink.exe " + args, dir, out output));
        }
    }
}
