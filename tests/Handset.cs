using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TempoStation.Tests
{
    /// <summary>
    /// Starts the handset as the README does, types the lines and returns what it prints.
    /// </summary>
    internal static class Handset
    {
        private static readonly string Program = typeof(global::Handset.Phone).Assembly.Location;

        /// <summary>
        /// A start with no saved settings; with keep, the settings that the last start saved stay.
        /// With until, the handset is stopped without Closing at the first line that says that.
        /// </summary>
        public static List<string> Run(string[] lines, bool keep = false, string culture = "en_US.UTF-8", string until = null)
        {
            if (!keep) File.Delete(Path.Combine(Path.GetDirectoryName(Program), "__ApplicationSettings"));
            var start = new ProcessStartInfo("dotnet", $"\"{Program}\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["LC_ALL"] = culture;
            using (Process handset = Process.Start(start))
            {
                var printed = new BlockingCollection<string>();
                handset.OutputDataReceived += (sender, e) => { if (e.Data == null) printed.CompleteAdding(); else printed.Add(e.Data); };
                var errors = new List<string>();
                handset.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
                handset.BeginOutputReadLine();
                handset.BeginErrorReadLine();
                foreach (string line in lines) handset.StandardInput.WriteLine(line);
                if (until == null) handset.StandardInput.Close();
                var output = new List<string>();
                while (printed.TryTake(out string line, TimeSpan.FromMinutes(1)))
                {
                    output.Add(line);
                    if (line == until) break;
                }
                if (!handset.HasExited) handset.Kill();
                handset.WaitForExit();
                // What the app threw: the phone would have closed it.
                Assert.Empty(errors);
                Assert.DoesNotContain(output, line => line.StartsWith("cannot "));
                return output;
            }
        }

        /// <summary>
        /// What the screen showed of an element at each "show", in order.
        /// </summary>
        public static List<string> Shown(this List<string> output, string name)
        {
            return output.Where(line => line.StartsWith(name + " ") || line == name).ToList();
        }

        /// <summary>
        /// The clicks the speaker played: their length in ms, their volume and when.
        /// </summary>
        public static List<(int Length, double Volume, long At)> Clicks(this IEnumerable<string> output)
        {
            return output.Select(line => Regex.Match(line, @"^speaker: (\d+) ms click, volume ([\d.]+) \(at (\d+) ms\)$"))
                .Where(match => match.Success)
                .Select(match => (int.Parse(match.Groups[1].Value), double.Parse(match.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), long.Parse(match.Groups[3].Value)))
                .ToList();
        }
    }
}
