/*
 * Describes one vault entry for display: an icon, a readable size and the local time at which it
 * was added.
 */
using System;

namespace WhisperUI
{
    /// <summary>
    /// A file held in the DRAM vault, as listed by the native library.
    /// </summary>
    public class VaultEntryItem
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public long Size { get; set; }
        public long AddedUnix { get; set; }

        public string IconGlyph => "\uE8A5";
        public string SizeDisplay => FormatBytes(Size);
        /// <summary>
        /// AddedUnix is in seconds since the Unix epoch and is shown in local time.
        /// </summary>
        public string AddedDisplay => DateTimeOffset.FromUnixTimeSeconds(AddedUnix).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");

        public static string FormatBytes(long bytes)
        {
            // Negative sizes show as "0 B".
            if (bytes < 0) return "0 B";
            string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            double d = bytes;
            // The value is divided by 1024 until it is below 1024 or the unit reaches TB, e.g.
            // 1536 gives "1.50 KB" while 1023 stays "1023 B".
            while (d >= 1024 && i < suffixes.Length - 1) { i++; d /= 1024; }
            return i == 0 ? $"{bytes} B" : $"{d:F2} {suffixes[i]}";
        }
    }
}
