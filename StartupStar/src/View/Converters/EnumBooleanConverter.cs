/*
 * True when the bound value equals the parameter; writing true back returns the parameter, while
 * false or null yields Binding.DoNothing and leaves the source unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace StartupStar.View.Converters
{
    public sealed class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)(value ?? false) ? parameter : Binding.DoNothing;
        }
    }
}
