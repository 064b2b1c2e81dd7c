/*
 * Inverts a boolean in both binding directions. A null value counts as false and so becomes true,
 * and a non-bool value fails the unboxing cast.
 */
using System;
using System.Globalization;
using CALVIVAN.Application.MarkupExtensions;

namespace CALVIVAN.Application.Converters
{
    public class BoolInvertConverter : ConverterMarkupExtension<BoolInvertConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool) (value ?? false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same inversion as Convert, so a two-way binding round-trips true to false and
        /// back.
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)(value ?? false))
            {
                return false;
            }
            return true;
        }
    }
}
