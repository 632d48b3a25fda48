/*
 * Starts the built executable as a separate process under mono and checks two command-line modes.
 * Package validation is judged by its exit code. Apply mode is judged by the log it writes in a
 * copied staged folder. RunProgram is shared and waits up to 60 s for the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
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
            // The version is the file version of the executable in the working directory, so the
            // validation matches the build under test.
            string version = FileVersionInfo.GetVersionInfo("NORRIDOR.Velveno.UI.exe").FileVersion;
            // The current folder at the installed version passes with 0; another version or a
            // missing folder gives 1.
            Assert.Equal(0, RunProgram("--validate-velveno-update-package . " + version));
            Assert.Equal(1, RunProgram("--validate-velveno-update-package . 9.9.9"));
            Assert.Equal(1, RunProgram("--validate-velveno-update-package missing-folder " + version));
        }

        // The helper runs from <Updates>/<id>/staged as Launch starts it; the release is the installed
        // version, so it must get past its location check and refuse at the version check.
        [Fact]
        public void ApplyModeRefusesAReleaseNotNewerThanTheInstalledOne()
        {
            string install = Directory.GetCurrentDirectory();
            // Under LocalApplicationData\NORRIDOR.Velveno\Updates with a fresh id, so runs do not
            // share a folder.
            string work = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NORRIDOR.Velveno", "Updates", Guid.NewGuid().ToString("N"));
            string staged = Path.Combine(work, "staged"), log = Path.Combine(staged, "VelvenoDiagnostics.log");
            Directory.CreateDirectory(staged);
            // Log files are left out, so the staged copy starts with an empty log that only the
            // helper writes.
            foreach (string file in Directory.GetFiles(install, "*.*")) if (!file.EndsWith(".log")) File.Copy(file, Path.Combine(staged, Path.GetFileName(file)));
            string version = FileVersionInfo.GetVersionInfo("NORRIDOR.Velveno.UI.exe").FileVersion;
            // The request names this install, the test process as parent and a release equal to
            // the installed version.
            File.WriteAllText(Path.Combine(work, "request.json"), JsonConvert.SerializeObject(new { Install = install, Parent = Process.GetCurrentProcess().Id, ParentStart = "", Token = "t", Release = new { Version = version } }));
            File.WriteAllText(Path.Combine(work, "ready"), "");
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(staged, "NORRIDOR.Velveno.UI.exe") + "\" --velveno-apply-update \"" + work + "\"") { UseShellExecute = false };
            using (var helper = Process.Start(info))
            {
                // The failure is logged, then shown in a message box until it is closed.
                for (int i = 0; i < 240 && !helper.HasExited && !(File.Exists(log) && File.ReadAllText(log).Contains("update failed")); i++) Thread.Sleep(250);
                if (!helper.HasExited) helper.Kill();
            }
            Assert.Contains("This update is no longer newer than installed VELVENO.", File.ReadAllText(log));
            Directory.Delete(work, true);
        }
    }
}
