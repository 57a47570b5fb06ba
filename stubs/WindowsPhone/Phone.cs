// Stand-in for the Windows Phone 8 platform (Microsoft.Phone: pages and their navigation, the
// application service, the tile and the phone's tasks): only the members that the app calls. The
// phone's tasks print what the phone would open. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);

        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> _backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Creates the page named by the x:Class of the app's XAML at source ("/Page.xaml") and
        /// shows it.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Assembly app = Application.Current.GetType().Assembly;
            Stream xaml = app.GetManifestResourceStream(source.OriginalString.TrimStart('/'));
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            string page = XElement.Load(xaml).Attribute(XamlLoader.X + "Class").Value;
            if (Content != null) _backStack.Push((PhoneApplicationPage)Content);
            // The new page is shown and its OnNavigatedTo has run before Navigate returns, unlike
            // the phone's frame, which navigates asynchronously and raises Navigated later.
            Show((PhoneApplicationPage)Activator.CreateInstance(app.GetType(page, true)), NavigationMode.New);
            return true;
        }

        /// <summary>
        /// The Back key: shows the previous page again; false on the first page.
        /// </summary>
        internal bool GoBack()
        {
            // A frame with no previous page gives false here, unlike the phone's GoBack, which
            // returns nothing and throws InvalidOperationException in that case.
            if (_backStack.Count == 0) return false;
            Show(_backStack.Pop(), NavigationMode.Back);
            return true;
        }

        private void Show(PhoneApplicationPage page, NavigationMode mode)
        {
            var e = new NavigationEventArgs { NavigationMode = mode };
            (Content as PhoneApplicationPage)?.NavigatedFrom(e);
            page.NavigationService = new NavigationService(this);
            Content = page;
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
        }
    }

    public enum PageOrientation
    {
        Landscape
    }

    public class Pivot : Control
    {
        internal readonly List<object> Items = new List<object>();
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        private bool? _isChecked = false;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
            }
        }

        public event EventHandler<RoutedEventArgs> Checked, Unchecked;

        internal override void OnTap()
        {
            IsChecked = IsChecked != true;
            base.OnTap();
        }
    }

    public static class ThemeManager
    {
        public static void ToDarkTheme()
        {
            Console.WriteLine("theme: dark");
        }

        public static void SetAccentColor(Color color)
        {
            Console.WriteLine("theme: accent colour " + color);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        private IdleDetectionMode _userIdleDetectionMode;

        public static PhoneApplicationService Current { get; private set; }

        public PhoneApplicationService()
        {
            Current = this;
        }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public IdleDetectionMode UserIdleDetectionMode
        {
            get { return _userIdleDetectionMode; }
            set
            {
                if (_userIdleDetectionMode == value) return;
                _userIdleDetectionMode = value;
                Console.WriteLine("idle detection: " + value);
            }
        }

        // What the handset does to the app; leaving it saves the settings.
        internal void Launch() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void Activate() => Activated?.Invoke(this, new ActivatedEventArgs());

        internal void Deactivate()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        internal void Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }

    /// <summary>
    /// The app's tile on the Start screen: ActiveTiles holds its primary tile, which shows the
    /// titles of its last update.
    /// </summary>
    public sealed class ShellTile
    {
        public static IEnumerable<ShellTile> ActiveTiles { get; } = new[] { new ShellTile() };

        public void Update(FlipTileData data)
        {
            // Only the titles are printed; the back content and the images of the data are ignored
            // here, unlike the phone, which shows them on the tile.
            Console.WriteLine($"tile: Title=\"{data.Title}\" BackTitle=\"{data.BackTitle}\"");
        }
    }

    public class FlipTileData
    {
        public string Title { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public string WideBackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Console.WriteLine($"store page: {ContentIdentifier ?? "this app"} ({ContentType})");
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("store review: this app");
        }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }

        public void Show()
        {
            Console.WriteLine($"e-mail: to {To}, subject \"{Subject}\"");
        }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.WriteLine("browser: " + Uri);
        }
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs()
        {
        }

        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs()
        {
        }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }
    }
}
