/*
 * Checks that input mistakes give their message and exit code without a server; "1\n" splits into
 * option 1 and then an empty fax number.
 */
using Xunit;

namespace BackEnd.Tests
{
    public class MenuTests
    {
        [Theory]
        [InlineData("3", "Invalid selection.", 0)]
        [InlineData("1\n", "Fax number cannot be empty.", 1)]
        public void MistakesNeedNoServer(string input, string message, int exitCode)
        {
            var run = AllIn1.Run("http://127.0.0.1:9", input.Split('\n'));
            Assert.Contains(message, run.Output);
            Assert.Equal(exitCode, run.ExitCode);
        }
    }
}
