/*
 * Builds a DevExpress static bar item from a menu definition, with visual content from a
 * caller-supplied element factory. With a large icon, the content template stacks the icon above
 * the content. Otherwise the small icon, if any, becomes the item's glyph and the content is used
 * alone. Nothing is set up when the factory is null, not even the name or tooltip.
 */
using System;
using DevExpress.Xpf.Bars;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public class BarCustomItem : BarStaticItem
    {
        public BarCustomItem(MenuButton menu, FrameworkElementFactory content) {
            if (content != null)
            {
                this.Name = menu.CommandID;
                // An empty caption gives no tooltip, not an empty one.
                this.ToolTip = String.IsNullOrEmpty(menu.Caption) ? null : menu.Caption;

                if (menu.Icon != null) {
                    var image = new FrameworkElementFactory(typeof(Image));
                    // Image errors are written to the console and swallowed, so the item is still
                    // built; the image element is then added without its source or margin.
                    try
                    {
                        image.SetValue(Image.SourceProperty, GetImage(menu.Icon));
                        image.SetValue(Image.MarginProperty, new Thickness(2));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    var stackPanel = new FrameworkElementFactory(typeof(StackPanel));
                    stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

                    stackPanel.AppendChild(image);
                    stackPanel.AppendChild(content);

                    this.ContentTemplate = new DataTemplate()
                    {
                        VisualTree = stackPanel
                    };
                }
                else {
                    if (menu.SmallIcon != null)
                    {
                        try
                        {
                            this.Glyph = GetImage(menu.SmallIcon);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }

                    this.ContentTemplate = new DataTemplate()
                    {
                        VisualTree = content
                    };
                }
                    
            }
        }
        /// <summary>
        /// Loads the bitmap from the URI and freezes it, which makes it read-only and shareable
        /// across threads and templates.
        /// </summary>
        private static BitmapImage GetImage(Uri image)
        {
            var icon = new BitmapImage(image);
            icon.Freeze();
            return icon;
        }

    }
}
