/*
 * Converts a bound value to a boolean that is true when the value is present. An empty string
 * counts as absent, and invert flips the result.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class NonNullToBooleanConverter : IValueConverter
    {
        bool invert;
        
        public NonNullToBooleanConverter (bool invert = false)
        {
            this.invert = invert;
        }

        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            var str = value as string;

            if (str != null)
            {
                // Example: "" gives false normally and true inverted; "a" gives the reverse.
                return invert ? string.IsNullOrEmpty(str) : !string.IsNullOrEmpty(str);
            }

            if (invert)
            {
                return value == null;
            }

            return value != null;
        }

        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            // Only one-way bindings are supported; writing back yields null.
            return null;
        }
    }
}
