/*
 * Starts the symlink tool under Mono in a fresh folder holding only it and its library, once with
 * no arguments and once with -d, and expects exit code 1 both times.
 */
using Xunit;

namespace BrilaLix.Tests
{
    public class CreateSymlinkTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("-d")]
        public void ReportsFailureWhereRegistryLinksCannotBeMade(string args)
        {
            string output;
            string dir = TestProcess.NewFolder("BrilaLixCreateSymlink.exe", "HD-Common.dll");
            Assert.Equal(1, TestProcess.Run("mono", "BrilaLixCreateSymlink.exe " + args, dir, out output));
        }
    }
}
