/*
 * Picks a color from a status value's first four letters, ignoring case. Sending gives "send" and
 * so black, Sent gives green, Queued gives orange, and ErrorQueued gives "erro" and so red.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CynoLia.Converters {
    class StatusColorConverter : IValueConverter {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            string status = value?.ToString ();
            // Strings shorter than four characters stay as they are and so reach the red default,
            // and a null value does too.
            status = status?.Length >= 4 ? status.Substring (0, 4).ToLowerInvariant () : status;
            switch (status) {
                case "sent":
                    return Color.Green;
                case "send":
                    return Color.Black;
                case "queu":
                    return Color.FromHex ("FF6A00");
                default:
                    return Color.Red;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
