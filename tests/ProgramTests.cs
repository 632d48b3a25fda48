using System.Diagnostics;
using System.IO;
using Xunit;

namespace NORRIDOR.Velveno.Tests
{
    public class ProgramTests
    {
        internal static int RunProgram(string arguments)
        {
            var info = new ProcessStartInfo("mono", "NORRIDOR.Velveno.UI.exe " + arguments) { UseShellExecute = false, WorkingDirectory = Directory.GetCurrentDirectory() };
            using (var process = Process.Start(info)) { process.WaitForExit(60000); return process.ExitCode; }
        }

        [Fact]
        public void UpdatePackageValidationExitsWithItsResult()
        {
            string version = FileVersionInfo.GetVersionInfo("NORRIDOR.Velveno.UI.exe").FileVersion;
            Assert.Equal(0, RunProgram("--validate-velveno-update-package . " + version));
            Assert.Equal(1, RunProgram("--validate-velveno-update-package . 9.9.9"));
            Assert.Equal(1, RunProgram("--validate-velveno-update-package missing-folder " + version));
        }
    }
}
