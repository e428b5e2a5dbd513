/*
 * Single clickable circle that shows one sensitivity level from 0 to
 * SensitiveData.MaxSensitiveLevel. Each click steps the level up or down with wraparound and
 * redraws the circle at once through Cairo. Level 0 is drawn grey and other levels in the color
 * ColorUtils returns for them. A static helper renders the same circle, without the number, into a
 * 16 by 16 pixbuf for use outside the widget.
 */
using System;
using System.Drawing;

using Cairo;
using Atk;
using Gtk;
using Action = System.Action;

using RalnoRa.Entities;
using RalnoRa.Utils;
using Fixed = Gtk.Fixed;
using Window = Gtk.Window;
using Image = Gtk.Image;
using VBox = Gtk.VBox;
using HBox = Gtk.HBox;
using Button = Gtk.Button;

namespace XRest
{   
    /// <summary>
    /// Sensitive data widget
    /// </summary>
    public class SensitiveDataWT : DrawingArea
    {
        #region Attributes

        private int _levelStatus;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the level status.
        /// </summary>
        /// <value>The level status.</value>
        public int LevelStatus
        {
            get
            {
                return _levelStatus;
            }
            // Only stores the value; the circle shows it at the next expose.
            set
            {
                _levelStatus = value;
            }
        }

        #endregion

        #region Constructors

        public SensitiveDataWT(int width, int height)
        {
            // A DrawingArea gets no button events unless they are enabled here, so the release
            // handler depends on this mask.
            this.AddEvents((int)(Gdk.EventMask.PointerMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask | Gdk.EventMask.KeyPressMask));

            this.ExposeEvent += new ExposeEventHandler(OnExpose);

            this.ButtonReleaseEvent += new ButtonReleaseEventHandler(Darea_ButtonReleaseEvent);

            this.SetSizeRequest(width, height);
            
            this.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
        }

        /// <summary>
        /// Default size is 25 by 25.
        /// </summary>
        public SensitiveDataWT()
            : this(25, 25)
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Darea_s the button release event.
        /// </summary>
        /// <param name="o">O.</param>
        /// <param name="args">Arguments.</param>
        protected void Darea_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            int level = _levelStatus;

            // Button 3, usually the right button, steps down and wraps from 0 to the maximum; any
            // other button steps up and wraps from the maximum to 0. If the maximum were 5, level
            // 5 would go to 0 on a left click and back to 5 on a right click.
            if (args.Event.Button == 3)
            {
                if (level == 0)
                    level = SensitiveData.MaxSensitiveLevel;
                else
                    level--;
            }
            else
            {
                if (level == SensitiveData.MaxSensitiveLevel)
                    level = 0;
                else
                    level++;
            }

            // The new level is drawn straight away instead of waiting for GTK's next expose.
            _levelStatus = level;

            // Clear the drawing area (expensive but clears everyting)
            base.QueueClear();

            // Trigger the expose event - which will draw the content
            OnExpose((object)this, null);
        }

        /// <summary>
        /// Darea_s the on expose.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        protected void OnExpose(object sender, ExposeEventArgs args)
        {
            // Draws on the widget's own window; args is null when called from the click handler.
            using (Cairo.Context cr = Gdk.CairoHelper.Create(this.GdkWindow))
            {
                cr.LineWidth = 2.0;

                double[] c = ColorUtils.GetColorFromLevel(_levelStatus, SensitiveData.MaxSensitiveLevel, false);
				
                if (_levelStatus == 0)
                {
                    cr.SetSourceRGBA(0.7, 0.7, 0.7, 0.5);
                }
                else
                {
                    cr.SetSourceRGBA(c[0], c[1], c[2], 1);
                }

                int ww = this.Allocation.Width;
                int hh = this.Allocation.Height;
                cr.Translate(ww / 2, hh / 2);

                // At the default 25 by 25, integer halving gives a center at 12,12 and a radius of
                // 12 - 1 = 11.
                cr.Arc(0, 0, ((ww < hh) ? ww : hh) / 2 - 1, 0.0, 2.0 * Math.PI);
                cr.StrokePreserve();
                cr.Fill();

                cr.SetSourceRGBA(0, 0, 0, 1);
                cr.SelectFontFace("sans", FontSlant.Normal, FontWeight.Normal);
                cr.SetFontSize(16.0);
                
                // Two-digit levels start 10 pixels left of center instead of 5.
                if (_levelStatus > 9)
                {
                    cr.MoveTo(-10, 5);
                }
                else
                {
                    cr.MoveTo(-5, 5);
                }

                cr.ShowText(_levelStatus.ToString());

                ((IDisposable)cr.Target).Dispose();
            }

        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Draws the level's circle, with no label, on a 128 by 128 black pixmap and returns it as
        /// a 16 by 16 pixbuf.
        /// </summary>
        public static Gdk.Pixbuf GetPixbuf(int levelStatus)
        {
            int ww = 128;
            int hh = 128;

            Gdk.Pixmap pixMap = new Gdk.Pixmap(null, ww, hh, 24);

            using (Cairo.Context cr = Gdk.CairoHelper.Create(pixMap))
            {
                cr.SetSourceRGB(0, 0, 0);
                cr.Paint();

                cr.LineWidth = 2.0;

                double[] c = ColorUtils.GetColorFromLevel(levelStatus, SensitiveData.MaxSensitiveLevel, false);

                // Level 0 paints grey 0.7 at half alpha over the black, giving an opaque grey of
                // 0.35 that stays visible after the black is keyed out.
                if (levelStatus == 0)
                {
                    cr.SetSourceRGBA(0.7, 0.7, 0.7, 0.5);
                }
                else
                {
                    cr.SetSourceRGBA(c[0], c[1], c[2], 1);
                }

                cr.Translate(ww / 2, hh / 2);

                // A radius of 63 fills the canvas; its 126-pixel diameter scales to about 16
                // pixels.
                cr.Arc(0, 0, ((ww < hh) ? ww : hh) / 2 - 1, 0.0, 2.0 * Math.PI);
                cr.StrokePreserve();
                cr.Fill();                
            }

            // AddAlpha makes pure black transparent, so the pixmap's black corners vanish
            // around the circle once it is scaled.
            return Gdk.Pixbuf.FromDrawable(pixMap, Gdk.Colormap.System, 0, 0, 0, 0, ww, hh).AddAlpha(
              true, 0, 0, 0).ScaleSimple(16, 16, Gdk.InterpType.Bilinear);
        }

        #endregion
    }
}
