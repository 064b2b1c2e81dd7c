/*
 * Treats any number of at least 1 as true, and "!" swaps the result; for example, 0.5 gives false
 * and 3 gives true.
 */
using System;
using System.Globalization;
using CALVIVAN.Application.MarkupExtensions;

namespace CALVIVAN.Application.Converters
{
    public class IntToBoolConverter : ConverterMarkupExtension<IntToBoolConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool opposite = parameter != null && parameter.ToString() == "!";
            // System.Convert is written out in full because this method's own name, Convert, hides
            // the class. A null value converts to 0 and so gives false.
            if (System.Convert.ToDouble(value) >= 1)
            {
                return !opposite;
            }
            return opposite;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
