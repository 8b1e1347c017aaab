/*
 * Runs the DorneVel entry point in-process against a temporary monitor file with levels
 * 0,25,50,75,100 and brightness 40, then checks the exit code and the stored brightness. xUnit
 * builds a fresh instance, and so a fresh file, for each test.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace DorneVel.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly string monitor = Path.GetTempFileName();

        public ProgramTests()
        {
            File.WriteAllText(monitor, "Level=0,25,50,75,100\nCurrentBrightness=40\n");
            Environment.SetEnvironmentVariable("WMI_MONITOR", monitor);
        }

        public void Dispose()
        {
            File.Delete(monitor);
        }

        private static int Run(params string[] args)
        {
            return (int)Assembly.Load("DorneVel").EntryPoint.Invoke(null, new object[] { args });
        }

        private string Brightness()
        {
            // Index 1 is the CurrentBrightness line, because the stub rewrites lines in place and
            // keeps their order.
            return File.ReadAllLines(monitor)[1];
        }

        [Fact]
        public void ReadsBrightnessWithoutChangingIt()
        {
            Assert.Equal(40, Run("x"));
            Assert.Equal("CurrentBrightness=40", Brightness());
        }

        [Fact]
        public void SetsFirstLevelAtOrAboveRequestAndReturnsBrightnessBefore()
        {
            // 60% lies between levels 50 and 75, so 75 is set, while the exit code is the 40 read
            // beforehand.
            Assert.Equal(40, Run("60%", "0%"));
            Assert.Equal("CurrentBrightness=75", Brightness());
        }

        [Theory]
        [InlineData("%")]
        [InlineData("101%")]
        [InlineData("abc%")]
        [InlineData("99999%")]
        public void SetsNothingForBarePercentBadNumberOrAboveLastLevel(string request)
        {
            Assert.Equal(40, Run(request));
            Assert.Equal("CurrentBrightness=40", Brightness());
        }

        [Fact]
        public void ReturnsNoLevelsCodeWithoutMonitor()
        {
            File.Delete(monitor);
            // With no file, the stub finds no monitor.
            Assert.Equal(311, Run("50%"));
        }
    }
}
