/*
 * Wraps an image in an event box with no visible window and binds the image's Pixbuf to a Bitmap
 * model property. Each bitmap is turned into a scaled Gdk.Pixbuf through an in-memory PNG. A click
 * binding is added only when BindClickedTo is set.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class ImageGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is ImageSettings imageSettings))
                throw new ArgumentException(nameof(settings));

            var eventBox = new EventBox();
            // Without a visible window the box draws nothing of its own, so only the image shows
            // while the box still takes button events.
            eventBox.VisibleWindow = false;

            var image = new Gtk.Image();
            BindingControl.BindWidgetPropertyWithFunc<Bitmap, Gdk.Pixbuf>(image, "Pixbuf", imageSettings.BindBitmapTo,
                (bitmap) =>
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        bitmap.Save(memoryStream, ImageFormat.Png);
                        // Rewinds the stream so Pixbuf reads the PNG from its start and not from
                        // the end where Save left it.
                        memoryStream.Position = 0;
                        var scaledWidth = PositioningHelper.GetScaledPixelWidth(BindingControl, imageSettings);
                        var scaledHeight = PositioningHelper.GetScaledPixelHeight(BindingControl, imageSettings);
                        return new Gdk.Pixbuf(memoryStream, scaledWidth, scaledHeight);
                    }
                });
            eventBox.Add(image);

            if (imageSettings.BindClickedTo == null)
                return eventBox;

            BindingControl.BindWidgetEvent(eventBox, "ButtonReleaseEvent",
                imageSettings.BindClickedTo);
            WidgetHandlers.Register(eventBox, "ButtonReleaseEvent", BindingControl);

            return eventBox;
        }
    }
}
