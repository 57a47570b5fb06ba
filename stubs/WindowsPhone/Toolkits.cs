// Stand-in for the two control toolkits of the Windows Phone 8 app: the round button and the
// rate-my-app overlay. See README.md.
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;

namespace Coding4Fun.Toolkit.Controls
{
    public class RoundButton : Button
    {
    }
}

namespace RateMyApp.Controls
{
    /// <summary>
    /// Counts the app's launches and shows itself on the fifth, asking for a review; a tap on it
    /// answers and hides it.
    /// </summary>
    public class FeedbackOverlay : UserControl
    {
        private const string LaunchCount = "FeedbackOverlayLaunchCount";
        private const int ReviewLaunch = 5;

        public event EventHandler VisibilityChanged;

        public FeedbackOverlay()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            int launches = (settings.Contains(LaunchCount) ? (int)settings[LaunchCount] : 0) + 1;
            settings[LaunchCount] = launches;
            // Shown once the page that holds it is up, as a loaded overlay is.
            if (launches == ReviewLaunch)
                Dispatcher.BeginInvoke(new Action(() => Visibility = Visibility.Visible));
            Tap += (sender, e) => Visibility = Visibility.Collapsed;
        }

        internal override void OnVisibilityChanged()
        {
            VisibilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
