/*
 * Turns a boolean into an opacity, either 1.0 or 0.0 in BoolToOpacityConverter and either 1.0 or
 * 0.4 in BoolToSemiOpacityConverter. Passing "!" as the parameter swaps the two results. A null
 * value counts as false, and neither class converts back.
 */
using System;
using System.Globalization;
using CALVIVAN.Application.MarkupExtensions;

namespace CALVIVAN.Application.Converters
{
    public class BoolToOpacityConverter : ConverterMarkupExtension<BoolToOpacityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is compared by its ToString text, so only an exact "!" swaps the
            // results; for example, true with "!" gives 0.0 here.
            bool opposite = parameter != null && parameter.ToString() == "!";
            if ((bool)(value ?? false))
            {
                return !opposite ? 1.0 : 0.0;
            }
            return !opposite ? 0.0 : 1.0;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolToSemiOpacityConverter : ConverterMarkupExtension<BoolToSemiOpacityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool opposite = parameter != null && parameter.ToString() == "!";
            // Example: false with no parameter gives 0.4, and false with "!" gives 1.0.
            if ((bool)(value ?? false))
            {
                return !opposite ? 1.0 : 0.4;
            }
            return !opposite ? 0.4 : 1.0;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
