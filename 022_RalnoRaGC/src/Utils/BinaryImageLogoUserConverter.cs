using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using RalnoRa.Business;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// A user's picture from its stored thumbnail (the user's ThumbId); null when the user has none.
    /// </summary>
    public class BinaryImageLogoUserConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Guid thumbId) || thumbId == Guid.Empty)
                return null;
            var stream = new PictureResourceManager().GetImageStream(thumbId);
            if (stream == null)
                return null;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
