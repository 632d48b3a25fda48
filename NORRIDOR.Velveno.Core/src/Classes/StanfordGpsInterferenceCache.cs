/*
 * Works out which dated cache folders count as recent and deletes the older ones. Folders are laid
 * out as kind/year/month/day under a data root, and a day's date is read from those folder names.
 * The retention window is an inclusive run of daysBack days. PruneOldDays ends it on today when
 * cached events.json data falls inside today's window or nothing is cached, and otherwise on the
 * newest cached day, so a stale cache keeps its latest days instead of being emptied. Parent
 * folders are removed once their last day is gone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NORRIDOR.Velveno.Core.Classes
{
    public static class StanfordGpsInterferenceCache
    {
        /// <summary>
        /// Inclusive at both ends and compares dates only, so the time of day in date and utcNow is
        /// ignored. With daysBack 3 and today D, days D-2, D-1 and D pass.
        /// </summary>
        public static bool IsWithinWindow(DateTime date, int daysBack, DateTime utcNow)
        {
            var startDate = GetStartDate(daysBack, utcNow);
            var endDate = utcNow.Date;
            var candidateDate = date.Date;
            return candidateDate >= startDate && candidateDate <= endDate;
        }

        /// <summary>
        /// With daysBack 3 and today D, a cache holding D-1 ends at D. A cache holding only D-10
        /// and D-12 ends at D-10, so pruning keeps D-12 through D-10.
        /// </summary>
        public static DateTime GetWindowEndDate(string dataRoot, int daysBack, DateTime utcNow)
        {
            var utcToday = utcNow.Date;
            var currentWindowStart = GetStartDate(daysBack, utcNow);
            var eventDates = GetCachedEventDates(dataRoot);
            if (eventDates.Any(d => d >= currentWindowStart && d <= utcToday))
                return utcToday;

            return eventDates.DefaultIfEmpty(utcToday).Max();
        }

        /// <summary>
        /// Expects the file to sit in year/month/day folders, as in .../Y/M/D/events.json; the
        /// three folder names must parse as invariant integers.
        /// </summary>
        public static bool TryGetDateFromPath(string path, out DateTime date)
        {
            date = DateTime.MinValue;
            var dayDir = Path.GetDirectoryName(path);
            if (string.IsNullOrWhiteSpace(dayDir))
                return false;

            var day = new DirectoryInfo(dayDir);
            var monthDir = day.Parent;
            var yearDir = monthDir == null ? null : monthDir.Parent;
            if (monthDir == null || yearDir == null)
                return false;

            int year;
            int month;
            int dayOfMonth;
            if (!int.TryParse(yearDir.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out year))
                return false;
            if (!int.TryParse(monthDir.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out month))
                return false;
            if (!int.TryParse(day.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out dayOfMonth))
                return false;

            // Names such as month 13, or day 31 in a 30-day month, parse as integers but make the
            // constructor throw, which is reported as false.
            try
            {
                date = new DateTime(year, month, dayOfMonth);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only days strictly before the window start are deleted, and the window ends at
        /// GetWindowEndDate rather than today. Returns the number of day folders removed, or 0 when
        /// the root is missing.
        /// </summary>
        public static int PruneOldDays(string dataRoot, int daysBack, DateTime utcNow)
        {
            if (!Directory.Exists(dataRoot))
                return 0;

            // The trailing separator keeps the prefix check below from accepting a sibling folder
            // whose name merely starts with the root's name.
            var root = EnsureTrailingDirectorySeparator(Path.GetFullPath(dataRoot));
            var windowEnd = GetWindowEndDate(dataRoot, daysBack, utcNow);
            var startDate = GetStartDate(daysBack, windowEnd);
            var deleted = 0;

            foreach (var kindDir in Directory.GetDirectories(dataRoot))
            {
                foreach (var yearDir in Directory.GetDirectories(kindDir))
                {
                    foreach (var monthDir in Directory.GetDirectories(yearDir))
                    {
                        // GetDirectories returns arrays, so deleting folders inside these loops
                        // does not disturb the iteration.
                        foreach (var dayDir in Directory.GetDirectories(monthDir))
                        {
                            DateTime date;
                            // Folders whose names do not form a valid date are left alone.
                            if (!TryGetDateFromDayDirectory(dayDir, out date))
                                continue;
                            if (date >= startDate)
                                continue;

                            var fullPath = EnsureTrailingDirectorySeparator(Path.GetFullPath(dayDir));
                            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                                throw new InvalidOperationException("Refusing to prune a Stanford cache folder outside the data root.");

                            Directory.Delete(dayDir, true);
                            deleted++;
                            // Each parent is removed only once nothing is left in it, so month,
                            // year and kind folders disappear together with their last day.
                            DeleteIfEmpty(monthDir);
                            DeleteIfEmpty(yearDir);
                            DeleteIfEmpty(kindDir);
                        }
                    }
                }
            }

            return deleted;
        }

        /// <summary>
        /// A daysBack below 1 is treated as 1, which gives a window of just the end day; daysBack 7
        /// ending on day D starts at D-6.
        /// </summary>
        private static DateTime GetStartDate(int daysBack, DateTime utcNow)
        {
            return utcNow.Date.AddDays(1 - Math.Max(1, daysBack));
        }

        /// <summary>
        /// Collects the distinct dates of every events.json found anywhere below the root whose
        /// three parent folders form a valid date.
        /// </summary>
        private static IReadOnlyList<DateTime> GetCachedEventDates(string dataRoot)
        {
            if (!Directory.Exists(dataRoot))
                return new List<DateTime>();

            var dates = new List<DateTime>();
            foreach (var path in Directory.EnumerateFiles(
                         dataRoot,
                         "events.json",
                         SearchOption.AllDirectories))
            {
                DateTime date;
                if (TryGetDateFromPath(path, out date))
                    dates.Add(date.Date);
            }

            return dates.Distinct().ToList();
        }

        /// <summary>
        /// Same parsing as TryGetDateFromPath, but the given folder is itself the day folder.
        /// </summary>
        private static bool TryGetDateFromDayDirectory(string dayDirectory, out DateTime date)
        {
            date = DateTime.MinValue;
            var day = new DirectoryInfo(dayDirectory);
            var monthDir = day.Parent;
            var yearDir = monthDir == null ? null : monthDir.Parent;
            if (monthDir == null || yearDir == null)
                return false;

            int year;
            int month;
            int dayOfMonth;
            if (!int.TryParse(yearDir.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out year))
                return false;
            if (!int.TryParse(monthDir.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out month))
                return false;
            if (!int.TryParse(day.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out dayOfMonth))
                return false;

            try
            {
                date = new DateTime(year, month, dayOfMonth);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Non-recursive delete, reached only when the folder has no files or subfolders.
        /// </summary>
        private static void DeleteIfEmpty(string directory)
        {
            if (Directory.Exists(directory) && !Directory.EnumerateFileSystemEntries(directory).Any())
                Directory.Delete(directory);
        }

        private static string EnsureTrailingDirectorySeparator(string path)
        {
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                || path.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                return path;

            return path + Path.DirectorySeparatorChar;
        }
    }
}
