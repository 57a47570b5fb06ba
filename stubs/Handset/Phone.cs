// Stand-in for the Windows Phone handset: it launches the app as the phone does, hands it the
// gestures typed on standard input, one a line, and prints what the screen shows. The platform's
// stand-in (stubs/WindowsPhone) prints what the speaker and the phone's tasks do. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using TempoStation;

namespace Handset
{
    public static class Phone
    {
        // What "show" prints of each named element, where it has it.
        private static readonly string[] Shown = { "Text", "Content", "Header", "Value", "IsChecked", "IsEnabled", "Visibility", "Opacity", "BorderBrush", "Foreground" };

        private static App _app;

        public static void Main()
        {
            Launch();
            OpenFirstPage();
            while (Do(Console.ReadLine() ?? "back"))
            {
            }
        }

        /// <summary>
        /// Creates the app in its own folder and raises Launching.
        /// </summary>
        public static App Launch()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            OnUIThread(() => _app = new App());
            OnUIThread(PhoneApplicationService.Current.Launch);
            return _app;
        }

        /// <summary>
        /// Opens the page of the manifest's DefaultTask; from then on, the lights are printed.
        /// </summary>
        private static void OpenFirstPage()
        {
            string page = XDocument.Load("WMAppManifest.xml").Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            OnUIThread(() => _app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative)));
            UIElement.OpacityChanged = element => Console.WriteLine(FormattableString.Invariant(
                $"{((FrameworkElement)element).Name}: opacity {element.Opacity} (at {Dispatcher.Clock.ElapsedMilliseconds} ms)"));
        }

        public static void OnUIThread(Action action)
        {
            Dispatcher.UI.Invoke(action);
        }

        /// <summary>
        /// Runs one typed line; false once the app has closed.
        /// </summary>
        public static bool Do(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null:
                        return true;
                    case "wait":
                        Thread.Sleep(int.Parse(words[1]));
                        return true;
                    case "show":
                        OnUIThread(Show);
                        return true;
                    case "home":
                        OnUIThread(PhoneApplicationService.Current.Deactivate);
                        OnUIThread(PhoneApplicationService.Current.Activate);
                        return true;
                    case "back":
                        bool back = false;
                        OnUIThread(() => back = _app.RootFrame.GoBack());
                        if (!back) OnUIThread(PhoneApplicationService.Current.Close);
                        return back;
                    case "tap":
                    case "doubletap":
                    case "hold":
                    case "slide":
                        Touch(words);
                        return true;
                }
                Console.WriteLine($"unknown command: {line}");
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                Console.WriteLine($"cannot {line}: {e.Message}");
            }
            return true;
        }

        private static void Touch(string[] words)
        {
            UIElement element = null;
            OnUIThread(() => element = Screens().Select(screen => screen.FindName(words[1])).OfType<UIElement>().FirstOrDefault());
            if (element == null)
            {
                Console.WriteLine($"no element {words[1]} on the screen");
                return;
            }
            if (element is Control { IsEnabled: false } || element.Visibility == Visibility.Collapsed)
            {
                Console.WriteLine($"{words[1]} does not respond");
                return;
            }
            switch (words[0])
            {
                case "tap":
                    OnUIThread(() => { element.Touch(); element.Lift(); element.OnTap(); });
                    break;
                case "doubletap":
                    OnUIThread(() => { element.Touch(); element.Lift(); element.OnTap(); });
                    OnUIThread(() => { element.Touch(); element.Lift(); element.OnDoubleTap(); });
                    break;
                case "hold":
                    double seconds = double.Parse(words[2], CultureInfo.InvariantCulture);
                    OnUIThread(element.Touch);
                    Thread.Sleep(1000);
                    OnUIThread(element.OnHold);
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, seconds - 1)));
                    OnUIThread(element.Lift);
                    break;
                case "slide":
                    // A slide sets the Slider's Value in one step and raises no touch or
                    // manipulation events, unlike a finger dragging the thumb on a phone, which
                    // also starts and completes a manipulation.
                    OnUIThread(() => ((Slider)element).Value = double.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
            }
        }

        /// <summary>
        /// The current page and the popups open over it.
        /// </summary>
        private static IEnumerable<FrameworkElement> Screens()
        {
            return new[] { _app?.RootFrame.Content }.Concat(Popup.Opened.Select(popup => popup.Child)).OfType<FrameworkElement>();
        }

        private static void Show()
        {
            Console.WriteLine("page: " + _app?.RootFrame.Content?.GetType().Name);
            foreach (FrameworkElement element in Screens().SelectMany(screen => screen.Names))
            {
                var text = new StringBuilder(element.Name);
                foreach (string property in Shown)
                {
                    object value = element.GetType().GetProperty(property)?.GetValue(element);
                    if (value == null || value is UIElement || value.Equals(Visibility.Visible) || property == "Opacity" && value.Equals(1d) || property == "IsEnabled" && value.Equals(true))
                        continue;
                    text.Append(' ').Append(property).Append('=').Append(value is string s
                        ? "\"" + s.Replace("\r", "").Replace("\n", "\\n") + "\""
                        : Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                Console.WriteLine(text);
            }
        }
    }
}
