/*
 * Runs the second half of a VELVENO update, after a package has been staged. Launch writes
 * request.json into the workspace and starts the staged copy of the executable as a helper,
 * elevating it when the install folder is not writable. The helper's Handle waits for the original
 * process to exit and takes a lock in the install folder. It then re-verifies the package, backs
 * up and overwrites the install files, and launches the new build. The new build's Acknowledge
 * writes the request token to startup-ok; if that does not happen, Replace restores the previous
 * files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace NORRIDOR.Velveno.UI
{
    internal static class VelvenoUpdateInstaller
    {
        /// <summary>
        /// Rejects links anywhere on the path, and refuses a drive root, the user profile,
        /// Documents, Desktop or the Windows folder. This keeps an update from backing up or
        /// overwriting files in a shared location. The folder must already contain the executable.
        /// </summary>
        internal static void ValidateInstall(string path) { path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar); VelvenoUpdateService.CheckPath(path); if (new[] { Path.GetPathRoot(path).TrimEnd('\\'), Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Environment.GetFolderPath(Environment.SpecialFolder.Personal), Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Environment.GetFolderPath(Environment.SpecialFolder.Windows) }.Any(p => string.Equals(path, p, StringComparison.OrdinalIgnoreCase))) throw new IOException("Use a dedicated VELVENO installation folder."); if (!File.Exists(Path.Combine(path, VelvenoUpdateService.Executable))) throw new IOException("VELVENO installation not found."); }
        /// <summary>
        /// The request records the process id together with its UTC start time in round-trip
        /// format. This lets the helper tell this process apart from a later process that reuses
        /// the same id. The random token is what the updated build must echo back.
        /// </summary>
        internal static void Launch(string work, VelvenoRelease release)
        {
            string install = AppDomain.CurrentDomain.BaseDirectory;
            ValidateInstall(install);
            using (var process = Process.GetCurrentProcess())
                File.WriteAllText(Path.Combine(work, "request.json"), JsonConvert.SerializeObject(new Request { Install = install, Parent = process.Id, ParentStart = process.StartTime.ToUniversalTime().ToString("O"), Token = Guid.NewGuid().ToString("N"), Release = release }));
            // The helper runs from the workspace's staged folder, not the install folder, so it is
            // free to overwrite the install's executable.
            var info = new ProcessStartInfo(Path.Combine(work, "staged", VelvenoUpdateService.Executable), "--velveno-apply-update \"" + work + "\"") { UseShellExecute = true };
            // Creates and deletes a throwaway file to test write access; when access is denied,
            // the helper is started with the runas verb to request elevation.
            try { string probe = Path.Combine(install, Guid.NewGuid().ToString("N") + ".tmp"); using (File.Create(probe)) { } File.Delete(probe); } catch (UnauthorizedAccessException) { info.Verb = "runas"; }
            Process.Start(info);
        }
        /// <summary>
        /// The workspace must be a direct child of Root. The install path read back from the JSON
        /// is validated again before any use.
        /// </summary>
        private static Request Read(string work) { VelvenoUpdateService.CheckPath(work); if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(work)), VelvenoUpdateService.Root, StringComparison.OrdinalIgnoreCase)) throw new IOException("Invalid update workspace."); var request = JsonConvert.DeserializeObject<Request>(File.ReadAllText(Path.Combine(work, "request.json"))); ValidateInstall(request.Install); return request; }
        /// <summary>
        /// Returns false only when the arguments match neither updater mode, so the caller can
        /// carry on with normal startup.
        /// </summary>
        internal static bool Handle(string[] args)
        {
            // Package-validation mode reports success or failure only through the process exit
            // code, with 1 meaning failure.
            if (args.Length == 3 && args[0] == "--validate-velveno-update-package") { try { VelvenoUpdateService.Validate(args[1], args[2]); } catch { Environment.ExitCode = 1; } return true; }
            if (args.Length != 2 || args[0] != "--velveno-apply-update") return false;
            try
            {
                string work = Path.GetFullPath(args[1]); var request = Read(work);
                // Requires that the running helper is the copy inside work/staged.
                if (!string.Equals(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'), Path.Combine(work, "staged"), StringComparison.OrdinalIgnoreCase)) throw new IOException("Invalid helper location.");
                // Waits up to two minutes, but only if the id still belongs to the recorded
                // process. GetProcessById throws ArgumentException when no process has that id,
                // which here means the parent has already exited.
                try { using (var parent = Process.GetProcessById(request.Parent)) if (parent.StartTime.ToUniversalTime().ToString("O") == request.ParentStart && !parent.WaitForExit(120000)) throw new IOException("VELVENO did not close. Update cancelled."); } catch (ArgumentException) { }
                // Without the ready marker, the helper stops before any install file is touched.
                if (!File.Exists(Path.Combine(work, "ready"))) throw new IOException("VELVENO update was not confirmed by shutdown.");
                // Opening the lock with FileShare.None makes a second helper fail with an
                // IOException while this one holds it.
                using (new FileStream(Path.Combine(request.Install, ".velveno-update.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    // For example, an installed 1.4.0 and a release of 1.4.0 compare equal, so the
                    // update is cancelled.
                    if (VelvenoUpdateService.ParseVersion(FileVersionInfo.GetVersionInfo(Path.Combine(request.Install, VelvenoUpdateService.Executable)).FileVersion) >= VelvenoUpdateService.ParseVersion(request.Release.Version)) throw new IOException("This update is no longer newer than installed VELVENO.");
                    // Re-extracting checks package.zip's size and hash again, so the files that
                    // get copied come from a freshly verified archive.
                    string verified = Path.Combine(work, "verified"); VelvenoUpdateService.Extract(Path.Combine(work, "package.zip"), verified, request.Release, CancellationToken.None);
                    Replace(verified, request.Install, Path.Combine(work, "backup"), () =>
                    {
                        var info = new ProcessStartInfo(Path.Combine(request.Install, VelvenoUpdateService.Executable), "--velveno-update-health \"" + work + "\" " + request.Token) { UseShellExecute = false, WorkingDirectory = request.Install };
                        using (var started = Process.Start(info))
                        {
                            var watch = Stopwatch.StartNew();
                            // Polls every 250 ms for up to 90 seconds and stops early if the new
                            // process exits. An IOException while reading, such as the file still
                            // being written, just means try again.
                            while (watch.Elapsed < TimeSpan.FromSeconds(90) && !started.HasExited)
                            { string ok = Path.Combine(work, "startup-ok"); try { if (File.Exists(ok) && File.ReadAllText(ok) == request.Token) return; } catch (IOException) { } Thread.Sleep(250); }
                            // Throwing from this delegate makes Replace roll the install back.
                            if (!started.HasExited) { started.Kill(); started.WaitForExit(10000); }
                            throw new IOException("Updated VELVENO failed its startup check. The previous files have been restored; restart VELVENO manually.");
                        }
                    });
                }
            }
            catch (Exception ex) { UiDiagnosticsLog.Write("VELVENO update failed", ex); MessageBox.Show(ex.Message, "VELVENO update", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            // Once the apply arguments match, the result is true even after a failure, because the
            // error has already been logged and shown.
            return true;
        }
        /// <summary>
        /// Throws unless the token matches and this process runs from the install folder named in
        /// the request.
        /// </summary>
        internal static void Acknowledge(string[] args) { if (args.Length != 3 || args[0] != "--velveno-update-health") return; var request = Read(args[1]); if (request.Token != args[2] || !string.Equals(Path.GetFullPath(request.Install).TrimEnd('\\'), AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) throw new IOException("Invalid startup acknowledgement."); File.WriteAllText(Path.Combine(args[1], "startup-ok"), request.Token); }
        /// <summary>
        /// The dictionary maps each relative path to whether the file existed before. Files that
        /// existed are copied into backup, and recovery.json stores the map in the workspace.
        /// </summary>
        internal static void Replace(string source, string install, string backup, Action startup)
        {
            var original = new Dictionary<string, bool>();
            // For example, source C:\w\verified and file C:\w\verified\Resources\a.dll give rel
            // Resources\a.dll. Flight-state files are never backed up or overwritten.
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            { string rel = file.Substring(source.TrimEnd('\\').Length + 1); string dest = VelvenoUpdateService.Target(install, rel); if (!IsFlightState(rel)) { original.Add(rel, File.Exists(dest)); if (File.Exists(dest)) { string saved = VelvenoUpdateService.Target(backup, rel); Directory.CreateDirectory(Path.GetDirectoryName(saved)); File.Copy(dest, saved); } } }
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(backup), "recovery.json"), JsonConvert.SerializeObject(original));
            var restored = new List<string>();
            try
            {
                // A path joins restored before its copy starts, so a partly written file is rolled
                // back as well.
                foreach (string rel in original.Keys) { string dest = VelvenoUpdateService.Target(install, rel); Directory.CreateDirectory(Path.GetDirectoryName(dest)); restored.Add(rel); File.Copy(VelvenoUpdateService.Target(source, rel), dest, true); }
                startup();
            }
            catch (Exception error)
            {
                var failures = new List<Exception> { error }; restored.Reverse();
                // Rollback runs in reverse order. A file that existed is restored from backup, and
                // a new one is deleted. Errors are collected so that every file still gets an
                // attempt.
                foreach (string rel in restored) { try { string dest = VelvenoUpdateService.Target(install, rel); if (original[rel]) File.Copy(VelvenoUpdateService.Target(backup, rel), dest, true); else File.Delete(dest); } catch (Exception rollback) { failures.Add(rollback); } }
                // The backup is kept and its path reported only when rollback also failed;
                // otherwise the original error is rethrown with its stack intact.
                if (failures.Count > 1) throw new AggregateException("Update and rollback failed. Backups retained at " + backup, failures);
                throw;
            }
        }
        /// <summary>
        /// Matches either path separator, case-insensitively.
        /// </summary>
        internal static bool IsFlightState(string relative) { string path = relative.Replace('\\', '/'); return string.Equals(path, "Resources/ACARSDATA.xml", StringComparison.OrdinalIgnoreCase) || string.Equals(path, "Resources/CARDDATA.xml", StringComparison.OrdinalIgnoreCase); }
        internal sealed class Request { public string Install; public string Token; public string ParentStart; public int Parent; public VelvenoRelease Release; }
    }
}
