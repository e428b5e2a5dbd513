using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RalnoRa.GC
{
    /// <summary>
    /// The program's images by name: the 32x32 PNG of that name in the images of RalnoRa.Resources.
    /// </summary>
    public static class ImageHelper
    {
        public static ImageSource GetImage(string name)
        {
            return new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/" + name + ".png", UriKind.Absolute));
        }
    }
}
