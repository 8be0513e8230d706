/*
 * Converts any bound value to its ToString text for display and logs each call; converting back is
 * not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MimeTro.Core
{
  public class DateTimeValueConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      Logger.Debug("DateTimeValueConverter", "Convert {0}", value);
      // Null passes through unchanged, so the bound target gets no text.
      return value == null ? null : value.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
