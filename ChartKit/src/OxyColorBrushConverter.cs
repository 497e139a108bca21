/*
 * Converts OxyPlot colors into WPF brushes for one-way bindings. Convert passes any OxyColor to
 * ToBrush, which copies alpha, red, green and blue channel for channel. Any other value, null
 * included, gives a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using OxyPlot;

namespace ChartKit
{
    /// <summary>
    /// Turns an OxyColor, such as SeriesModel.SeriesWpfColor, into a WPF brush for the view.
    /// </summary>
    public class OxyColorBrushConverter : IValueConverter
    {
        public static SolidColorBrush ToBrush(OxyColor color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is OxyColor color ? ToBrush(color) : Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting a brush back is refused, so any binding that uses this converter must be
            // one-way.
            throw new NotSupportedException();
        }
    }
}
