using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace TempoStation
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// Ticks every frame once started in InitializeXnaApplication; its handler pumps the XNA
        /// FrameworkDispatcher, which XNA audio in a Silverlight app needs in order to play.
        /// </summary>
        public Microsoft.Xna.Framework.GameTimer FrameworkDispatcherTimer { get; private set; }
        /// <summary>
        /// Stays null until a page assigns it, and SetTSVariables saves nothing while it is null.
        /// </summary>
        public MainPage MainPage { get; set; }

        /// <summary>
        /// Raised only by the IsTrial setter, and only when the value actually changes.
        /// </summary>
        public event EventHandler LicenceInfoChanged;

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard XAML initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // XNA initialization
            InitializeXnaApplication();

            // Runs after InitializeComponent and the phone and XNA setup, so the dark theme is
            // forced regardless of the phone's theme setting.
            ThemeManager.ToDarkTheme();

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Hide the frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = false;

                // Disable the application idle detection by setting the UserIdleDetectionMode property of the
                // application's PhoneApplicationService object to Disabled.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }

        //// Code to execute when the application is launching (eg, from Start)
        //// This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Trial state is rechecked on both launch and reactivation because neither event fires
            // on the other path.
            CheckTrialState();
        }

        //// Code to execute when the application is activated (brought to foreground)
        //// This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {

            CheckTrialState();
        }

        //// Code to execute when the application is deactivated (sent to background)
        //// This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Ensure that required application state is persisted here.
            this.SetTSVariables();

        }

        //// Code to execute when the application is closing (eg, user hit Back)
        //// This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {

            // Closing and Deactivated are exclusive, so both call the same save to cover every way
            // of leaving the app.
            this.SetTSVariables();

        }

        /// <summary>
        /// Writes the current MainPage settings to storage under fixed key names; changing a key
        /// here orphans the value saved under the old name.
        /// </summary>
        private void SetTSVariables()
        {

            // Leaving before any MainPage was assigned saves nothing, so earlier stored values
            // stay as they were.
            if (this.MainPage == null)
                return;

            {
                Utilities.Writekey(Utilities.IsStopped, this.MainPage.IsStopped);
                Utilities.Writekey(Utilities.Tempo, this.MainPage.CurrentTempo);
                Utilities.Writekey(Utilities.Function, this.MainPage.SelectedFunction);
                Utilities.Writekey(Utilities.BPMindex, this.MainPage.BpmIndex);
                Utilities.Writekey(Utilities.SubdivIndex, this.MainPage.SubdivIndex);
                Utilities.Writekey(Utilities.Volume, this.MainPage.CurrentVolume);
                Utilities.Writekey(Utilities.Volume2, this.MainPage.CurrentVolume2);
                Utilities.Writekey(Utilities.IsMetroLedSet, this.MainPage.IsMetroLedSet);
                Utilities.Writekey(Utilities.IsSecondSoundSet, this.MainPage.IsSecondSoundSet);

            }
        }

        //// Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Starts as true, so the buy button is shown until CheckTrialState runs.
        /// </summary>
        private bool _isTrial = true;

        public bool IsTrial
        {
            get
            {
                return _isTrial;
            }
            private set
            {
                // The change is computed before assigning, so setting the same value twice raises
                // no event.
                bool changed = value != _isTrial;
                _isTrial = value;

                if (changed && (LicenceInfoChanged != null))
                {
                    LicenceInfoChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Always sets IsTrial to false, so after launch or activation the app reports itself as
        /// fully licensed.
        /// </summary>
        private void CheckTrialState()
        {
            IsTrial = false;
        }


        #region Phone application initialization

        // Avoid double-initialization
        private bool _phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (_phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // Setting RootVisual is deferred to the first navigation so the splash screen stays up
            // until the first page can render.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            _phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        #region XNA application initialization

        // Do not add any additional code to this method
        private void InitializeXnaApplication()
        {
            // Create a timer for this application
            FrameworkDispatcherTimer = new Microsoft.Xna.Framework.GameTimer();
            FrameworkDispatcherTimer.FrameAction += FrameworkDispatcherFrameAction;
            FrameworkDispatcherTimer.Start();
        }

        // Do not add any additional code to this method
        void FrameworkDispatcherFrameAction(object sender, EventArgs e)
        {
            // The XNA dispatcher must be updated regularly or sound effects and their events
            // stall.
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();
        }

        #endregion
    }
}
