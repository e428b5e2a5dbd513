/*
 * Row of clickable circles, one for each sensitivity level from 1 to
 * SensitiveData.MaxSensitiveLevel. Their on/off states live in _senstiveDataWidgets and are summed
 * into a bitmask in _bitwise. Each DrawingArea's Name holds its level number, which both the click
 * handler and the draw handler parse to find their slot. A click toggles one level and adjusts the
 * mask, while setting BitWise rebuilds every state from a mask. Drawing is done directly with
 * Cairo on each area's window, either on expose or right after a change.
 */
using System;
using System.Collections.Generic;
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
    public class SensitiveDataMultiSelection : BinContainer
    {
        #region Attributes

        private HBox _hBoxDrawingAreaContainer;

        /// <summary>
        /// Index i holds the state of level i + 1; the constructor fixes its length at one entry
        /// per level.
        /// </summary>
        private List<bool> _senstiveDataWidgets;

        private int _bitwise;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the bitwise.
        /// </summary>
        /// <value>The bitwise.</value>
        public int BitWise
        {
            get
            {
                return _bitwise;
            }
            set
            {
                _bitwise = value;

                // Each level's state is read from Bitwise.HasIntFlag for that level number.
                Bitwise bitwise = new Bitwise(value);

                for (int i = 1; i <= SensitiveData.MaxSensitiveLevel; i++)
                {
                    _senstiveDataWidgets[i - 1] = bitwise.HasIntFlag(i);
                }

                // Redrawing needs the areas' windows, so it is skipped before the widget is
                // realized; the stored states then appear at the first expose.
                if (this.IsRealized)
                {
                    foreach (Widget wd in _hBoxDrawingAreaContainer.AllChildren)
                    {
                        if (wd.GetType().Equals(typeof(DrawingArea)))
                        {
                            // Clear the drawing area (expensive but clears everyting)
                            base.QueueClear();

                            // Trigger the expose event - which will draw the content
                            OnExpose((object)wd, null);
                        }
                    }
                }
            }
        }
        
        #endregion

        #region Constructors

        public SensitiveDataMultiSelection(int areaSize = 25)
        {
            _senstiveDataWidgets = new List<bool>();

            _hBoxDrawingAreaContainer = new HBox();

            for (int i = 1; i <= SensitiveData.MaxSensitiveLevel; i++)
            {
                DrawingArea da = new DrawingArea();

                da.AddEvents((int)(Gdk.EventMask.PointerMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask | Gdk.EventMask.KeyPressMask));

                da.ExposeEvent += new ExposeEventHandler(OnExpose);

                da.ButtonReleaseEvent += new ButtonReleaseEventHandler(Darea_ButtonReleaseEvent);

                da.SetSizeRequest(areaSize, areaSize);

                // The level number is stored as the name so both handlers can map the area back to
                // its slot.
                da.Name = i.ToString();

                this.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));

                _hBoxDrawingAreaContainer.PackStart(da, true, true, 5);

                _senstiveDataWidgets.Add(false);
            }

            this.Add(_hBoxDrawingAreaContainer);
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
            // Toggling level n adds or removes 2 to the power n: turning level 3 on adds 8 to the
            // mask, and turning it off subtracts 8. The area is then redrawn at once.
            int level = Convert.ToInt32((o as DrawingArea).Name);

            bool currValue = _senstiveDataWidgets[level - 1];

            _senstiveDataWidgets[level - 1] = !currValue;

            if (_senstiveDataWidgets[level - 1])
            {
                _bitwise += (int)Math.Pow(2, level);
            }
            else
            {
                _bitwise -= (int)Math.Pow(2, level);
            }

            // Clear the drawing area (expensive but clears everyting)
            base.QueueClear();

            // Trigger the expose event - which will draw the content
            OnExpose((object)o, null);
        }

        /// <summary>
        /// Darea_s the on expose.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        protected void OnExpose(object sender, ExposeEventArgs args)
        {
            // Called by GTK with real args and by the handlers above with null args, which it
            // never reads; it always draws on the sender's window.
            using (Cairo.Context cr = Gdk.CairoHelper.Create((sender as DrawingArea).GdkWindow))
            {
                cr.LineWidth = 2.0;

                int levelStatus = Convert.ToInt32((sender as DrawingArea).Name);

                double[] c = ColorUtils.GetColorFromLevel(levelStatus, SensitiveData.MaxSensitiveLevel, false);
				
                // Off levels are a translucent grey; on levels use the color ColorUtils gives for
                // that level.
                if (!_senstiveDataWidgets[levelStatus - 1])
                {
                    cr.SetSourceRGBA(0.7, 0.7, 0.7, 0.5);
                }
                else
                {
                    cr.SetSourceRGBA(c[0], c[1], c[2], 1);
                }

                int ww = (sender as DrawingArea).Allocation.Width;
                int hh = (sender as DrawingArea).Allocation.Height;
                cr.Translate(ww / 2, hh / 2);

                // The radius is half the shorter side minus 1, so a 40 by 40 area gets a circle of
                // radius 19 at its center; StrokePreserve keeps the path for the fill.
                cr.Arc(0, 0, ((ww < hh) ? ww : hh) / 2 - 1, 0.0, 2.0 * Math.PI);
                cr.StrokePreserve();
                cr.Fill();

                cr.SetSourceRGBA(0, 0, 0, 1);
                cr.SelectFontFace("sans", FontSlant.Normal, FontWeight.Normal);
                cr.SetFontSize(16.0);
                
                // Two-digit levels start further left so the number stays near the center.
                if (levelStatus > 9)
                {
                    cr.MoveTo(-10, 5);
                }
                else
                {
                    cr.MoveTo(-5, 5);
                }

                cr.ShowText(levelStatus.ToString());

                ((IDisposable)cr.Target).Dispose();
            }

        }
        
        #endregion

    }
}
