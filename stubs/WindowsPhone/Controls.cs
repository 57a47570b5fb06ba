// Stand-in for the Windows Phone 8 platform (Silverlight's controls and brushes): only the members
// that the app and its XAML use. See README.md.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Brush BorderBrush { get; set; }
        public bool IsEnabled { get; set; } = true;
        public Brush Foreground { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl
    {
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
        public Brush BorderBrush { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        internal override void OnTap()
        {
            // Click follows every Tap here, with no check of IsEnabled, unlike Silverlight, where
            // a disabled button raises neither; the handset skips disabled controls before it
            // calls this.
            Click?.Invoke(this, new RoutedEventArgs());
            base.OnTap();
        }
    }

    public class Slider : Control
    {
        private double _value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;

        public double Value
        {
            get { return _value; }
            set
            {
                // Value is clamped only when it is set; changing Minimum or Maximum later leaves
                // an out-of-range value as it is, unlike Silverlight's RangeBase, which coerces
                // Value when either bound changes.
                value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (_value == value) return;
                _value = value;
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(value));
            }
        }

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        /// <summary>
        /// The popups on the screen, over the current page.
        /// </summary>
        internal static readonly List<Popup> Opened = new List<Popup>();

        public UIElement Child { get; set; }

        public bool IsOpen
        {
            get { return Opened.Contains(this); }
            set
            {
                Opened.Remove(this);
                if (value) Opened.Add(this);
            }
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        internal byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);
        public override bool Equals(object other) => other is Color color && color.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        private readonly Color _color;

        public SolidColorBrush(Color color)
        {
            _color = color;
        }

        public override string ToString() => _color.ToString();
    }

    public class RadialGradientBrush : Brush
    {
        public Point GradientOrigin { get; set; }
        public Point Center { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
        public double Opacity { get; set; } = 1;
        public List<GradientStop> GradientStops { get; } = new List<GradientStop>();
    }

    public class GradientStop
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }
}
