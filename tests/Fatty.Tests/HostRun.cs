// Runs the host program as a user does: a fresh process on its own data folder, typed commands on
// standard input, its output read back. Harmony patches and the add-on's statics are per process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = false, MaxParallelThreads = 2)]

namespace Fatty.Tests
{
    /// <summary>
    /// Each instance owns one temporary data folder. Run may be called several times on it, so
    /// later starts see the food data file and .cfg that earlier starts left, and Dispose removes
    /// the folder.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        /// <summary>
        /// Resolved once per test process: the host built with the same configuration and framework
        /// as these tests.
        /// </summary>
        private static readonly string HostDll = FindHost();
        /// <summary>
        /// Settings waiting for the next Run, keyed by section and then by key; a later Set of the
        /// same key replaces the earlier value.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _settings = new();

        /// <summary>
        /// A fresh folder name per instance keeps the two parallel test threads from sharing files.
        /// </summary>
        public string Data { get; } = Path.Combine(Path.GetTempPath(), "fatty-test-" + Guid.NewGuid().ToString("N"));
        public string ConfigDir => Path.Combine(Data, "BepInEx", "config");
        public string CfgPath => Path.Combine(ConfigDir, "weldevex.fatty.cfg");
        public string Options { get; set; } = "";

        /// <summary>A setting written into the .cfg before the next start.</summary>
        public HostRun Set(string section, string key, string value)
        {
            if (!_settings.TryGetValue(section, out var keys)) _settings[section] = keys = new Dictionary<string, string>();
            keys[key] = value;
            return this;
        }

        /// <summary>
        /// Writes pending settings, starts the host, types the commands and then quit, and closes
        /// input. The test fails if the host runs past two minutes or exits non-zero. Only standard
        /// output is returned.
        /// </summary>
        public string Run(params string[] commands)
        {
            WriteSettings();
            var psi = new ProcessStartInfo("dotnet", $"\"{HostDll}\" --data \"{Data}\" {Options}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            using Process p = Process.Start(psi);
            var output = new StringBuilder();
            // Lines arrive on another thread, hence the lock; a null line marks the end of the
            // stream.
            p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            // Standard error is drained at the same time so that a full error pipe cannot stall
            // the host.
            var error = p.StandardError.ReadToEndAsync();
            foreach (string c in commands) p.StandardInput.WriteLine(c);
            p.StandardInput.WriteLine("quit");
            p.StandardInput.Close();
            Assert.True(p.WaitForExit(120_000), "host did not exit");
            // The untimed wait also lets the asynchronous output handlers finish, so no trailing
            // line is missed.
            p.WaitForExit();
            string text = output.ToString();
            Assert.True(p.ExitCode == 0, $"exit {p.ExitCode}\n{text}\n{error.Result}");
            return text;
        }

        /// <summary>The lines of a command's output that start with a word, e.g. "food".</summary>
        public static string[] Lines(string output, string prefix) =>
            output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(prefix)).ToArray();

        private void WriteSettings()
        {
            if (_settings.Count == 0) return;
            Directory.CreateDirectory(ConfigDir);
            var lines = File.Exists(CfgPath) ? File.ReadAllLines(CfgPath).ToList() : new List<string>();
            foreach (var section in _settings)
            {
                foreach (var kv in section.Value)
                {
                    int head = lines.IndexOf($"[{section.Key}]");
                    if (head < 0)
                    {
                        lines.Add($"[{section.Key}]");
                        lines.Add($"{kv.Key} = {kv.Value}");
                        continue;
                    }
                    int end = lines.FindIndex(head + 1, l => l.StartsWith("["));
                    if (end < 0) end = lines.Count;
                    // Within the section (up to the next line starting with "[" or the end), a
                    // "Key =" line is replaced; otherwise the new line goes right under the
                    // header. Set("2 - Core", "Food Slots", "10") turns an existing "Food Slots =
                    // ..." line into "Food Slots = 10".
                    int at = lines.FindIndex(head + 1, end - head - 1, l => l.StartsWith(kv.Key + " ="));
                    if (at >= 0) lines[at] = $"{kv.Key} = {kv.Value}";
                    else lines.Insert(head + 1, $"{kv.Key} = {kv.Value}");
                }
            }
            File.WriteAllLines(CfgPath, lines);
            // Cleared so a later Run does not write the same values back over what the host saved,
            // such as Rebuild Food Data set back to false.
            _settings.Clear();
        }

        private static string FindHost()
        {
            var here = new DirectoryInfo(AppContext.BaseDirectory);
            string framework = here.Name, configuration = here.Parent.Name;
            DirectoryInfo root = here;
            while (!File.Exists(Path.Combine(root.FullName, "Fatty.sln"))) root = root.Parent;
            // From bin/<configuration>/<framework>/ of the tests, walks up to the folder holding
            // Fatty.sln and points at the matching build of stubs/Host.
            return Path.Combine(root.FullName, "stubs", "Host", "bin", configuration, framework, "Host.dll");
        }

        public void Dispose()
        {
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
