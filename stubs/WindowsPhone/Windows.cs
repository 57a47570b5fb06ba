// Stand-in for the Windows Phone 8 platform (Silverlight's System.Windows): only the members that
// the app calls, each doing what its caller needs. See README.md.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public UIElement RootVisual { get; set; }

        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public Application()
        {
            Current = this;
        }

        /// <summary>
        /// Builds the element tree of the XAML that the component's assembly embeds under the path
        /// of resourceLocator ("/Assembly;component/Path.xaml").
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString.Split(";component/")[1];
            using (Stream xaml = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                XamlLoader.Load(component, xaml);
            }
        }

        internal void OnUnhandledException()
        {
            // The arguments carry neither the exception nor a Handled flag in this stub, unlike
            // Silverlight's, which have ExceptionObject and Handled; the dispatcher goes on and
            // prints the exception whatever the handlers do.
            UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs());
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// The one UI thread that owns every element.
        /// </summary>
        public Dispatcher Dispatcher => Dispatcher.UI;

        public object GetValue(DependencyProperty dp)
        {
            return _values.TryGetValue(dp, out object value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            _values[dp] = value;
        }
    }

    public sealed class DependencyProperty
    {
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name, property type and owner are ignored, and the metadata holds only a
            // default, so no change callback ever runs in this stub, unlike Silverlight, whose
            // PropertyMetadata can carry a PropertyChangedCallback that SetValue triggers.
            return new DependencyProperty { Metadata = typeMetadata };
        }
    }

    public class PropertyMetadata
    {
        internal readonly object DefaultValue;

        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement : DependencyObject
    {
        /// <summary>
        /// Told of each change of an element's Opacity (the handset prints the lights).
        /// </summary>
        internal static Action<UIElement> OpacityChanged;

        private Visibility _visibility;
        private double _opacity = 1;

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility == value) return;
                _visibility = value;
                OnVisibilityChanged();
            }
        }

        public double Opacity
        {
            get { return _opacity; }
            set
            {
                if (_opacity == value) return;
                _opacity = value;
                OpacityChanged?.Invoke(this);
            }
        }

        public event EventHandler<GestureEventArgs> Tap, DoubleTap, Hold;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        internal virtual void OnVisibilityChanged()
        {
        }

        // The touches that the handset hands to the element.
        internal void Touch() => ManipulationStarted?.Invoke(this, new ManipulationStartedEventArgs());
        internal void Lift() => ManipulationCompleted?.Invoke(this, new ManipulationCompletedEventArgs());
        internal virtual void OnTap() => Tap?.Invoke(this, new GestureEventArgs());
        internal void OnDoubleTap() => DoubleTap?.Invoke(this, new GestureEventArgs());
        internal void OnHold() => Hold?.Invoke(this, new GestureEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        internal string Name;

        /// <summary>
        /// On the root of a XAML file: the elements it names, in document order.
        /// </summary>
        internal readonly List<FrameworkElement> Names = new List<FrameworkElement>();

        public object DataContext { get; set; }

        public object FindName(string name)
        {
            return Names.Find(element => element.Name == name);
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public T NewValue { get; }

        internal RoutedPropertyChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }
    }

    public struct Point
    {
        internal readonly double X, Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }
}
