/*
 * Maps a boolean to Visible or Collapsed, and "!" as the parameter swaps the two. Unlike the
 * opacity converters, a null value counts as true, so the element is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using CALVIVAN.Application.MarkupExtensions;

namespace CALVIVAN.Application.Converters
{
    public class BoolToVisibilityConverter : ConverterMarkupExtension<BoolToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool opposite = parameter != null && parameter.ToString() == "!";
            if ((bool)(value ?? true))
            {
                return !opposite ? Visibility.Visible : Visibility.Collapsed;
            }
            return !opposite ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Converting back reads only the value and ignores "!". Visible gives true; Collapsed,
        /// Hidden or null give false.
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return (Visibility)value == Visibility.Visible;
            }
            return false;
        }
    }
}
