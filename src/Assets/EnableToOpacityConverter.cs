/*
 * Maps a value that converts to boolean onto an opacity for WPF bindings; converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElroTro.Assets
{
    public class EnableToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True gives 0.7 and false gives 0.25; System.Convert.ToBoolean treats null as false.
            return System.Convert.ToBoolean(value) ? 0.7 : 0.25;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
