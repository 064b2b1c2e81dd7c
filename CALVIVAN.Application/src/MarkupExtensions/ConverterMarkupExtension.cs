using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace CALVIVAN.Application.MarkupExtensions
{
    /// <summary>
    /// Lets a converter be used straight from XAML, e.g. Converter={conv:BoolInvertConverter};
    /// every use shares one instance of T.
    /// </summary>
    public abstract class ConverterMarkupExtension<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
