/*
 * Runs a metronome page. A thread-pool loop times each tick with a short sleep followed by a spin
 * on a stopwatch, then plays an accent, beat or subdivision click and asks for an LED flash, while
 * UI handlers change the tempo, meter and subdivision. The tempo setter clamps the value and
 * derives the tick interval, bar length, tempo name and colour. The meter and subdivision index
 * setters parse entries built in SetFunctions into the counts that ManageBeat works against. UI
 * handlers and the playback loop lock the page around bar restarts and beats, and settings are
 * restored once from stored keys before the loop is queued.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;

using System.Windows.Navigation;
using Coding4Fun.Toolkit.Controls;
using System.Linq;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace TempoStation
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Variables

        #region PersonalizationConstants

        /// <summary>
        /// Intervals in ms of the hold-to-repeat timer: 200 when the hold begins, 150 after one
        /// second and 50 after two, so a long hold speeds up to 20 tempo steps per second.
        /// </summary>
        private const double _firstChangeStep = 200;
        private const double _secondChangeStep = 150;
        private const double _thirdChangeStep = 50;
        /// <summary>
        /// Bounds that CurrentTempo clamps every assignment to; the floor of 20 matches the
        /// 3-second tap window, since 60000/3000 = 20.
        /// </summary>
        private const int _minTempo = 20;
        private const int _maxTempo = 260;
        /// <summary>
        /// Amount a double tap on the up or down button moves the tempo, clamped at the bounds.
        /// </summary>
        private const int _bigStep = 28;
        private const int _defaultTempo = 160;
        /// <summary>
        /// Slopes for the tempo colour: from the minimum tempo, green falls and red rises by one
        /// per tempo step (see UpdateTempoColorFromTempo).
        /// </summary>
        private const double _ag = -1;
        private const double _ar = 1;

        #endregion

        #region PageConstructorValues

        /// <summary>
        /// Repeats single tempo steps while a button is held; _changeTimer_Tick shortens its
        /// interval as the hold goes on.
        /// </summary>
        private readonly DispatcherTimer _changeTimer = new DispatcherTimer();
        private ChangeDirections _currentChangeDirection;
        private DateTime _startHoldTime;
        private int _currentTempo;
        /// <summary>
        /// Time between two ticks in ms, subdivisions included; the playback loop waits this long
        /// between ticks.
        /// </summary>
        private double _currentTempoMs;
        /// <summary>
        /// Position of the next tick within a beat: 1 or _currentSubdiv+2 means a main beat, any
        /// other value a subdivision.
        /// </summary>
        private int _currentBeatIndex = 1;
        /// <summary>
        /// Set when playback starts so the loop skips its wait and plays the next tick at once; the
        /// loop clears it after each tick.
        /// </summary>
        private bool _immediateChange;
        /// <summary>
        /// Plain main beats played since the last accent; -1 after ReInit so the next main beat is
        /// an accent.
        /// </summary>
        private int _1BCount = -1;
        /// <summary>
        /// Length in ms of one bar, or of the two bars together for a compound meter; used only for
        /// display.
        /// </summary>
        private double _currentTempoMeasureMs;


        /// <summary>
        /// One instance per click kind: A is the accent, B a plain beat and 2 a subdivision; the
        /// 10A, 10B and 20 set replaces them when the second sound is selected.
        /// </summary>
        private readonly SoundEffectInstance _soundEffect1A;
        private readonly SoundEffectInstance _soundEffect1B;
        private readonly SoundEffectInstance _soundEffect2;
        private readonly SoundEffectInstance _soundEffect10A;
        private readonly SoundEffectInstance _soundEffect10B;
        private readonly SoundEffectInstance _soundEffect20;
        /// <summary>
        /// Ends a tap-tempo sequence after 3 seconds without a tap.
        /// </summary>
        private readonly DispatcherTimer _tapStopTimer = new DispatcherTimer();
        private Stopwatch _tapStopwatch;
        private int _bpmIndex;
        private int _subdivIndex;
        /// <summary>
        /// Beats in the first and second bar of the chosen meter; _currentBpm2 is -1 for a single
        /// meter.
        /// </summary>
        private int _currentBpm1;
        private int _currentBpm2;
        /// <summary>
        /// Which of the two bar counts the current bar uses; toggled between 1 and 2 on each
        /// accent.
        /// </summary>
        private int _currentBpmIndex;
        /// <summary>
        /// Subdivision ticks added after each main beat, from 0 to 3.
        /// </summary>
        private int _currentSubdiv;
        private readonly List<ValueItem> _bpmValues = new List<ValueItem>();
        private readonly List<string> _subdivValues = new List<string>();
        private bool _isStopped;
        private SelectedFunctions _selectedFunction;
        /// <summary>
        /// Volume of the accent click; _currentVolume2 is used for every other click.
        /// </summary>
        private float _currentVolume;
        private float _currentVolume2;
        /// <summary>
        /// Makes OnNavigatedTo restore stored settings only on the first navigation.
        /// </summary>
        private bool _valuesInited;
        /// <summary>
        /// Set once the playback loop is queued so returning to the page does not queue a second
        /// loop; ManageBeat also does nothing while it is false.
        /// </summary>
        private bool _isPlayThreadRunning;

        #endregion

        #region Leds

        /// <summary>
        /// Each LED grid is lit when its timer starts and hidden again on that timer's first tick.
        /// </summary>
        private readonly DispatcherTimer _timerLed1A = new DispatcherTimer();
        private readonly DispatcherTimer _timerLed1B = new DispatcherTimer();
        private readonly DispatcherTimer _timerLed2 = new DispatcherTimer();
        /// <summary>
        /// Written by ManageBeat and read by ManageLed, which runs right after it on the playback
        /// thread.
        /// </summary>
        private LedToBeShown _ledToBeShown;
        private bool _isMetroLedSet;
        private bool _isSecondSound;

        #endregion

        #endregion

        /// <summary>
        /// Builds the page, wires the timers and loads the click sounds; SetFunctions has to fill
        /// the meter and subdivision lists here because OnNavigatedTo indexes them.
        /// </summary>
        public MainPage()
        {
            Utility.Customization.Theme = 0;
            ThemeManager.SetAccentColor(Utility.Customization.Color3);
            InitializeComponent();
            SetText();

            CreateTiles();
            
            ((App)Application.Current).MainPage = this;
            FeedbackOverlay.VisibilityChanged += FeedbackOverlay_VisibilityChanged;
            // All three LED flashes last 100 ms.
            _timerLed1A.Interval = _timerLed1B.Interval = _timerLed2.Interval = TimeSpan.FromMilliseconds(100);
            _changeTimer.Tick += _changeTimer_Tick;
            _tapStopTimer.Tick += _tapStopTimer_Tick;
            _tapStopTimer.Interval = new TimeSpan(0, 0, 3);
            _timerLed1A.Tick += _timerLed1A_Tick;
            _timerLed1B.Tick += _timerLed1B_Tick;
            _timerLed2.Tick += _timerLed2_Tick;
           
            SetFunctions();
            // Each click is read from an embedded WAV resource into one SoundEffectInstance that
            // ManageBeat plays for every tick of that kind.
            if (_soundEffect1A == null)
            {
                using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("TempoStation.Resources.click1A.wav"))
                {
                    _soundEffect1A = SoundEffect.FromStream(str).CreateInstance();
                }
                using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("TempoStation.Resources.click1B.wav"))
                {
                    _soundEffect1B = SoundEffect.FromStream(str).CreateInstance();
                }
                using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("TempoStation.Resources.click2.wav"))
                {
                    _soundEffect2 = SoundEffect.FromStream(str).CreateInstance();
                }
            }
            if (_soundEffect10A == null)
            {
                using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("TempoStation.Resources.click10A.wav"))
                {
                    _soundEffect10A = SoundEffect.FromStream(str).CreateInstance();
                }
                using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("TempoStation.Resources.click10B.wav"))
                {
                    _soundEffect10B = SoundEffect.FromStream(str).CreateInstance();
                }
                using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("TempoStation.Resources.click20.wav"))
                {
                    _soundEffect20 = SoundEffect.FromStream(str).CreateInstance();
                }
            }
        }

        #region Misc

        /// <summary>
        /// Updates the app's first active tile with flip-tile titles and images; any exception is
        /// swallowed so a tile failure cannot stop the page from being built.
        /// </summary>
        private void CreateTiles()
        {
            try
            {
                var activeTile = ShellTile.ActiveTiles.FirstOrDefault();
                if (activeTile != null)
                {
                    var tile = new FlipTileData
                    {
                        Title = "TempoStation Free",
                        BackTitle = "TempoStation Free",
                        BackContent = "",
                        WideBackContent = "",
                        BackBackgroundImage = new Uri("/tileMediumBack.png", UriKind.Relative),
                        WideBackgroundImage = new Uri("/tileLarge.png", UriKind.Relative),
                        WideBackBackgroundImage = new Uri("/tileLargeBack.png", UriKind.Relative)
                    };
                    activeTile.Update(tile);
                }
            }
            catch{}
        }

        /// <summary>
        /// Every assignment, from buttons, tap tempo or restored settings, is clamped to 20..260
        /// and then refreshes the derived values; for example 300 becomes 260 and 5 becomes 20.
        /// </summary>
        public int CurrentTempo
        {
            get { return _currentTempo; }
            set
            {
                if (value < _minTempo)
                {
                    _currentTempo = _minTempo;
                }
                else if (value > _maxTempo)
                {
                    _currentTempo = _maxTempo;
                }
                else
                {
                    _currentTempo = value;
                }
                // These read _currentSubdiv and the meter counts as well, so those must be set
                // before the tempo for the interval and bar length to be right.
                UpdateTimeIntervalFromTempo();
                UpdateTimeMeasureFromTempo();
                UpdateTempoNameFromTempo();
                UpdateTempoColorFromTempo();
                txkTempo.Text = _currentTempo.ToString();
            }
        }

        /// <summary>
        /// The playback loop never ends; stopping only mutes the clicks (volume 0) and suppresses
        /// the LED flashes.
        /// </summary>
        public bool IsStopped
        {
            get { return _isStopped; }
            set
            {
                _isStopped = value;
                if (_isStopped) //Si on arrête
                {
                    // With idle detection back on, the phone may lock its screen again while
                    // nothing is heard.
                    TryEnableUserIdleDetection();
                    rbtnStartStop.BorderBrush = new SolidColorBrush(Colors.White);
                }
                else //Si on démarre
                {
                    // Starting restarts the bar from an accent, makes the loop play the first tick
                    // without waiting, and keeps the screen from locking during playback.
                    ReInit();
                    _immediateChange = true;
                    TryDisableUserIdleDetection();
                    rbtnStartStop.BorderBrush = Utility.Customization.Color0Brush;
                }
            }
        }

        /// <summary>
        /// Chooses whether the function up and down buttons change the meter or the subdivision,
        /// and highlights the matching border.
        /// </summary>
        public SelectedFunctions SelectedFunction
        {
            get { return _selectedFunction; }
            set
            {
                _selectedFunction = value;
                switch (_selectedFunction)
                {
                    case SelectedFunctions.Bpm:
                        brdBPM.BorderBrush = Utility.Customization.Color0Brush;
                        brdSubdiv.BorderBrush = new SolidColorBrush(Colors.White);
                        break;
                    case SelectedFunctions.Subdiv:
                        brdSubdiv.BorderBrush = Utility.Customization.Color0Brush;
                        brdBPM.BorderBrush = new SolidColorBrush(Colors.White);
                        break;
                }
            }
        }

        /// <summary>
        /// Entries are "n" or "a-b"; for example "3-4" gives _currentBpm1 = 3 and _currentBpm2 = 4,
        /// while "5" gives 5 and -1. The bar length is not recomputed here: the function buttons
        /// call ReInit afterwards and OnNavigatedTo sets CurrentTempo afterwards.
        /// </summary>
        public int BpmIndex
        {
            get { return _bpmIndex; }
            set
            {
                _bpmIndex = value;
                txkBPM.Text = _bpmValues[_bpmIndex].Display;
                if (_bpmValues[_bpmIndex].Value.Contains("-"))
                {
                    _currentBpm1 = Int32.Parse(_bpmValues[_bpmIndex].Value.Split('-')[0]);
                    _currentBpm2 = Int32.Parse(_bpmValues[_bpmIndex].Value.Split('-')[1]);
                }
                else
                {
                    _currentBpm1 = Int32.Parse(_bpmValues[_bpmIndex].Value);
                    _currentBpm2 = -1;
                }
            }
        }

        /// <summary>
        /// Entries are "0" to "3", parsed into the number of subdivision ticks per beat.
        /// </summary>
        public int SubdivIndex
        {
            get { return _subdivIndex; }
            set
            {
                _subdivIndex = value;
                txkSubdiv.Text = _subdivValues[_subdivIndex];
                _currentSubdiv = Int32.Parse(_subdivValues[_subdivIndex]);
            }
        }

        /// <summary>
        /// Setting the property moves the slider; the slider's handler writes only the field, so
        /// the two do not call each other in a loop.
        /// </summary>
        public float CurrentVolume
        {
            get { return _currentVolume; }
            set
            {
                _currentVolume = value;
                sldVolume.Value = _currentVolume;
            }
        }

        public float CurrentVolume2
        {
            get { return _currentVolume2; }
            set
            {
                _currentVolume2 = value;
                sldVolume2.Value = _currentVolume2;
            }
        }

        /// <summary>
        /// Same pattern as the volumes: the property drives the toggle, and the toggle's handler
        /// writes only the field.
        /// </summary>
        public bool IsMetroLedSet
        {
            get { return _isMetroLedSet; }
            set
            {
                _isMetroLedSet = value;
                tsLed.IsChecked = _isMetroLedSet;
            }
        }

        public bool IsSecondSoundSet
        {
            get { return _isSecondSound; }
            set
            {
                _isSecondSound = value;
                tsSound.IsChecked = _isSecondSound;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // XNA SoundEffect playback needs FrameworkDispatcher.Update to be pumped in a
            // Silverlight page.
            FrameworkDispatcher.Update();
            // Missing keys fall back to: stopped, meter function selected, first meter and
            // subdivision entries, tempo 160, LED and second sound on, both volumes 1.
            if (!_valuesInited)
            {
                var storedIsStopped = Utilities.Readkey(Utilities.IsStopped);
                IsStopped = storedIsStopped == null || (bool)storedIsStopped;
                var storedFunction = Utilities.Readkey(Utilities.Function);
                SelectedFunction = storedFunction == null ? SelectedFunctions.Bpm : (SelectedFunctions)storedFunction;
                // BpmIndex and SubdivIndex are restored before CurrentTempo so its setter derives
                // the interval and bar length from the loaded meter and subdivision.
                var storedBpmIndex = Utilities.Readkey(Utilities.BPMindex);
                BpmIndex = storedBpmIndex == null ? 0 : (int)storedBpmIndex;
                var storedSubdivIndex = Utilities.Readkey(Utilities.SubdivIndex);
                SubdivIndex = storedSubdivIndex == null ? 0 : (int)storedSubdivIndex;
                var storedTempo = Utilities.Readkey(Utilities.Tempo);
                CurrentTempo = storedTempo == null ? _defaultTempo : (int)storedTempo;
                var storedIsMetroLedSet = Utilities.Readkey(Utilities.IsMetroLedSet);
                IsMetroLedSet = storedIsMetroLedSet == null || (bool)storedIsMetroLedSet;
                var storedIsSecondSoundSet = Utilities.Readkey(Utilities.IsSecondSoundSet);
                IsSecondSoundSet = storedIsSecondSoundSet == null || (bool)storedIsSecondSoundSet;
                var storedVolume = Utilities.Readkey(Utilities.Volume);
                CurrentVolume = storedVolume == null ? 1 : (float)storedVolume;
                var storedVolume2 = Utilities.Readkey(Utilities.Volume2);
                CurrentVolume2 = storedVolume2 == null ? 1 : (float)storedVolume2;
                _valuesInited = true;
            }
            // PlayMetronome loops forever on a pool thread, so this flag is what keeps later
            // navigations from queuing another loop.
            if (!_isPlayThreadRunning)
            {
                AsyncOperation asyncOperation=AsyncOperationManager.CreateOperation(null);
                ThreadPool.QueueUserWorkItem(new WaitCallback(PlayMetronome),asyncOperation);
                _isPlayThreadRunning=true;
            }
        }

        #region UpdateMisc

        private void UpdateTimeIntervalFromTempo()
        {
            // For example, tempo 120 with 1 subdivision gives 60000/(120*2) = 250 ms per tick;
            // with no subdivision it is 500 ms.
            _currentTempoMs = (60000d/(_currentTempo*(_currentSubdiv + 1)));
        }

        private void UpdateTempoColorFromTempo()
        {
            // Green is 275 - tempo and red is tempo - 20, so 20 shows pure green (0,255), 160
            // shows (140,115) and 260 shows (240,15).
            var g = _ag * CurrentTempo + 255 - _ag * _minTempo;
            var r = _ar * CurrentTempo - _minTempo;
            txkTempo.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)r, (byte)g, 0));
        }

        private void UpdateTimeMeasureFromTempo()
        {
            // Beat length times the beats in the bar, or in both bars for a compound meter: at
            // 160, "4" gives 375*4 = 1500.00ms and "3-4" gives 375*7 = 2625.00ms.
            if (_currentBpm2 == -1)
            {
                _currentTempoMeasureMs = (60000/(double)_currentTempo)*_currentBpm1;
            }
            else
            {
                _currentTempoMeasureMs = (60000/(double)_currentTempo)*(_currentBpm1 + _currentBpm2);
            }
            txkTempoMeasure.Text = String.Format("{0:0.00}ms", Math.Round(_currentTempoMeasureMs, 2));
        }

        private void UpdateTempoNameFromTempo()
        {
            // Upper bounds are exclusive: 40 is Grave and 41 Largo, 168 is Allegro and 169 Presto.
            if (_currentTempo < 41)
            {
                txkTempoName.Text = "Grave";
            }
            else if (_currentTempo < 61)
            {
                txkTempoName.Text = "Largo";
            }
            else if (_currentTempo < 67)
            {
                txkTempoName.Text = "Larghetto";
            }
            else if (_currentTempo < 77)
            {
                txkTempoName.Text = "Adagio";
            }
            else if (_currentTempo < 109)
            {
                txkTempoName.Text = "Andante";
            }
            else if (_currentTempo < 121)
            {
                txkTempoName.Text = "Moderato";
            }
            else if (_currentTempo < 169)
            {
                txkTempoName.Text = "Allegro";
            }
            else if (_currentTempo < 201)
            {
                txkTempoName.Text = "Presto";
            }
            else
            {
                txkTempoName.Text = "Prestissimo";
            }
        }

        /// <summary>
        /// Converts a gap between taps in ms into beats per minute, truncating: 400 ms gives 150
        /// and 3000 ms gives 20.
        /// </summary>
        private static int GetTempoFromTimeInterval(double timeInterval)
        {
            return (int) (60000/timeInterval);
        }

        #endregion

        #endregion

        #region Events

        #region ChangeTimer

        /// <summary>
        /// After one second of holding, the interval drops to 150 ms, after two seconds to 50 ms;
        /// Stop then Start restarts the timer so the new interval takes effect. Past two seconds
        /// both branches run on every tick and the second one wins.
        /// </summary>
        private void _changeTimer_Tick(object sender, EventArgs e)
        {
            DateTime currentDateTime = DateTime.Now;
            if (currentDateTime.Subtract(_startHoldTime) >= TimeSpan.FromSeconds(1))
            {
                _changeTimer.Interval = TimeSpan.FromMilliseconds(_secondChangeStep);
                _changeTimer.Stop();
                _changeTimer.Start();
            }
            if (DateTime.Now.Subtract(_startHoldTime) >= TimeSpan.FromSeconds(2))
            {
                _changeTimer.Interval = TimeSpan.FromMilliseconds(_thirdChangeStep);
                _changeTimer.Stop();
                _changeTimer.Start();
            }
            // Steps by one in the direction set by the last ManipulationStarted, stopping at the
            // bound.
            if (_currentChangeDirection == ChangeDirections.Down)
            {
                if (CurrentTempo != _minTempo)
                {
                    CurrentTempo -= 1;
                }
            }
            else
            {
                if (CurrentTempo != _maxTempo)
                {
                    CurrentTempo += 1;
                }
            }
        }

        #endregion

        #region Down

        /// <summary>
        /// Jumps down by 28, clamped; for example 40 - 28 = 12 becomes 20.
        /// </summary>
        private void rbtnDown_DoubleTap(object sender, GestureEventArgs e)
        {
            if (CurrentTempo != _minTempo)
            {
                int tempo = CurrentTempo - _bigStep;
                CurrentTempo = tempo < _minTempo ? _minTempo : tempo;
            }
        }

        /// <summary>
        /// A touch steps once straight away; if it becomes a hold, rbtnDown_Hold starts the repeat
        /// timer, and lifting the finger stops it.
        /// </summary>
        private void rbtnDown_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            _currentChangeDirection = ChangeDirections.Down;
            if (CurrentTempo != _minTempo)
            {
                CurrentTempo -= 1;
            }
        }

        private void rbtnDown_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            _changeTimer.Stop();
        }

        private void rbtnDown_Hold(object sender, GestureEventArgs e)
        {
            // The hold start time lets _changeTimer_Tick speed up the repeat as the hold lasts
            // longer.
            _startHoldTime = DateTime.Now;
            _changeTimer.Interval = TimeSpan.FromMilliseconds(_firstChangeStep);
            _changeTimer.Start();
        }

        #endregion

        #region Up

        /// <summary>
        /// Jumps up by 28, clamped; for example 250 + 28 = 278 becomes 260.
        /// </summary>
        private void RbtnUp_OnDoubleTap(object sender, GestureEventArgs e)
        {
            if (CurrentTempo != _maxTempo)
            {
                int tempo = CurrentTempo + _bigStep;
                CurrentTempo = tempo > _maxTempo ? _maxTempo : tempo;
            }
        }

        /// <summary>
        /// Mirror of the down button: one immediate step, with rbtnUp_Hold starting the repeat and
        /// completion stopping it.
        /// </summary>
        private void rbtnUp_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            _currentChangeDirection = ChangeDirections.Up;
            if (CurrentTempo != _maxTempo)
            {
                CurrentTempo += 1;
            }
        }

        private void rbtnUp_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            _changeTimer.Stop();
        }

        private void rbtnUp_Hold(object sender, GestureEventArgs e)
        {
            _startHoldTime = DateTime.Now;
            _changeTimer.Interval = TimeSpan.FromMilliseconds(_firstChangeStep);
            _changeTimer.Start();
        }

        #endregion

        #endregion

        #region Init

        /// <summary>
        /// Fills the labels from localised resources.
        /// </summary>
        private void SetText()
        {
            advMSTxk.Text = AppResources.MusicStationAdvert;
            advSSTxk.Text = AppResources.SingingStationAdvert;
            btnTap.Content = AppResources.TextTap;
            txkBPM1.Text = AppResources.TextBPM;
            txkSubdiv1.Text = AppResources.TextSubdiv;
            txkVolume1.Text = AppResources.TextVolumeHi;
            txkVolume2.Text = AppResources.TextVolumeLow;
            txkLed.Text = AppResources.TextLed;
            txkSound.Text = AppResources.TextSound;
            ApplicationTitle2.Text = "STATION";
        }

        private void SetFunctions()
        {
            // Adds 9 single meters "1/4" to "9/4" at indices 0 to 8; the next loop adds, for each
            // i from 2 to 8, the pairs i-(i+1) and (i+1)-i, for 23 entries in all.
            for (int i = 1; i < 10; i++)
            {
                _bpmValues.Add(new ValueItem {Display = String.Format("{0}/4", i), Value = i.ToString()});
            }
            for (int i = 2; i < 9; i++)
            {
                _bpmValues.Add(new ValueItem { Display = String.Format("{0}/4-{1}/4", i, i+1), Value = String.Format("{0}-{1}", i, i+1)});
                _bpmValues.Add(new ValueItem { Display = String.Format("{0}/4-{1}/4", i+1, i), Value = String.Format("{0}-{1}", i+1, i )});
            }
            for (int i = 0; i < 4; i++)
            {
                _subdivValues.Add(i.ToString());
            }
        }

        #endregion

        #region Play

        /// <summary>
        /// Runs on a pool thread for the life of the page. Each tick waits the tick interval, then
        /// plays the tick under the page lock and flashes its LED. For a 500 ms tick it sleeps
        /// about 167 ms and spins for the rest.
        /// </summary>
        private void PlayMetronome(object obj)
        {
            Stopwatch stopwatch=Stopwatch.StartNew();
            while (true)
            {
                if (!_immediateChange)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(_currentTempoMs/3)); //Thread sleep moins précis
                    // Spins until the full interval has passed, ending early when playback is
                    // started so the first beat sounds at once.
                    do
                    {
                    } while (stopwatch.ElapsedMilliseconds < _currentTempoMs && !_immediateChange);
                }
                // Restarting before the tick is played measures the next interval from this tick's
                // start, so time spent in ManageBeat and ManageLed does not lengthen it.
                stopwatch = Stopwatch.StartNew();
                // Under the page's lock, so a ReInit from the UI thread lands between two beats.
                lock (this)
                {
                    ManageBeat();
                }
                ManageLed();

                // Cleared after the tick so the following ticks wait again.
                _immediateChange = false;
            }
        }

        /// <summary>
        /// Plays one tick: on a main beat an accent or plain beat chosen from the bar counts,
        /// otherwise a subdivision click, and records which LED to flash.
        /// </summary>
        private void ManageBeat()
        {
            if (!_isPlayThreadRunning)
            {
                return;
            }
            // With _currentSubdiv subdivisions a beat spans _currentSubdiv+1 ticks. Index 1 is the
            // beat and indices 2.._currentSubdiv+1 are subdivisions. The other branch increments
            // the index, so it reaches _currentSubdiv+2, which marks the next main beat. From
            // there the last line of the main-beat branch sets it to 2, the first subdivision. With
            // no subdivision 2 equals _currentSubdiv+2, and that line alternates 1 and 2.
            if (_currentBeatIndex == 1 || _currentBeatIndex == _currentSubdiv + 2) //1 ou 2
            {
                // Beat count of the current bar: the first count when _currentBpmIndex is 1,
                // otherwise the second, falling back to the first for a single meter.
                int bpm = _currentBpmIndex == 1 ? _currentBpm1 : (_currentBpm2 == -1 ? _currentBpm1 : _currentBpm2);
                // Accent when the bar's plain beats are used up or after a reset. With "3":
                // accent, count 0; beat, count 1; beat, count 2; then 2 == 3-1 gives the next
                // accent, three beats per bar. With "1" every main beat is an accent.
                if (_1BCount == bpm - 1 || _1BCount == -1)
                {
                    // Toggling on each accent alternates bar lengths for compound meters; after
                    // ReInit it goes from 2 to 1, so with "2-3" the bars run 2, 3, 2, 3.
                    _currentBpmIndex = _currentBpmIndex == 1 ? 2 : 1;
                    if (_isSecondSound)
                    {
                        if (!_soundEffect10A.IsDisposed)
                        {
                            // The accent uses the first volume slider; the plain beat and the
                            // subdivision use the second.
                            _soundEffect10A.Volume = IsStopped ? 0 : CurrentVolume;
                            _soundEffect10A.Play();
                        }
                    }
                    else
                    {
                        if (!_soundEffect1A.IsDisposed)
                        {
                            _soundEffect1A.Volume = IsStopped ? 0 : CurrentVolume;
                            _soundEffect1A.Play();
                        }
                    }
                    _ledToBeShown = LedToBeShown.Led1A;
                    _1BCount = 0;
                }
                else
                {
                    if (_isSecondSound)
                    {
                        if (!_soundEffect10B.IsDisposed)
                        {
                            _soundEffect10B.Volume = IsStopped ? 0 : CurrentVolume2;
                            _soundEffect10B.Play();
                        }
                    }
                    else
                    {
                        if (!_soundEffect1B.IsDisposed)
                        {
                            _soundEffect1B.Volume = IsStopped ? 0 : CurrentVolume2;
                            _soundEffect1B.Play();
                        }
                    }
                    _ledToBeShown = LedToBeShown.Led1B;
                    _1BCount++;
                }
                _currentBeatIndex = _currentBeatIndex == 2 ? 1 : 2;
            }
            else //subdiv
            {
                // Subdivision ticks play their own click at the second volume.
                if (_isSecondSound)
                {
                    if (!_soundEffect20.IsDisposed)
                    {
                        _soundEffect20.Volume = IsStopped ? 0 : CurrentVolume2;
                        _soundEffect20.Play();
                    }
                }
                else
                {
                    if (!_soundEffect2.IsDisposed)
                    {
                        _soundEffect2.Volume = IsStopped ? 0 : CurrentVolume2;
                        _soundEffect2.Play();
                    }
                }
                _ledToBeShown = LedToBeShown.Led2;

                // Counts up through the subdivisions toward _currentSubdiv+2, which the next tick
                // treats as a main beat.
                _currentBeatIndex++;
            }
        }

        /// <summary>
        /// Runs on the playback thread right after ManageBeat; shows nothing while stopped or with
        /// the LED option off, otherwise lights the grid chosen for this tick.
        /// </summary>
        private void ManageLed()
        {
            if (IsStopped)
            {
                return;
            }
            if (!IsMetroLedSet)
            {
                return;
            }
            switch (_ledToBeShown)
            {
                case LedToBeShown.Led1A:
                    SafeChangeVisibility(gridLed1A, _timerLed1A, true);
                    break;
                case LedToBeShown.Led1B:
                    SafeChangeVisibility(gridLed1B, _timerLed1B, true);
                    break;
                case LedToBeShown.Led2:
                    SafeChangeVisibility(gridLed2, _timerLed2, true);
                    break;
            }
        }

        #endregion

        #region UI Changes

        /// <summary>
        /// Hands the grid, its timer and the new state to Utilities.SafeUpdateUI as an object array
        /// that ChangeVisibility unpacks by position.
        /// </summary>
        private void SafeChangeVisibility(Grid grid, DispatcherTimer timer, bool isVisible)
        {
            Utilities.SafeUpdateUI(this, ChangeVisibility, new object[] {grid, timer, isVisible});
        }

        /// <summary>
        /// Showing starts the grid's timer and sets opacity 1; that timer's tick calls back with
        /// false, which stops the timer and sets opacity 0, so each flash lasts about one 100 ms
        /// interval.
        /// </summary>
        private static void ChangeVisibility(params object[] args)
        {
            if ((bool) args[2])
            {
                ((DispatcherTimer) args[1]).Start();
            }
            else
            {
                ((DispatcherTimer) args[1]).Stop();
            }
            ((Grid) args[0]).Opacity = (bool) args[2] ? 1 : 0;
        }

        #region TimerManagement

        /// <summary>
        /// Each LED timer's first tick hides its grid and stops itself.
        /// </summary>
        private void _timerLed2_Tick(object sender, EventArgs e)
        {
            SafeChangeVisibility(gridLed2, _timerLed2, false);
        }

        private void _timerLed1B_Tick(object sender, EventArgs e)
        {
            SafeChangeVisibility(gridLed1B, _timerLed1B, false);
        }

        private void _timerLed1A_Tick(object sender, EventArgs e)
        {
            SafeChangeVisibility(gridLed1A, _timerLed1A, false);
        }

        /// <summary>
        /// Keeps the screen on while playing; if the setting cannot be changed the exception is
        /// ignored and playback goes on.
        /// </summary>
        private void TryDisableUserIdleDetection()
        {
            try
            {
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            catch
            {
            }
        }

        private void TryEnableUserIdleDetection()
        {
            try
            {
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
            }
            catch
            {
            }
        }

        #endregion

        #endregion

        #region Misc

        /// <summary>
        /// Restarts bar counting so the next main beat is an accent, then recomputes the interval
        /// and bar length because the subdivision or meter may just have changed.
        /// </summary>
        private void ReInit()
        {
            lock (this)
            {
                _1BCount = -1;
                _currentBeatIndex = 1;
                // Set to 2 so the reset accent toggles it to 1 and the first full bar uses the
                // first count.
                _currentBpmIndex = 2;
            }
            UpdateTimeIntervalFromTempo();
            UpdateTimeMeasureFromTempo();
        }

        #endregion

        #region Button Events

        private void FeedbackOverlay_VisibilityChanged(object sender, EventArgs e)
        {
            // The help button is disabled while the feedback overlay is showing.
            rbtnHelp.IsEnabled = FeedbackOverlay.Visibility != Visibility.Visible;
        }

        private void RbtnStartStop_Tap(object sender, GestureEventArgs e)
        {
            IsStopped = !IsStopped;
        }

        private void _tapStopTimer_Tick(object sender, EventArgs e)
        {
            // Three seconds without a tap ends the sequence; the next tap starts a new one instead
            // of setting a tempo.
            btnTap.BorderBrush = new SolidColorBrush(Colors.White);
            _tapStopTimer.Stop();
            _tapStopwatch.Stop();
        }

        private void BrdBpm_Tap(object sender, GestureEventArgs e)
        {
            SelectedFunction = SelectedFunctions.Bpm;
        }

        private void BrdSubdiv_Tap(object sender, GestureEventArgs e)
        {
            SelectedFunction = SelectedFunctions.Subdiv;
        }

        private void RbtnFonctionUp_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // The lock is on the page, as in the playback thread, so a beat sees the new values
            // and the restarted bar together.
            lock (this)
            {
                switch (SelectedFunction)
                {
                    case SelectedFunctions.Bpm:
                        // At the last entry the index stays put, but ReInit still restarts the
                        // bar.
                        if (BpmIndex != _bpmValues.Count - 1)
                        {
                            BpmIndex += 1;
                        }
                        break;
                    case SelectedFunctions.Subdiv:
                        if (SubdivIndex != _subdivValues.Count - 1)
                        {
                            SubdivIndex += 1;
                        }
                        break;
                }
                ReInit();
            }
        }

        private void RbtnFunctionDown_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            lock (this)
            {
                switch (SelectedFunction)
                {
                    case SelectedFunctions.Bpm:
                        // At the first entry the index stays put, but ReInit still restarts the
                        // bar.
                        if (BpmIndex != 0)
                        {
                            BpmIndex -= 1;
                        }
                        break;
                    case SelectedFunctions.Subdiv:
                        if (SubdivIndex != 0)
                        {
                            SubdivIndex -= 1;
                        }
                        break;
                }
                ReInit();
            }
        }

        /// <summary>
        /// The first tap only starts a sequence and highlights the button; each later tap within 3
        /// seconds sets the tempo from the gap since the previous tap, so taps 500 ms apart give
        /// 120.
        /// </summary>
        private void BtnTap_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (_tapStopTimer.IsEnabled)
            {
                CurrentTempo = GetTempoFromTimeInterval(_tapStopwatch.ElapsedMilliseconds);
            }
            else
            {
                _tapStopTimer.Start();
                btnTap.BorderBrush = Utility.Customization.Color0Brush;
            }
            _tapStopwatch = Stopwatch.StartNew();
            // Stop then Start restarts the 3-second window from this tap.
            _tapStopTimer.Stop();
            _tapStopTimer.Start();
        }

        private void SldVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Writes the field only; going through CurrentVolume would set the slider again.
            _currentVolume = (float) e.NewValue;
        }

        private void sldVolume2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _currentVolume2 = (float) e.NewValue;
        }

        private void BdrMusicStation_OnTap(object sender, GestureEventArgs e)
        {
            // Opens the store detail page for the advertised app.
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask
            {
                ContentIdentifier = "MUSIC_STATION_APP_ID",
                ContentType = MarketplaceContentType.Applications
            };
            marketplaceDetailTask.Show();
        }

        private void BdrSingingStation_OnTap(object sender, GestureEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask
            {
                ContentIdentifier = "SINGING_STATION_APP_ID",
                ContentType = MarketplaceContentType.Applications
            };
            marketplaceDetailTask.Show();
        }

        private void RbtnHelp_Tap(object sender, GestureEventArgs e)
        {
            // Opens the help page.
            NavigationService.Navigate(new Uri("/HelpPage.xaml", UriKind.Relative));
        }

        private void TsLed_Checked(object sender, RoutedEventArgs e)
        {
            // Copies the toggle state into the field directly, bypassing IsMetroLedSet, which
            // would set the toggle again.
            _isMetroLedSet = tsLed.IsChecked.Value;
        }

        private void TsSound_OnChecked(object sender, RoutedEventArgs e)
        {
            // Copies the toggle state into the field directly; ManageBeat reads it on the next
            // main beat to pick the click set.
            _isSecondSound = tsSound.IsChecked.Value;
        }
        #endregion
    }
}
