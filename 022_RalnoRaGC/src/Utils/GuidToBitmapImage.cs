/*
 * Turns a binding value into a frozen WPF bitmap. A byte array is read directly as image data. Any
 * other value is parsed as a Guid, and a stream for it is fetched from PictureResourceManager. A
 * null, unset, unparsable or empty-Guid value yields null, and so does any exception, which is
 * written to the console. Converting back always returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using RalnoRa.Business;
using System.IO;
using System.Windows;
using System.Drawing.Imaging;
using System.Windows.Interop;

namespace RalnoRa.GC.Utils
{
    public class GuidToBitmapImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
                return null;

            try
            {
                Stream memoryStream = null;

                var guid = Guid.Empty;

                if (value is byte[])
                {
                    memoryStream = new MemoryStream((byte[])value);
                }
                else
                {
                    if (Guid.TryParse(value.ToString(), out var imgId))
                        guid = imgId;

                    if (guid != Guid.Empty)
                    {
                        memoryStream = new PictureResourceManager().GetImageStream(guid);
                    }
                }

                if (memoryStream != null)
                {
                    var image = new BitmapImage();
                    using (memoryStream)
                    {
                            image.BeginInit();
                            image.StreamSource = memoryStream;
                            // OnLoad decodes the whole stream during EndInit, so the bitmap keeps
                            // its pixels after the using block disposes the stream.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.EndInit();

                        // Freezing makes the bitmap immutable, so it can be used from threads
                        // other than the one that created it.
                        image.Freeze();
                        return image;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
