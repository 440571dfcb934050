/*
 * A binding converter that negates a boolean, so Convert and ConvertBack do the same thing.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace CynoLia.Converters {
    public class BooleanInvertConverter : IValueConverter {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert (value);
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert (value);
        }

        /// <summary>
        /// This is an unboxing cast, so a null or non-bool value throws instead of converting.
        /// </summary>
        bool Invert (object value)
        {
            return !(bool)value;
        }
    }
}
