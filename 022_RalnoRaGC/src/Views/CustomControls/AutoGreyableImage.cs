/*
 * An Image that greys itself while disabled: a type-specific IsEnabled callback swaps Source for a
 * Gray32Float conversion of the same picture and sets the colour picture as OpacityMask, so the
 * grey version keeps its original transparency. Re-enabling puts the colour picture back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RalnoRa.GC.Views.CustomControls
{
    public class AutoGreyableImage : Image
    {
        static AutoGreyableImage()
        {
            // Overriding the metadata (default true) for this type only sends every IsEnabled
            // change of an AutoGreyableImage through the callback below.
            UIElement.IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(true, OnAutoGreyScaleImageIsEnabledPropertyChanged));
        }

        private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var grayableImage = source as AutoGreyableImage;
            var isEnabled = System.Convert.ToBoolean(args.NewValue);
            if (grayableImage != null)
            {
                if (!isEnabled)
                {
                    if (grayableImage.Source == null)
                        return;
                    // The colour image is reloaded from the URI text of the current Source, not
                    // taken from the Source object itself.
                    BitmapImage colorImage = new BitmapImage(new System.Uri(grayableImage.Source.ToString()));

                    grayableImage.Source = new FormatConvertedBitmap(colorImage, PixelFormats.Gray32Float, null, 0);
                    grayableImage.OpacityMask = new ImageBrush(colorImage);
                }
                else
                {
                    // Restores the colour image only when the Source is still the greyed
                    // FormatConvertedBitmap; any other Source is kept as it is.
                    var greyImage = grayableImage.Source as FormatConvertedBitmap;
                    if (greyImage != null)
                        grayableImage.Source = greyImage.Source;
                    // The mask is cleared even when Source was not a greyed image and so was left
                    // as it is.
                    grayableImage.OpacityMask = null;
                }
            }
        }
    }
}
