/*
 * Keeps the app's colour scheme as static state: four theme colours, a text colour pair switched
 * by Theme, a border opacity and a radial background brush. Each colour has a matching
 * SolidColorBrush. That brush is created on first read and replaced with a new instance whenever
 * the colour setter receives a different value, so code holding an earlier brush keeps the old
 * colour. Only Color0 also passes its value to ThemeManager as the accent colour. The Theme setter
 * drives the text colours through their own setters, which keeps the text brushes in step.
 */
using System.Windows.Media;
using System.Windows;
using Microsoft.Phone.Controls;

namespace TempoStation.Utility
{
    public class Customization
    {
        /// <summary>
        /// Created once, on the first read of WindowBackgroundBrushSetting, and never rebuilt
        /// afterwards.
        /// </summary>
        private static RadialGradientBrush _windowBackgroundBrushSetting;

        private static Color _color0 = Color.FromArgb(255, 228, 33, 7);   //oranje
        private static Color _color1 = Color.FromArgb(255, 109, 158, 16);   //groen
        private static Color _color2 = Color.FromArgb(255, 40, 40, 40); //dark grey
        private static Color _color3 = Color.FromArgb(255, 228, 33, 7);   //oranje
        private static double _borderBackOpacity = .4;

        private static int _theme;
        private static Color _textBackgroundColor = Colors.Black;
        private static Color _textForegroundColor = Colors.White;

        private static SolidColorBrush _color0Brush;
        private static SolidColorBrush _color1Brush;
        private static SolidColorBrush _color2Brush;
        private static SolidColorBrush _color3Brush;

        private static SolidColorBrush _textBackgroundBrush;
        private static SolidColorBrush _textForegroundBrush;

        #region Properties

        /// <summary>
        /// Takes Color3 as it is on first read, so later changes to Color3 do not reach this cached
        /// brush. The gradient runs from Color3 at offset 0 to black at offset 1, centred at (0.5,
        /// 1.2), just below the bottom edge. The colour is therefore strongest near the bottom
        /// centre, fading to black further away, all at 0.2 opacity.
        /// </summary>
        public static RadialGradientBrush WindowBackgroundBrushSetting
        {
            get
            {
                if (_windowBackgroundBrushSetting == null)
                {
                    //background for all windows
                    //--------------------------
                    _windowBackgroundBrushSetting = new RadialGradientBrush
                                                        {
                                                            GradientOrigin = new Point(.5, 1.2),
                                                            Center = new Point(.5, 1.2),
                                                            RadiusX = 1.5,
                                                            RadiusY = 1.2,
                                                            Opacity = .2,
                                                        };
                    _windowBackgroundBrushSetting.GradientStops.Add(new GradientStop { Color = _color3 });
                    _windowBackgroundBrushSetting.GradientStops.Add(new GradientStop { Color = Colors.Black, Offset = 1 });
                }
                return _windowBackgroundBrushSetting;
            }
        }

        public static SolidColorBrush Color0Brush
        {
            get { return _color0Brush ?? (_color0Brush = new SolidColorBrush(_color0)); }
        }
        public static Color Color0
        {
            get { return _color0; }
            set
            {
                // An equal value returns early, keeping the current brush instance and skipping
                // the accent update.
                if (_color0 == value) return;

                _color0 = value;
                _color0Brush = new SolidColorBrush(_color0);
                ThemeManager.SetAccentColor(value);
            }
        }

        public static SolidColorBrush Color1Brush
        {
            get { return _color1Brush ?? (_color1Brush = new SolidColorBrush(_color1)); }
        }
        public static Color Color1
        {
            get { return _color1; }
            set
            {
                // As with Color0, the brush is replaced only when the value really changes.
                if (_color1 == value) return;

                _color1 = value;
                _color1Brush = new SolidColorBrush(_color1);
            }
        }

        public static SolidColorBrush Color2Brush
        {
            get { return _color2Brush ?? (_color2Brush = new SolidColorBrush(_color2)); }
        }
        public static Color Color2
        {
            get { return _color2; }
            set
            {
                if (_color2 == value) return;

                _color2 = value;
                _color2Brush = new SolidColorBrush(_color2);
            }
        }

        public static SolidColorBrush Color3Brush
        {
            get { return _color3Brush ?? (_color3Brush = new SolidColorBrush(_color3)); }
        }
        public static Color Color3
        {
            get { return _color3; }
            set
            {
                if (_color3 == value) return;

                _color3 = value;
                _color3Brush = new SolidColorBrush(_color3);
            }
        }

        /// <summary>
        /// Stored as given with no range check, starting at 0.4.
        /// </summary>
        public static double BorderBackOpacity
        {
            get { return _borderBackOpacity; }
            set { _borderBackOpacity = value; }
        }

        /// <summary>
        /// Setting Theme always reapplies the text colours, even when the value is unchanged. Zero
        /// selects white text on black, and any other value, such as 1 or -1, selects black text on
        /// white.
        /// </summary>
        public static int Theme
        {
			get { return _theme; }
			set 
			{
				_theme = value;
				if (_theme == 0)
				{
					TextBackgroundColor = Colors.Black;
					TextForegroundColor = Colors.White;					
				}
				else
				{
					TextBackgroundColor = Colors.White;
					TextForegroundColor = Colors.Black;					
				}
			}
        }

        public static Color TextBackgroundColor
        {
            get { return _textBackgroundColor; }
            set
            {
                // This early return matters because Theme calls the setter on every set, and
                // without it each call would swap in a new brush.
                if (_textBackgroundColor == value) return;

                _textBackgroundColor = value;
                _textBackgroundBrush = new SolidColorBrush(_textBackgroundColor);
            }
        }

        public static Color TextForegroundColor
        {
            get { return _textForegroundColor; }
            set
            {
                if (_textForegroundColor == value) return;

                _textForegroundColor = value;
                _textForegroundBrush = new SolidColorBrush(_textForegroundColor);
            }
        }

        /// <summary>
        /// Built lazily from the current colour when no setter has made a brush yet.
        /// </summary>
        public static SolidColorBrush TextBackgroundBrush
        {
			get { return _textBackgroundBrush ?? (_textBackgroundBrush = new SolidColorBrush(_textBackgroundColor)); }
        }
		
		public static SolidColorBrush TextForegroundBrush
		{
			get { return _textForegroundBrush ?? (_textForegroundBrush = new SolidColorBrush(_textForegroundColor)); }
		}
        #endregion
    }
}
