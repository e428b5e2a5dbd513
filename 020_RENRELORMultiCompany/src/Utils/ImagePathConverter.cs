/*
 * Turns a bound path string, plus an extension given as ConverterParameter, into a BitmapImage;
 * converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace RENRELOR.MultiCompany.Utils
{
    public class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string path && parameter is string extension)
            {
                // The two strings are joined as they are, e.g. C:\img\logo + .png. The result must
                // be an absolute URI or the Uri constructor throws. A missing or non-string
                // parameter yields null.
                return new BitmapImage(new Uri(path + extension, UriKind.Absolute));
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
