/*
 * Static Gtk# helpers for building and sizing UI pieces: a borderless spinner dialog whose caption
 * can be changed later, image loading that tries a resource lookup before the file path and can
 * scale the result, blocking and self-destroying dialogs, color conversion, text measurement, and
 * a pass that resizes a whole widget tree from its current allocations. The image helpers share
 * one loading path and turn a failure into a null return, so callers must check the result instead
 * of catching exceptions. The resize pass changes widget sizes and fonts in place. Whether a
 * second screen is shown depends on stored config and the monitor count. A small event-args type
 * carrying a barcode and a Handled flag sits beside the helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cairo;
using Gdk;
using Gtk;
using Pango;
using static XRest.SkinUtilsUI;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    public static class GTKViewUtils
    {
        /// <summary>
        /// Modal, undecorated 299x149 dialog showing an animated spinner above a bold caption,
        /// centered on the screen; the constructor leaves it hidden until the caller shows it.
        /// </summary>
        public class SpinDialog: Dialog
        {
            public SpinDialog(string text)
            {
                this.SetSizeRequest(299, 149);
                this.Modal = true;
                Fixed fixed2 = new Fixed();
                this.VBox.Add(fixed2);
                Background.SetFixedBackgroundColor(fixed2, 299, 149);
                Gtk.Image img = new Gtk.Image();
                img.PixbufAnimation= new PixbufAnimation(Constant.PathImageControls+"spinner.gif");
                img.Show();
                this.Decorated = false;
                this.Opacity = 50;
                this.WindowPosition = WindowPosition.Center;
                fixed2.Put(img, 120, 30);
                fixed2.ShowAll();
                Label lblDescription = new Label();
                // The font size is ViewUtils.scale applied to 10, so the caption follows the same
                // scaling as the rest of the UI.
                Pango.FontDescription fd = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(10).ToString()+" Bold");

                lblDescription.ModifyFont(fd);
                lblDescription.Text = text;
                lblDescription.WidthRequest = 280;
                fixed2.Put(lblDescription, 30, 110);
                this.Hide();
            }

            public void ChangeDialogText(string text)
            {
                // Reaches the caption by position: the first child of VBox must be the Fixed built
                // in the constructor, and index 2 must be the label, so adding, removing or
                // reordering children put into the Fixed there changes which widget this finds.
                Label label = (this.VBox.Children[0] as Fixed).Children[2] as Label;
                label.Text = text;
            }
        }

        /// <summary>
        /// Loads the image at its natural size and returns null, not an exception, when loading
        /// fails.
        /// </summary>
        public static Gtk.Image GenerateImage(string imageUri)
        {
            Gdk.Pixbuf pixbuf = GeneratePixbuf(imageUri);
            if (pixbuf == null)
                return null;
            Gtk.Image image = new Gtk.Image()
            {
                Pixbuf = pixbuf
            };
            // Alignment 0,0 pins the picture to the top-left of any space larger than the pixbuf;
            // the sized overload below keeps the default alignment.
            image.Xalign = 0;
            image.Yalign = 0;
            return image;
        }

        /// <summary>
        /// Scales to exactly width x height without keeping the aspect ratio; use
        /// GenerateImageNotStretch to keep proportions.
        /// </summary>
        public static Gtk.Image GenerateImage(string imageUri, int width, int height)
        {
            Gdk.Pixbuf pixbuf = GeneratePixbuf(imageUri, (width, height));
            if (pixbuf == null)
                return null;
            return new Gtk.Image()
            {
                Pixbuf = pixbuf
            };
        }

        public static Gdk.Pixbuf GeneratePixbuf(string imageUri, int width, int height)
        {
            return GTKViewUtils.GeneratePixbuf(imageUri, (width, height));
        }

        /// <summary>
        /// Shared loader: it asks ResourceManagerUtil for a cached or embedded pixbuf first and
        /// only opens imageUri as a file when that yields null; with a size, the result is
        /// resampled bilinearly to exactly that size.
        /// </summary>
        private static Gdk.Pixbuf GeneratePixbuf(string imageUri, (int, int)? size = null)
        {
            try
            {
                Gdk.Pixbuf pb = ResourceManagerUtil.GetPixbuf(imageUri) ?? new Gdk.Pixbuf(imageUri);

                if (size != null)
                {
                    var (width, height) = size.GetValueOrDefault();
                    return pb.ScaleSimple(width, height, InterpType.Bilinear);
                }
                else
                {
                    return pb;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                System.Console.WriteLine("Error.: 001 [Image NotFound Exception](" + imageUri + ")");
                return null;
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
            }
            return null;
        }

        /// <summary>
        /// Fits the image into width x height while keeping its proportions, unless its ratio is
        /// already within 0.15 of the box's ratio, in which case it is stretched to fill exactly;
        /// the widget still requests the full box.
        /// </summary>
        public static Gtk.Image GenerateImageNotStretch(string imageUri, int width, int height)
        {
            Gtk.Image image = null;
            try
            {
                Gdk.Pixbuf pixel = ResourceManagerUtil.GetPixbuf(imageUri) ?? new Gdk.Pixbuf(imageUri);

                // A height of 0 makes this decimal division throw DivideByZeroException, which the
                // general catch logs, so null is returned.
                decimal aspect_ratio_image = (decimal)pixel.Width / (decimal)pixel.Height;
                decimal aspect_ratio_layout = (decimal)width / (decimal)height;
                // Example: a 1000x500 picture (2.0) for a 300x160 box (1.875) differs by 0.125, so
                // it becomes exactly 300x160 with a slight stretch.
                if (Math.Abs(aspect_ratio_image - aspect_ratio_layout) < 0.15m)
                {
                    pixel = pixel.ScaleSimple(width, height, Gdk.InterpType.Bilinear);
                }
                else if ((decimal)pixel.Width >= ((decimal)pixel.Height * aspect_ratio_layout))
                {
                    pixel = pixel.ScaleSimple(width, (int)Math.Floor((decimal)width / aspect_ratio_image), Gdk.InterpType.Bilinear);
                }
                else
                {
                    pixel = pixel.ScaleSimple((int)Math.Floor((decimal)height * aspect_ratio_image), height, Gdk.InterpType.Bilinear);
                }

                image = new Gtk.Image();
                image.Pixbuf = pixel;
                image.SetSizeRequest(width, height);
                return image;
            }
            catch (FileNotFoundException)
            {
                Log.Write("Error.: 001 [Image NotFound Exception](" + imageUri + ")");
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            // Still null here, because image is assigned only after scaling succeeds.
            return image;
        }
        /// <summary>
        /// Shows a modal info box with an OK button and blocks in Run until the user answers; the
        /// dialog is destroyed whatever response comes back.
        /// </summary>
        public static void ShowMessageDialog(Gtk.Window window, string message)
        {
            MessageDialog md = new MessageDialog(window, DialogFlags.DestroyWithParent, Gtk.MessageType.Info, ButtonsType.Ok, message);
            if (md.Run() == (int)ResponseType.Ok)
            {
                md.Destroy();
                return;
            }
            md.Destroy();
        }
        /// <summary>
        /// Creates the keyboard window and wires it to destroy itself when it loses focus or OK is
        /// pressed. The returned instance is meant for the caller to show and attach its own
        /// handlers to, and must not be used after either event.
        /// </summary>
        public static MacEmployeeKeyboardWT OpenNumericKeyboard(string keyboardText, Gtk.Window parent)
        {
            Gtk.Window winPai = parent;
            MacEmployeeKeyboardWT numericKeyboard = new MacEmployeeKeyboardWT(winPai, keyboardText);
            numericKeyboard.FocusOutEvent += delegate
            {
                numericKeyboard.Destroy();
            };
            // The entered value is ignored here; a caller that needs it has to subscribe to
            // OnOKClickedEvent itself.
            numericKeyboard.OnOKClickedEvent += delegate (double qtdee)
            {
                numericKeyboard.Destroy();
            };
            return numericKeyboard;
        }

        /// <summary>
        /// Gdk channels are 16-bit (0..65535) and Cairo expects 0..1, so each channel is divided by
        /// 65535; for example 32768 becomes about 0.5. No alpha is passed.
        /// </summary>
        public static Cairo.Color ToCairoColor(Gdk.Color color)
        {
            return new Cairo.Color(color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0);
        }
        /// <summary>
        /// Rescales every widget it recognises from its current Allocation through ViewUtils.scale
        /// and scaleHeight, then descends into containers through AllChildren. It must run after
        /// layout, when Allocation holds real sizes, and running it twice on the same tree scales
        /// sizes and fonts twice.
        /// </summary>
        public static void RecursiveSet(System.Collections.IEnumerable widgets)
        {
            foreach (object wt in widgets)
            {
                // Type tests compare exact runtime types, so a subclass of a listed widget matches
                // no branch and neither it nor its children are resized.
                if (wt.GetType().Equals(typeof(Gtk.VBox)))
                {
                    (wt as VBox).WidthRequest = ViewUtils.scale((wt as VBox).Allocation.Width);
                    (wt as VBox).HeightRequest = ViewUtils.scale((wt as VBox).Allocation.Height);
                    RecursiveSet((wt as VBox).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.HBox)))
                {
                    (wt as HBox).WidthRequest = ViewUtils.scale((wt as HBox).Allocation.Width);
                    (wt as HBox).HeightRequest = ViewUtils.scaleHeight((wt as HBox).Allocation.Height);
                    RecursiveSet((wt as HBox).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Button)))
                {
                    (wt as Gtk.Button).WidthRequest = ViewUtils.scale((wt as Gtk.Button).Allocation.Width);
                    (wt as Gtk.Button).HeightRequest = ViewUtils.scaleHeight((wt as Gtk.Button).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Entry)))
                {
                    Entry e = (wt as Entry);
                    e.WidthRequest = ViewUtils.scale(e.Allocation.Width);
                    e.HeightRequest = ViewUtils.scaleHeight(e.Allocation.Height);
                    // Rescales the font size in place on the widget's style description; Pango
                    // sizes are in Pango units, not points.
                    e.Style.FontDescription.Size = ViewUtils.scale(e.Style.FontDescription.Size);
                }
                else if (wt.GetType().Equals(typeof(Gtk.ColorButton)))
                {
                    (wt as ColorButton).WidthRequest = ViewUtils.scale((wt as ColorButton).Allocation.Width);
                    (wt as ColorButton).HeightRequest = ViewUtils.scaleHeight((wt as ColorButton).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(Gtk.HSeparator)))
                {
                    (wt as HSeparator).WidthRequest = ViewUtils.scale((wt as HSeparator).Allocation.Width);
                    (wt as HSeparator).HeightRequest = ViewUtils.scaleHeight((wt as HSeparator).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Table)))
                {
                    (wt as Table).WidthRequest = ViewUtils.scale((wt as Table).Allocation.Width);
                    (wt as Table).HeightRequest = ViewUtils.scaleHeight((wt as Table).Allocation.Height);
                    RecursiveSet((wt as Table).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.FontButton)))
                {
                    FontButton e = (wt as FontButton);
                    e.WidthRequest = ViewUtils.scale(e.Allocation.Width);
                    e.HeightRequest = ViewUtils.scaleHeight(e.Allocation.Height);
                    e.Style.FontDescription.Size = ViewUtils.scale(e.Style.FontDescription.Size);
                }
                else if (wt.GetType().Equals(typeof(Gtk.ComboBox)))
                {
                    ComboBox e = (wt as ComboBox);
                    e.WidthRequest = ViewUtils.scale(e.Allocation.Width);
                    e.HeightRequest = ViewUtils.scaleHeight(e.Allocation.Height);
                    e.Style.FontDescription.Size = ViewUtils.scale(e.Style.FontDescription.Size);
                }
                else if (wt.GetType().Equals(typeof(Gtk.ComboBoxEntry)))
                {
                    ComboBoxEntry e = (wt as ComboBoxEntry);
                    e.WidthRequest = ViewUtils.scale(e.Allocation.Width);
                    e.HeightRequest = ViewUtils.scaleHeight(e.Allocation.Height);
                    e.Style.FontDescription.Size = ViewUtils.scale(e.Style.FontDescription.Size);
                }
                else if (wt.GetType().Equals(typeof(Gtk.TextView)))
                {
                    (wt as TextView).WidthRequest = ViewUtils.scale((wt as TextView).Allocation.Width);
                    (wt as TextView).HeightRequest = ViewUtils.scaleHeight((wt as TextView).Allocation.Height);
                    RecursiveSet((wt as TextView).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.CheckButton)))
                {
                    (wt as CheckButton).WidthRequest = ViewUtils.scale((wt as CheckButton).Allocation.Width);
                    (wt as CheckButton).HeightRequest = ViewUtils.scaleHeight((wt as CheckButton).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(Gtk.CheckMenuItem)))
                {
                    (wt as CheckMenuItem).WidthRequest = ViewUtils.scale((wt as CheckMenuItem).Allocation.Width);
                    (wt as CheckMenuItem).HeightRequest = ViewUtils.scaleHeight((wt as CheckMenuItem).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Image)))
                {
                    (wt as Gtk.Image).WidthRequest = ViewUtils.scale((wt as Gtk.Image).Allocation.Width);
                    (wt as Gtk.Image).HeightRequest = ViewUtils.scaleHeight((wt as Gtk.Image).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(Gtk.ScrolledWindow)))
                {
                    (wt as ScrolledWindow).WidthRequest = ViewUtils.scale((wt as ScrolledWindow).Allocation.Width);
                    (wt as ScrolledWindow).HeightRequest = ViewUtils.scaleHeight((wt as ScrolledWindow).Allocation.Height);
                    RecursiveSet((wt as ScrolledWindow).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.HPaned)))
                {
                    (wt as HPaned).WidthRequest = ViewUtils.scale((wt as HPaned).Allocation.Width);
                    (wt as HPaned).HeightRequest = ViewUtils.scaleHeight((wt as HPaned).Allocation.Height);
                    RecursiveSet((wt as HPaned).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Frame)))
                {
                    (wt as Frame).WidthRequest = ViewUtils.scale((wt as Frame).Allocation.Width);
                    (wt as Frame).HeightRequest = ViewUtils.scaleHeight((wt as Frame).Allocation.Height);
                    RecursiveSet((wt as Frame).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Paned)))
                {
                    (wt as Paned).WidthRequest = ViewUtils.scale((wt as Paned).Allocation.Width);
                    (wt as Paned).HeightRequest = ViewUtils.scaleHeight((wt as Paned).Allocation.Height);
                    RecursiveSet((wt as Paned).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Notebook)))
                {
                    (wt as Notebook).WidthRequest = ViewUtils.scale((wt as Notebook).Allocation.Width);
                    (wt as Notebook).HeightRequest = ViewUtils.scaleHeight((wt as Notebook).Allocation.Height);
                    RecursiveSet((wt as Notebook).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.ToggleButton)))
                {
                    (wt as ToggleButton).WidthRequest = ViewUtils.scale((wt as ToggleButton).Allocation.Width);
                    (wt as ToggleButton).HeightRequest = ViewUtils.scaleHeight((wt as ToggleButton).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(Gtk.EventBox)))
                {
                    (wt as EventBox).WidthRequest = ViewUtils.scale((wt as EventBox).Allocation.Width);
                    (wt as EventBox).HeightRequest = ViewUtils.scaleHeight((wt as EventBox).Allocation.Height);
                    RecursiveSet((wt as EventBox).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(DataGridList<object>)))
                {
                    (wt as DataGridList<object>).WidthRequest = ViewUtils.scale((wt as DataGridList<object>).Allocation.Width);
                    (wt as DataGridList<object>).HeightRequest = ViewUtils.scaleHeight((wt as DataGridList<object>).Allocation.Height);
                    RecursiveSet((wt as DataGridList<object>).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(Gtk.Label)))
                {
                    Label e = (wt as Label);
                    e.HeightRequest = ViewUtils.scaleHeight(e.Allocation.Height);
                    e.Style.FontDescription.Size = ViewUtils.scale(e.Style.FontDescription.Size);
                }
                else if (wt.GetType().Equals(typeof(Gtk.TreeView)))
                {
                    (wt as TreeView).WidthRequest = ViewUtils.scale((wt as TreeView).Allocation.Width);
                    (wt as TreeView).HeightRequest = ViewUtils.scaleHeight((wt as TreeView).Allocation.Height);
                }
                else if (wt.GetType().Equals(typeof(CustomButtonCC)))
                {
                    (wt as CustomButtonCC).WidthRequest = ViewUtils.scale((wt as CustomButtonCC).Allocation.Width);
                    (wt as CustomButtonCC).HeightRequest = ViewUtils.scaleHeight((wt as CustomButtonCC).Allocation.Height);
                    RecursiveSet((wt as CustomButtonCC).AllChildren);
                }
                else if (wt.GetType().Equals(typeof(CustomComboBoxCC)))
                {
                    (wt as CustomComboBoxCC).WidthRequest = ViewUtils.scale((wt as CustomComboBoxCC).Allocation.Width);
                    (wt as CustomComboBoxCC).HeightRequest = ViewUtils.scaleHeight((wt as CustomComboBoxCC).Allocation.Height);
                    RecursiveSet((wt as CustomComboBoxCC).AllChildren);
                }
            }
        }

        /// <summary>
        /// Measures the pixel size text would take when laid out in the given font, using the Pango
        /// context of the currently active window, so a window must be active when this is called.
        /// For example, "Sans", 12, bold gives the description "Sans Bold 12".
        /// </summary>
        public static Gdk.Size GetPangoStringSize(string pangoFontName, int pangoFontSize, bool bold, string text)
        {
            Pango.FontDescription desc = Pango.FontDescription.FromString(pangoFontName + (bold ? " Bold" : "") + " " + pangoFontSize);
            Pango.Layout layout = new Pango.Layout(WidgetUtil.GetActiveWindow().PangoContext);
            layout.SetText(text);
            layout.FontDescription = desc;

            layout.GetPixelSize(out int width, out int height);
            return new Gdk.Size() { Width = width, Height = height };
        }

        /// <summary>
        /// True only when the config exists, loads, is marked Active, and either more than one
        /// monitor is attached or the configured screen index is 0. The &amp;&amp; chain stops
        /// early, so Active and Screen are read only after Get has returned true.
        /// </summary>
        public static bool ShouldShowSecondScreen()
        {
            ConfigProvider provider = new ConfigProvider();
            SecondScreenConfig config = new SecondScreenConfig();
            return provider.ConfigExists(config) && provider.Get(config) && config.Active && (Gdk.Screen.Default.NMonitors > 1 || config.Screen == 0);
        }

    }

    /// <summary>
    /// Event data holding a barcode string and a Handled flag; it has no behavior of its own.
    /// </summary>
    public class KeyboardMapperEventArgs : EventArgs
    {
        public string Barcode { get; set; }
        public bool Handled { get; set; }
    }
}
