/*
 * Drives the app end to end, one test for each job a user does, by sending command lines to a
 * fresh handset process through Handset.Run and matching the lines it prints. Those lines are
 * element states from each show, speaker lines that Clicks reads back, and notices for the page,
 * tile and idle detection. Each run starts from no saved settings unless it passes keep, so the
 * settings and overlay tests run the handset several times in a row and read what the earlier runs
 * left. Clicks are told apart by their length in ms, and FirstSet and SecondSet hold the lengths
 * of the two sound sets. The last test instead builds a PopupMessage inside this process and
 * captures Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using Handset;
using Xunit;

namespace TempoStation.Tests
{
    /// <summary>
    /// One test for each job, through the app as the handset starts it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Colours as they end a shown line. Color0 marks an active or chosen element, such as a
        /// running start button, an open tap window or the selected function's border. White marks
        /// the idle state.
        /// </summary>
        internal const string Color0 = "#FFE42107", White = "#FFFFFFFF";

        // The clicks' lengths in ms: accent, beat and subdivision, of the first and the second set.
        internal static readonly int[] FirstSet = { 40, 30, 20 }, SecondSet = { 45, 35, 25 };

        /// <summary>
        /// Reads the number in a shown line's Text attribute, e.g. txkTempo Text="161"
        /// Foreground=... gives 161. A line without one leaves the group empty, so int.Parse throws
        /// and the test fails.
        /// </summary>
        internal static int Number(string shown) => int.Parse(Regex.Match(shown, "Text=\"(\\d+)\"").Groups[1].Value);

        /// <summary>
        /// Builds a run of the same command, such as four double taps, to concatenate into a
        /// script.
        /// </summary>
        internal static string[] Repeat(string line, int times) => Enumerable.Repeat(line, times).ToArray();

        /// <summary>
        /// The signature one step up, the subdivision one step up, and the tempo at 260.
        /// </summary>
        internal static readonly string[] TwoFourWithSubdivisionAt260 = new[] { "tap rbtnFunctionUp", "tap brdSubdiv", "tap rbtnFunctionUp" }
            .Concat(Repeat("doubletap rbtnUp", 4)).ToArray();

        [Fact]
        public void Launch_ShowsTheFirstPageWithItsDefaultsAndTheTile()
        {
            // Only a show is sent, so the theme, tile and page lines checked here are the ones
            // printed at start.
            List<string> output = Handset.Run(new[] { "show" });

            Assert.Contains("theme: dark", output);
            Assert.Contains("tile: Title=\"TempoStation Free\" BackTitle=\"TempoStation Free\"", output);
            Assert.Contains("page: MainPage", output);
            // The defaults are tempo 160, named Allegro, whose beat lasts 60000 / 160 = 375.00 ms,
            // with signature 1/4 and no subdivision.
            foreach (string shown in new[] { "txkTempo Text=\"160\" Foreground=#FF8C7300", "txkTempoName Text=\"Allegro\"", "txkTempoMeasure Text=\"375.00ms\"",
                "txkBPM Text=\"1/4\"", "txkSubdiv Text=\"0\"", "ApplicationTitle2 Text=\"STATION\"", "txkBPM1 Text=\"Signature\"", "txkSubdiv1 Text=\"Subdivision\"",
                "txkVolume1 Text=\"Accent volume\"", "txkVolume2 Text=\"Beat volume\"", "txkLed Text=\"Lights\"", "txkSound Text=\"Second sound\"",
                "btnTap Content=\"Tap\" BorderBrush=" + White, "advMSTxk Text=\"Try MusicStation\"", "advSSTxk Text=\"Try SingingStation\"" })
            {
                Assert.Contains(shown, output);
            }
            // The licence state, as App.CheckTrialState says.
            Assert.False(Phone.Launch().IsTrial);
        }

        [Fact]
        public void StartAndStop_ClicksAtTheTempoOnlyWhileStarted()
        {
            // Three seconds at 160 give about 3000 / 375 = 8 clicks. The second wait and show
            // check that stopping silences the speaker.
            List<string> output = Handset.Run(new[] { "tap rbtnStartStop", "wait 3000", "show", "tap rbtnStartStop", "wait 1000", "show" });

            // Starting disables idle detection and stopping enables it again, so these two lines
            // split the output into the running part and the stopped part.
            int started = output.IndexOf("idle detection: Disabled"), stopped = output.IndexOf("idle detection: Enabled");
            Assert.InRange(started, 0, stopped - 1);
            var clicks = output.Take(stopped).Clicks();
            // 160 a minute, and at 1/4 each beat is an accent.
            Assert.InRange(clicks.Count, 7, 10);
            // Every click is the second set's accent, because the second sound is on by default.
            Assert.All(clicks, click => Assert.Equal(SecondSet[0], click.Length));
            // The mean gap over count - 1 intervals must be near 375 ms, and 340 to 410 allows for
            // timer jitter.
            Assert.InRange((clicks.Last().At - clicks.First().At) / (clicks.Count - 1d), 340, 410);
            Assert.Empty(output.Skip(stopped).Clicks());
            List<string> button = output.Shown("rbtnStartStop");
            // The first show comes while running and the second after the stop.
            Assert.EndsWith(Color0, button[0]);
            Assert.EndsWith(White, button[1]);
        }

        [Fact]
        public void TempoButtons_StepByATouchByADoubleTapAndFasterWhileHeld()
        {
            List<string> output = Handset.Run(new[] { "tap rbtnUp", "show", "doubletap rbtnDown", "doubletap rbtnDown", "show",
                "hold rbtnUp 2", "show", "wait 500", "show", "hold rbtnUp 4", "show" });

            List<int> tempo = output.Shown("txkTempo").Select(Number).ToList();
            // A single tap is one step, from 160 to 161.
            Assert.Equal(161, tempo[0]);
            // Both touches of a double tap are steps too: 161 - 1 - 1 - 28, twice.
            Assert.Equal(101, tempo[1]);
            // At 101 the tempo colour differs from 160's, and the measure is 60000 / 101 = 594.06
            // ms.
            Assert.Contains("txkTempo Text=\"101\" Foreground=#FF51AE00", output);
            Assert.Equal("txkTempoName Text=\"Andante\"", output.Shown("txkTempoName")[1]);
            Assert.Equal("txkTempoMeasure Text=\"594.06ms\"", output.Shown("txkTempoMeasure")[1]);
            // A step at the touch, then one each 200 ms from the hold until the lift, and none after.
            Assert.InRange(tempo[2] - tempo[1], 4, 8);
            // The 500 ms wait after the lift must not move the tempo.
            Assert.Equal(tempo[2], tempo[3]);
            // Held longer, the steps come each 150 ms after a second and each 50 ms after two.
            Assert.InRange(tempo[4] - tempo[3], 22, 40);
        }

        [Fact]
        public void TapTempo_TwoTapsSetTheTempoUntilTheWindowCloses3sAfterTheLastTap()
        {
            // Two taps 500 ms apart ask for about 60000 / 500 = 120, and the time between commands
            // lowers it, hence 100 to 120. The third tap, 2700 ms later and still inside the 3 s
            // window, gives a range of 20 to 22, which matches the last gap alone: 60000 / 2700 ≈
            // 22.
            List<string> output = Handset.Run(new[] { "tap btnTap", "wait 500", "tap btnTap", "show", "wait 2700", "tap btnTap", "show",
                "wait 3500", "show", "tap btnTap", "show" });

            List<int> tempo = output.Shown("txkTempo").Select(Number).ToList();
            Assert.InRange(tempo[0], 100, 120);
            Assert.InRange(tempo[1], 20, 22);
            // The last nine characters are the colour. btnTap is Color0 while the window is open,
            // White after the 3500 ms wait has closed it, and Color0 again once the next tap opens
            // a new one.
            Assert.Equal(new[] { Color0, Color0, White, Color0 }, output.Shown("btnTap").Select(shown => shown.Substring(shown.Length - 9)));
            // After the window closed, a tap opens a new one and sets nothing.
            Assert.Equal(tempo[1], tempo[3]);
        }

        [Fact]
        public void SignatureAndSubdivision_WalkTheirValuesAndRestartTheBarOnAnAccent()
        {
            // After brdSubdiv is chosen, four steps up from 0 end on 3. After brdBPM is chosen,
            // the signature is stepped 3, 8 and 12 times up and then 23 times down.
            List<string> output = Handset.Run(new[] { "tap brdSubdiv", "show" }
                .Concat(Repeat("tap rbtnFunctionUp", 4)).Concat(new[] { "show", "tap brdBPM" })
                .Concat(Repeat("tap rbtnFunctionUp", 3)).Append("show")
                .Concat(Repeat("tap rbtnFunctionUp", 8)).Append("show")
                .Concat(Repeat("tap rbtnFunctionUp", 12)).Append("show")
                .Concat(Repeat("tap rbtnFunctionDown", 23)).Append("show").ToArray());

            Assert.EndsWith(Color0, output.Shown("brdSubdiv")[0]);
            Assert.EndsWith(White, output.Shown("brdBPM")[0]);
            Assert.Equal("txkSubdiv Text=\"3\"", output.Shown("txkSubdiv")[1]);
            // Three steps from 1/4 reach 4/4, eight more reach 3/4-4/4, twelve more reach 9/4-8/4,
            // and 23 back return to 1/4. At 375 ms a beat, 4/4 lasts 1500 ms, 3/4-4/4 lasts 7 ×
            // 375 = 2625 ms and 9/4-8/4 lasts 17 × 375 = 6375 ms.
            Assert.Equal(new[] { "1/4", "1/4", "4/4", "3/4-4/4", "9/4-8/4", "1/4" },
                output.Shown("txkBPM").Select(shown => shown.Split('"')[1]));
            // The bar length of a single and of an alternating signature, at 160.
            Assert.Equal(new[] { "375.00ms", "375.00ms", "1500.00ms", "2625.00ms", "6375.00ms", "375.00ms" },
                output.Shown("txkTempoMeasure").Select(shown => shown.Split('"')[1]));

            // At 70 in 4/4, a change of signature after the second beat makes the third an accent.
            output = Handset.Run(Repeat("doubletap rbtnDown", 3).Concat(Repeat("tap rbtnFunctionUp", 3))
                .Concat(new[] { "tap rbtnStartStop", "wait 1300", "tap rbtnFunctionUp", "wait 800", "tap rbtnStartStop" }).ToArray());
            // Each double tap down takes 30, so 160 becomes 70, and 4/4 is reached from 1/4 in
            // three steps. A beat at 70 lasts about 857 ms, so the run of about 2100 ms holds
            // clicks near 0, 857 and 1714 ms, and the switch at about 1300 ms falls before the
            // third.
            Assert.Equal(new[] { SecondSet[0], SecondSet[1], SecondSet[0] }, output.Clicks().Select(click => click.Length));
        }

        [Fact]
        public void Volumes_TheFirstIsTheAccentsTheSecondTheBeatsAndSubdivisions()
        {
            // sldVolume sets the accent volume and sldVolume2 the rest. The script then sets 2/4
            // with a subdivision at 260, so all three kinds of click sound within the second.
            List<string> output = Handset.Run(new[] { "slide sldVolume 0.5", "slide sldVolume2 0.25" }
                .Concat(TwoFourWithSubdivisionAt260).Concat(new[] { "tap rbtnStartStop", "wait 1000", "tap rbtnStartStop" }).ToArray());

            var clicks = output.Clicks();
            // All three lengths of the second set must be heard.
            Assert.Equal(SecondSet, clicks.Select(click => click.Length).Distinct().OrderByDescending(length => length));
            // Accents must sound at 0.5, and beats and subdivisions at 0.25.
            Assert.All(clicks, click => Assert.Equal(click.Length == SecondSet[0] ? 0.5 : 0.25, click.Volume));
        }

        [Fact]
        public void LightsAndSecondSound_FollowTheirSwitchesBothWays()
        {
            string[] play = { "tap rbtnStartStop", "wait 700", "tap rbtnStartStop", "wait 200" };
            // Turning both switches off and then on again gives three phases: lights with the
            // second sound, no lights with the first sound, then lights with the second sound
            // again.
            List<string> output = Handset.Run(TwoFourWithSubdivisionAt260.Concat(play)
                .Concat(new[] { "tap tsLed", "tap tsSound" }).Concat(play)
                .Concat(new[] { "tap tsLed", "tap tsSound" }).Concat(play).ToArray());

            var stops = output.Select((line, index) => (line, index)).Where(x => x.line == "idle detection: Enabled").Select(x => x.index).ToList();
            // The slices run up to the first stop, between the two stops, and after the second
            // stop.
            var phases = new[] { output.Take(stops[0]), output.Take(stops[1]).Skip(stops[0]), output.Skip(stops[1]) }.Select(Enumerable.ToList).ToList();
            foreach (var (phase, sounds, lit) in new[] { (phases[0], SecondSet, true), (phases[1], FirstSet, false), (phases[2], SecondSet, true) })
            {
                Assert.Equal(sounds, phase.Clicks().Select(click => click.Length).Distinct().OrderByDescending(length => length));
                foreach (string light in new[] { "gridLed1A", "gridLed1B", "gridLed2" })
                {
                    // Each on line carries the clock time, and a phase with the lights off may
                    // have no on line at all.
                    var times = phase.Select(line => Regex.Match(line, "^" + light + @": opacity 1 \(at (\d+) ms\)$")).Where(match => match.Success).ToList();
                    Assert.Equal(lit, times.Any());
                    if (lit)
                    {
                        // Lit for 100 ms.
                        string off = phase.SkipWhile(line => line != times[0].Value).First(line => line.StartsWith(light + ": opacity 0"));
                        // The lit time runs from the first on line to the next off line. The range
                        // 80 to 200 allows for timer delay around the 100 ms.
                        long litFor = long.Parse(Regex.Match(off, @"at (\d+) ms").Groups[1].Value) - long.Parse(times[0].Groups[1].Value);
                        Assert.InRange(litFor, 80, 200);
                    }
                }
            }
        }

        [Fact]
        public void SettingsKept_ClosingAndDeactivatingSaveTheNineSettingsWithTheirTypes()
        {
            // This run changes each saved setting: it starts playback, sets tempo 161, signature
            // 2/4, subdivision 1, both volumes and both switches. Its input then ends, which
            // closes the app.
            Handset.Run(new[] { "tap rbtnStartStop", "tap rbtnUp", "tap rbtnFunctionUp", "tap brdSubdiv", "tap rbtnFunctionUp",
                "slide sldVolume 0.5", "slide sldVolume2 0.25", "tap tsLed", "tap tsSound" });
            // keep leaves the saved file in place, so this start loads it.
            List<string> output = Handset.Run(new[] { "show", "wait 1000" }, keep: true);

            foreach (string shown in new[] { "txkTempo Text=\"161\"", "txkBPM Text=\"2/4\"", "txkSubdiv Text=\"1\"", "brdSubdiv BorderBrush=" + Color0,
                "sldVolume Value=0.5", "sldVolume2 Value=0.25", "tsLed IsChecked=False", "tsSound IsChecked=False" })
            {
                // This is a prefix match, because a shown line can carry more attributes after
                // these.
                Assert.Contains(output, line => line.StartsWith(shown));
            }
            // The running state is kept too, so the start button shows as started.
            Assert.EndsWith(Color0, output.Shown("rbtnStartStop")[0]);
            var clicks = output.Clicks();
            // With the second sound off, only the first set is heard, at the kept volumes.
            Assert.Equal(FirstSet, clicks.Select(click => click.Length).Distinct().OrderByDescending(length => length));
            Assert.All(clicks, click => Assert.Equal(click.Length == FirstSet[0] ? 0.5 : 0.25, click.Volume));
            Assert.DoesNotContain(output, line => line.Contains(": opacity 1"));

            // Left by the Start key, then ended without closing.
            Handset.Run(new[] { "tap rbtnUp", "home", "show", "wait 60000" }, keep: true, until: "page: MainPage");
            // 162 shows that leaving by the Start key saved the step, since that run was killed
            // and not closed.
            output = Handset.Run(new[] { "show" }, keep: true);
            Assert.StartsWith("txkTempo Text=\"162\"", output.Shown("txkTempo")[0]);
        }

        [Fact]
        public void HelpAndAbout_ShowTheHelpTheVersionAndOpenTheContactsThenGoBack()
        {
            // The contact, rate, buy, YouTube and SoundCloud buttons each print what they would
            // open, and back returns to the main page.
            List<string> output = Handset.Run(new[] { "tap rbtnUp", "tap rbtnHelp", "show", "tap contactButton", "tap rateButton",
                "tap buyAppButton", "tap youtubeButton", "tap soundcloudButton", "back", "show" });

            // The lines before the last main-page notice belong to the help page.
            int back = output.LastIndexOf("page: MainPage");
            Assert.InRange(output.IndexOf("page: HelpPage"), 0, back);
            foreach (string shown in new[] { "HelpPivotItem Header=\"Help\"", "AboutPivotItem Header=\"About\"", "ApplicationTitle2 Text=\"STATION\tfree\"",
                "txkVersion Text=\"1.0.0.0\"", "authorTxk Text=\"Made by the TempoStation team.\"",
                "e-mail: to contact@mail.example, subject \"TempoStation feedback/request\"", "store review: this app",
                "store page: YOUR_APP_ID (Applications)", "browser: http://www.youtube.com/user/examplechannel", "browser: https://soundcloud.com/exampleartist" })
            {
                Assert.Contains(shown, output.Take(back));
            }
            Assert.StartsWith("txkHelp Text=\"Start and stop:", output.Shown("txkHelp")[0]);
            // The tempo step made before opening help is still there after back.
            Assert.StartsWith("txkTempo Text=\"161\"", output.Skip(back).ToList().Shown("txkTempo")[0]);
        }

        [Fact]
        public void RateMyAppOverlay_DisablesTheHelpButtonWhileVisible()
        {
            Handset.Run(new string[0]);
            // Launches two to four keep the settings, so the fifth launch below is the one that
            // shows the overlay at its first show.
            for (int launch = 2; launch < 5; launch++) Handset.Run(new string[0], keep: true);
            List<string> output = Handset.Run(new[] { "show", "tap rbtnHelp", "tap FeedbackOverlay", "show", "tap rbtnHelp", "show" }, keep: true);

            Assert.Equal("FeedbackOverlay", output.Shown("FeedbackOverlay")[0]);
            // While the overlay is up, the help button is disabled and a tap on it is refused.
            Assert.EndsWith("IsEnabled=False", output.Shown("rbtnHelp")[0]);
            Assert.Contains("rbtnHelp does not respond", output);
            // Tapping the overlay collapses it and enables help again, so the next tap opens the
            // help page.
            Assert.Equal("FeedbackOverlay Visibility=Collapsed", output.Shown("FeedbackOverlay")[1]);
            Assert.DoesNotContain("IsEnabled", output.Shown("rbtnHelp")[1]);
            Assert.Equal("page: HelpPage", output.Last(line => line.StartsWith("page: ")));
        }

        [Fact]
        public void Adverts_OpenTheirAppsStorePages()
        {
            List<string> output = Handset.Run(new[] { "tap bdrMusicStation", "tap bdrSingingStation" });

            Assert.Contains("store page: MUSIC_STATION_APP_ID (Applications)", output);
            Assert.Contains("store page: SINGING_STATION_APP_ID (Applications)", output);
        }

        [Fact]
        public void RateOrBuyPrompt_YesOpensTheStoreOrTheReviewAndEachAnswerClosesIt()
        {
            // This test runs inside this process: Console.Out is swapped for a StringWriter to
            // capture what is printed, and the finally block restores it.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Popup Open(bool isTrialMessage)
                {
                    var popup = new Popup();
                    // The popup is built and opened on the UI thread through Phone.OnUIThread.
                    Phone.OnUIThread(() => { popup.Child = new PopupMessage(popup, isTrialMessage); popup.IsOpen = true; });
                    return popup;
                }
                // Each case gives the message kind, the button pressed and the store line
                // expected. Only Yes opens anything: the store page for the trial message and the
                // review otherwise.
                foreach (var (trial, answer, opened) in new[] { (true, "btnOk", "store page: this app (Applications)"), (false, "btnOk", "store review: this app"),
                    (true, "btnNo", null), (false, "btnNo", null), (false, "btnDontAskAgain", null) })
                {
                    Popup popup = Open(trial);
                    Phone.Do("show");
                    Phone.Do("tap " + answer);

                    string[] lines = printed.ToString().Split(Environment.NewLine);
                    // The captured text is cleared after each case so that its lines are not read
                    // again by the next one.
                    printed.GetStringBuilder().Clear();
                    Assert.False(popup.IsOpen);
                    // The Don't ask again button shows as collapsed in the trial message and in no
                    // other case.
                    Assert.Equal(trial, lines.Contains("btnDontAskAgain Content=\"Don't ask again\" Visibility=Collapsed"));
                    Assert.Equal(opened, lines.FirstOrDefault(line => line.StartsWith("store ")));
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
