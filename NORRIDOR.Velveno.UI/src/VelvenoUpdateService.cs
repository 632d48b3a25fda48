/*
 * Finds, downloads and unpacks VELVENO releases. Check reads the release list, capped at 4 MiB and
 * 30 seconds, and Select picks the highest published version. Stage downloads that package into a
 * new GUID-named workspace under Root, with the size capped at the declared length, then calls
 * Extract. Extract checks the archive's size and SHA-256, vets every entry name through Target and
 * CheckPath before writing anything, unpacks, and finishes with Validate. The installer calls
 * Extract and Validate again before replacing files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// Downloads, verifies and unpacks VELVENO releases into per-attempt workspaces under Root. Bad
    /// metadata, size, hash or paths throw InvalidDataException rather than being skipped.
    /// </summary>
    internal static class VelvenoUpdateService
    {
        public const string Executable = "NORRIDOR.Velveno.UI.exe";
        /// <summary>
        /// Parent folder of every update workspace; the installer accepts only direct children of
        /// it.
        /// </summary>
        public static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NORRIDOR.Velveno", "Updates");
        /// <summary>
        /// Redirects are not followed. The infinite client timeout leaves time limits to the linked
        /// cancellation tokens in Check and Stage.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("https://updates.example/"), Timeout = Timeout.InfiniteTimeSpan };
        public static string InstalledVersion => FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Executable)).FileVersion;
        internal static Version ParseVersion(string value)
        {
            if (!Version.TryParse(value, out var v) || v.Build < 0 || v.Revision > 0) throw new InvalidDataException("Unsupported VELVENO release version.");
            return new Version(v.Major, v.Minor, v.Build);
        }
        internal static VelvenoRelease Select(string json)
        {
            // Single throws unless exactly one app entry is "velveno". A published release with a
            // malformed version throws during ordering instead of being ignored.
            var release = JArray.Parse(json).Single(a => (string)a["appKey"] == "velveno")["releases"]
                .Where(r => (string)r["status"] == "Published").OrderByDescending(r => ParseVersion((string)r["version"])).FirstOrDefault();
            // Reached when no release has status Published.
            if (release == null) throw new InvalidDataException("No published VELVENO update is available.");
            // Single throws unless the release has exactly one package. Missing notes or warning
            // become empty strings.
            var package = release["packages"].Single(); var result = new VelvenoRelease { Id = (long)release["id"], PackageId = (long)package["id"], Version = (string)release["version"], Size = (long)package["packageSize"], Hash = (string)package["sha256"], Notes = (string)release["notes"] ?? "", Warning = (string)release["compatibilityWarning"] ?? "" };
            // Size must be between 1 byte and 1 GiB, and the hash must be 64 hex digits.
            if (result.Id <= 0 || result.PackageId <= 0 || result.Size <= 0 || result.Size > 1024L * 1024 * 1024 || !Regex.IsMatch(result.Hash ?? "", "^[a-fA-F0-9]{64}$")) throw new InvalidDataException("Invalid update metadata.");
            return result;
        }
        /// <summary>
        /// The 30-second limit covers the request and reading the body, and the body is decoded as
        /// UTF-8.
        /// </summary>
        public static async Task<VelvenoRelease> Check(CancellationToken token) { using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token)) { timeout.CancelAfter(TimeSpan.FromSeconds(30)); using (var response = await Http.GetAsync("api/public/v1/releases", HttpCompletionOption.ResponseHeadersRead, timeout.Token).ConfigureAwait(false)) { response.EnsureSuccessStatusCode(); using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false)) using (var output = new MemoryStream()) { await CopyBounded(input, output, 4L * 1024 * 1024, timeout.Token, null).ConfigureAwait(false); return Select(System.Text.Encoding.UTF8.GetString(output.ToArray())); } } } }
        /// <summary>
        /// Each chunk is counted before it is written, so going over the limit throws without
        /// writing it. Progress is the percentage of limit, reported only when it changes; for
        /// example, 81920 bytes of 1,000,000 reports 8.
        /// </summary>
        private static async Task<long> CopyBounded(Stream input, Stream output, long limit, CancellationToken token, IProgress<int> progress) { var buffer = new byte[81920]; long total = 0; int previous = -1, read; while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0) { total += read; if (total > limit) throw new InvalidDataException("Download exceeds expected size."); await output.WriteAsync(buffer, 0, read, token).ConfigureAwait(false); int p = (int)(total * 100 / limit); if (p != previous) { progress?.Report(p); previous = p; } } return total; }
        /// <summary>
        /// The Content-Length header is checked when present, and the copied byte count must equal
        /// the declared size. CreateNew makes the download fail rather than overwrite a file. The
        /// whole stage, extraction included, must finish within 20 minutes.
        /// </summary>
        public static async Task<string> Stage(VelvenoRelease release, IProgress<int> progress, CancellationToken token) { string work = Path.Combine(Root, Guid.NewGuid().ToString("N")); CheckPath(work); Directory.CreateDirectory(work); using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token)) { timeout.CancelAfter(TimeSpan.FromMinutes(20)); using (var response = await Http.GetAsync($"api/public/v1/releases/{release.Id}/download?packageId={release.PackageId}", HttpCompletionOption.ResponseHeadersRead, timeout.Token).ConfigureAwait(false)) { response.EnsureSuccessStatusCode(); if (response.Content.Headers.ContentLength.HasValue && response.Content.Headers.ContentLength.Value != release.Size) throw new InvalidDataException("Incorrect download size."); using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false)) using (var output = new FileStream(Path.Combine(work, "package.zip"), FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true)) if (await CopyBounded(input, output, release.Size, timeout.Token, progress).ConfigureAwait(false) != release.Size) throw new InvalidDataException("Incomplete download."); } await Task.Run(() => Extract(Path.Combine(work, "package.zip"), Path.Combine(work, "staged"), release, timeout.Token), timeout.Token).ConfigureAwait(false); } return work; }
        /// <summary>
        /// Returns uppercase hex without dashes; callers compare it case-insensitively.
        /// </summary>
        internal static string Hash(string path) { using (var file = File.OpenRead(path)) using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(file)).Replace("-", ""); }
        /// <summary>
        /// Walks from the full path up to its root. Components that exist fail if they are reparse
        /// points, and missing components are skipped.
        /// </summary>
        internal static void CheckPath(string path) { for (var cursor = Path.GetFullPath(path); cursor != null; cursor = Path.GetDirectoryName(cursor)) { try { if ((File.GetAttributes(cursor) & FileAttributes.ReparsePoint) != 0) throw new IOException("Linked update paths are not supported: " + cursor); } catch (FileNotFoundException) { } catch (DirectoryNotFoundException) { } } }
        /// <summary>
        /// Rejects empty, "." or ".." segments, trailing spaces or dots, invalid characters and
        /// device names, so "a/../b" and "con.txt" both throw. The resolved path must also sit
        /// strictly inside root.
        /// </summary>
        internal static string Target(string root, string relative) { relative = relative.Replace('\\', '/'); if (string.IsNullOrWhiteSpace(relative) || Path.IsPathRooted(relative) || relative.Split('/').Any(p => string.IsNullOrEmpty(p) || p == "." || p == ".." || p.EndsWith(" ") || p.EndsWith(".") || p.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Regex.IsMatch(p, @"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])(\.|$)", RegexOptions.IgnoreCase))) throw new InvalidDataException("Unsafe update path."); var full = Path.GetFullPath(Path.Combine(root, relative)); if (!full.StartsWith(Path.GetFullPath(root).TrimEnd('\\', '/') + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Unsafe update target."); CheckPath(full); return full; }
        /// <summary>
        /// The first pass checks every entry before anything is written. That means 1 to 20,000
        /// unique names, no symlink mode in the high attribute bits and no reparse-point flag, at
        /// most 512 MiB per entry and 3 GiB in total. The checked sum throws on overflow. The
        /// second pass writes with CreateNew and requires the copied bytes to equal each entry's
        /// declared length.
        /// </summary>
        internal static void Extract(string zip, string destination, VelvenoRelease release, CancellationToken token) { if (new FileInfo(zip).Length != release.Size || !Hash(zip).Equals(release.Hash, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Update checksum or size mismatch."); using (var archive = ZipFile.OpenRead(zip)) { var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase); long total = 0; if (archive.Entries.Count == 0 || archive.Entries.Count > 20000) throw new InvalidDataException("Invalid update inventory."); foreach (var entry in archive.Entries) { string relative = entry.FullName.Replace('\\', '/').TrimEnd('/'); Target(destination, relative); if (!names.Add(relative) || ((entry.ExternalAttributes >> 16) & 0xf000) == 0xa000 || (entry.ExternalAttributes & 0x400) != 0) throw new InvalidDataException("Duplicate or linked ZIP entry."); total = checked(total + entry.Length); if (total > 3L * 1024 * 1024 * 1024 || entry.Length > 512L * 1024 * 1024) throw new InvalidDataException("Update package too large."); } foreach (var entry in archive.Entries) { token.ThrowIfCancellationRequested(); string name = entry.FullName.Replace('\\', '/'); string full = Target(destination, name.TrimEnd('/')); if (name.EndsWith("/")) Directory.CreateDirectory(full); else { Directory.CreateDirectory(Path.GetDirectoryName(full)); using (var input = entry.Open()) using (var output = new FileStream(full, FileMode.CreateNew)) { byte[] buffer = new byte[81920]; long copied = 0; int read; while ((read = input.Read(buffer, 0, buffer.Length)) > 0) { token.ThrowIfCancellationRequested(); copied += read; if (copied > entry.Length) throw new InvalidDataException("Invalid ZIP entry size."); output.Write(buffer, 0, read); } if (copied != entry.Length) throw new InvalidDataException("Truncated ZIP entry."); } } } } Validate(destination, release.Version); }
        /// <summary>
        /// The release must ship a protocol file with schema 1, naming this executable as helper
        /// and enabling startup acknowledgement. Its executable must have the expected assembly
        /// name and a version equal to the release version.
        /// </summary>
        internal static void Validate(string root, string version) { string exe = Target(root, Executable); var protocol = JObject.Parse(File.ReadAllText(Target(root, "velveno-update-protocol.json"))); if ((int?)protocol["schemaVersion"] != 1 || (string)protocol["helper"] != Executable || (bool?)protocol["startupAcknowledgement"] != true || AssemblyName.GetAssemblyName(exe).Name != "NORRIDOR.Velveno.UI" || ParseVersion(FileVersionInfo.GetVersionInfo(exe).FileVersion) != ParseVersion(version)) throw new InvalidDataException("Release does not include a compatible VELVENO updater or matching version."); }
    }
}
