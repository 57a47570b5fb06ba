/*
 * Checks the rules under the jobs through the same handset runs. These are the tempo-name bands,
 * the 20 to 260 tempo limits with the colour ramp's two ends, the order of accent, beat and
 * subdivision clicks including alternating bars, and the help text's fallback for a culture that
 * has none. Click lengths and the Number and Repeat helpers come from JobTests through the static
 * using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TempoStation.Tests.JobTests;

namespace TempoStation.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void TempoName_ChangesAtTheBoundsOfItsBands()
        {
            // Both sides of each band edge are listed, e.g. 168 is Allegro and 169 is Presto.
            var names = new Dictionary<int, string>
            {
                [40] = "Grave", [41] = "Largo", [60] = "Largo", [61] = "Larghetto", [66] = "Larghetto", [67] = "Adagio", [76] = "Adagio", [77] = "Andante",
                [108] = "Andante", [109] = "Moderato", [120] = "Moderato", [121] = "Allegro", [168] = "Allegro", [169] = "Presto", [200] = "Presto", [201] = "Prestissimo",
            };
            var lines = new List<string>();
            int tempo = 160;
            // The tempo is stepped one tap at a time from 160 up to 201 and then down to 40, with
            // a show at each listed tempo, so both edges of every band are met.
            foreach (int to in new[] { 201, 40 })
            {
                while (tempo != to)
                {
                    lines.Add(to > tempo ? "tap rbtnUp" : "tap rbtnDown");
                    tempo += Math.Sign(to - tempo);
                    if (names.ContainsKey(tempo)) lines.Add("show");
                }
            }
            List<string> output = Handset.Run(lines.ToArray());

            var shown = output.Shown("txkTempo").Select(Number).Zip(output.Shown("txkTempoName"), (number, name) => (number, name)).ToList();
            // There must be one show for each listed tempo, pairing each number with the name
            // printed beside it.
            Assert.Equal(lines.Count(line => line == "show"), shown.Count);
            Assert.All(shown, pair => Assert.Equal($"txkTempoName Text=\"{names[pair.number]}\"", pair.name));
        }

        [Fact]
        public void Tempo_StaysWithin20And260FromATouchADoubleTapAHoldAndTapTempo_WithTheColourRampsEnds()
        {
            // Five double taps of 30 each take 160 to the floor, and a tap and a hold then try to
            // go lower. Two taps 100 ms apart ask for 600 and must be held to 260. A tap and a
            // double tap up then try to pass the ceiling.
            List<string> output = Handset.Run(Repeat("doubletap rbtnDown", 5).Concat(new[] { "show", "tap rbtnDown", "show", "hold rbtnDown 2", "show",
                "tap btnTap", "wait 100", "tap btnTap", "show", "tap rbtnUp", "doubletap rbtnUp", "show" }).ToArray());

            Assert.Equal(new[] { 20, 20, 20, 260, 260 }, output.Shown("txkTempo").Select(Number));
            // These two colours are the ends of the ramp: the one shown at 20 and the one shown at
            // 260.
            Assert.EndsWith("Foreground=#FF00FF00", output.Shown("txkTempo")[0]);
            Assert.EndsWith("Foreground=#FFF00F00", output.Shown("txkTempo")[4]);
        }

        [Fact]
        public void ClickPattern_AccentsBeatsAndSubdivisionsAndAlternatingBars()
        {
            // The script sets 2/4 with two subdivisions at 260. After the run, two steps down
            // clear the subdivision, and ten signature steps from 2/4 reach 3/4-4/4.
            List<string> output = Handset.Run(new[] { "tap rbtnFunctionUp", "tap brdSubdiv", "tap rbtnFunctionUp", "tap rbtnFunctionUp" }
                .Concat(Repeat("doubletap rbtnUp", 4)).Concat(new[] { "tap rbtnStartStop", "wait 1500", "tap rbtnStartStop" })
                .Concat(new[] { "tap rbtnFunctionDown", "tap rbtnFunctionDown", "tap brdBPM" }).Concat(Repeat("tap rbtnFunctionUp", 10))
                .Concat(new[] { "show", "tap rbtnStartStop", "wait 2000", "tap rbtnStartStop" }).ToArray());

            int stop = output.IndexOf("idle detection: Enabled");
            Assert.Contains("txkBPM Text=\"3/4-4/4\"", output);
            // 2/4 with two subdivisions, then 3/4-4/4: A B B, A B B B.
            int a = SecondSet[0], b = SecondSet[1], s = SecondSet[2];
            // The output is cut at the stop, and each part must repeat its pattern from its first
            // click: a s s b s s, then a bar of three followed by a bar of four.
            foreach (var (clicks, pattern) in new[] { (output.Take(stop).Clicks(), new[] { a, s, s, b, s, s }), (output.Skip(stop).Clicks(), new[] { a, b, b, a, b, b, b }) })
            {
                // Each part must hold more than one full pattern and at most 30 clicks.
                Assert.InRange(clicks.Count, pattern.Length + 1, 30);
                Assert.Equal(clicks.Select((click, i) => pattern[i % pattern.Length]), clicks.Select(click => click.Length));
            }
        }

        [Fact]
        public void HelpText_FallsBackToEnUsForACultureThatHasNone()
        {
            // LC_ALL sets the handset's culture to French, yet the English help text must appear.
            List<string> output = Handset.Run(new[] { "tap rbtnHelp", "show" }, culture: "fr_FR.UTF-8");

            Assert.StartsWith("txkHelp Text=\"Start and stop:", output.Shown("txkHelp")[0]);
        }
    }
}
