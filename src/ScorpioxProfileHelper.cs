using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WhisperUI
{
    /// <summary>
    /// Shared C# helper for scorpiox profile file management.
    /// Single source of truth for ~/.claude/scorpiox-env/ and active profile.
    /// </summary>
    public static class ScorpioxProfileHelper
    {
        static readonly string HomeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        static readonly string ProfileDir = Path.Combine(HomeDir, ".claude", "scorpiox-env");
        static readonly string UserConfigFile = Path.Combine(HomeDir, ".claude", "scorpiox-env.txt");

        public static void EnsureProfileDir()
        {
            if (!Directory.Exists(ProfileDir))
                Directory.CreateDirectory(ProfileDir);
        }

        /// <summary>Read all KEY=VALUE pairs from a profile file.</summary>
        public static Dictionary<string, string> ReadProfile(string name)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = Path.Combine(ProfileDir, name + ".txt");
            if (!File.Exists(path)) return dict;

            foreach (var line in File.ReadAllLines(path))
            {
                var trimmed = line.Trim();
                if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#")) continue;
                int idx = trimmed.IndexOf('=');
                if (idx > 0)
                {
                    string key = trimmed.Substring(0, idx).Trim();
                    string value = trimmed.Substring(idx + 1).Trim();
                    dict[key] = value;
                }
            }
            return dict;
        }

        /// <summary>
        /// Upsert specific keys in a profile file. Preserves comments and all existing keys.
        /// Keys in the updates dict that are null or empty are removed from the file.
        /// </summary>
        public static void UpsertProfileKeys(string name, Dictionary<string, string> updates)
        {
            EnsureProfileDir();
            string path = Path.Combine(ProfileDir, name + ".txt");

            var lines = new List<string>();
            var handled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var trimmed = line.Trim();
                    if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#"))
                    {
                        lines.Add(line);
                        continue;
                    }

                    int idx = trimmed.IndexOf('=');
                    if (idx <= 0)
                    {
                        lines.Add(line);
                        continue;
                    }

                    string key = trimmed.Substring(0, idx).Trim();
                    if (updates.TryGetValue(key, out var newValue))
                    {
                        handled.Add(key);
                        if (!string.IsNullOrEmpty(newValue))
                            lines.Add($"{key}={newValue}");
                        // else: skip line (remove key)
                    }
                    else
                    {
                        lines.Add(line);
                    }
                }
            }

            // Append any keys not already in the file
            foreach (var kvp in updates)
            {
                if (!handled.Contains(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                    lines.Add($"{kvp.Key}={kvp.Value}");
            }

            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Write KEY=VALUE pairs to a profile file. Preserves comments from existing file.
        /// Pairs with empty/null values are omitted.
        /// </summary>
        public static void WriteProfile(string name, Dictionary<string, string> values)
        {
            EnsureProfileDir();
            string path = Path.Combine(ProfileDir, name + ".txt");

            var lines = new List<string>();

            // Preserve existing comments
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    if (line.TrimStart().StartsWith("#"))
                        lines.Add(line);
                }
            }

            foreach (var kvp in values)
            {
                if (!string.IsNullOrEmpty(kvp.Value))
                    lines.Add($"{kvp.Key}={kvp.Value}");
            }

            File.WriteAllLines(path, lines);
        }

        /// <summary>Get currently active profile name. Returns null if none.</summary>
        public static string GetActiveProfile()
        {
            if (!File.Exists(UserConfigFile)) return null;
            foreach (var line in File.ReadAllLines(UserConfigFile))
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("ACTIVE_PROFILE=", StringComparison.OrdinalIgnoreCase))
                {
                    string val = trimmed.Substring("ACTIVE_PROFILE=".Length).Trim();
                    return string.IsNullOrEmpty(val) ? null : val;
                }
            }
            return null;
        }

        /// <summary>Set active profile (add/update ACTIVE_PROFILE= line). Pass null/empty to clear.</summary>
        public static void SetActiveProfile(string name)
        {
            string dir = Path.GetDirectoryName(UserConfigFile);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            var lines = new List<string>();
            bool found = false;

            if (File.Exists(UserConfigFile))
            {
                foreach (var line in File.ReadAllLines(UserConfigFile))
                {
                    if (line.TrimStart().StartsWith("ACTIVE_PROFILE=", StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        if (!string.IsNullOrEmpty(name))
                            lines.Add($"ACTIVE_PROFILE={name}");
                        // else: empty value clears it
                    }
                    else
                    {
                        lines.Add(line);
                    }
                }
            }

            if (!found && !string.IsNullOrEmpty(name))
                lines.Add($"ACTIVE_PROFILE={name}");

            File.WriteAllLines(UserConfigFile, lines);
        }

        /// <summary>List all profile names (without .txt extension).</summary>
        public static List<string> ListProfiles()
        {
            if (!Directory.Exists(ProfileDir))
                return new List<string>();

            return Directory.GetFiles(ProfileDir, "*.txt")
                .Select(f => Path.GetFileNameWithoutExtension(f))
                .OrderBy(n => n)
                .ToList();
        }

        /// <summary>Check if a profile file exists.</summary>
        public static bool ProfileExists(string name)
        {
            return File.Exists(Path.Combine(ProfileDir, name + ".txt"));
        }

        /// <summary>Get absolute path to a profile file (whether it exists or not).</summary>
        public static string GetProfilePath(string name)
        {
            return Path.Combine(ProfileDir, name + ".txt");
        }

        /// <summary>
        /// Map an LLM provider ID to its scorpiox-env profile name.
        /// Unknown providers return the original ID unchanged.
        /// </summary>
        public static string ProviderToProfileName(string providerId)
        {
            switch (providerId)
            {
                case "local": return "local";
                case "openai": return "openai";
                case "claude_code": return "claude";
                case "codex": return "codex";
                default: return providerId;
            }
        }
    }
}
