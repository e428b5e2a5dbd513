/*
 * Shows the snake game in a modal, borderless top-level window with a blue frame and a close
 * button. The constructors only set window properties. Build runs on the first expose, when
 * Allocation holds the real size, and creates the frame, the close button and a SnakeWT sized to
 * that allocation.
 */
using System;
using Cairo;
using Gdk;
using Gtk;
using Pango;
using Color = Gdk.Color;
using Key = Gdk.Key;
using RC = Gtk.RcStyle;
using Style = Gtk.Style;
using ScrollBar = Gtk.VScrollbar;
using ScrolledViewport = Gtk.ScrolledWindow;
using StyleContext = Pango.Context;
using PosType = Gtk.PositionType;
using State = Gtk.StateType;
using Theme = System.Collections.Hashtable;
using Window = Gtk.Window;
using Math = System.Math;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using ICSharpCode.SharpZipLib.Zip;
using Constant = RalnoRa.Utils.Constant;
using RalnoRa.Entities;
using Newtonsoft.Json;

#pragma warning disable 612

namespace XRest
{
    public class SnakeWindow : Window
    {
        /// <summary>
        /// Passes the widget's GetParentWindow result to the window constructor. A null widget
        /// passes null, which centres the window on screen.
        /// </summary>
        public SnakeWindow(Widget parent, int width = 400, int height = 300)
            : this(parent?.GetParentWindow(), width, height)
        {            
        }

        public SnakeWindow(Window parent, int width = 400, int height = 300)
            : base(Gtk.WindowType.Toplevel) 
        {
            if (parent == null)
            {
                WindowPosition = WindowPosition.Center;
            }
            else
            {
                WindowPosition = WindowPosition.CenterOnParent;
            }
            Modal = true;
            Decorated = false;
            TransientFor = parent;

            SetSizeRequest(width, height);
            ModifyBg( StateType.Normal, new Color(255, 255, 255));

            // Content sizes depend on the allocated window size, so building waits for the first
            // expose.
            ExposeEvent += Build;

            ShowAll();
        }

        private void Build(object sender, EventArgs e)
        {
            // Unhooking makes the contents get built once even though expose repeats.
            ExposeEvent -= Build;

            var closeImage = new Gtk.Image { Pixbuf = new Pixbuf(Constant.PathImageCommonControls +"cross.png", ViewUtils.scale(25), ViewUtils.scaleHeight(25)) };
            var closeBt = new EventBox { Child = closeImage };
            closeBt.ModifyBg(StateType.Normal, new Color(0, 147, 204));
            closeBt.ButtonPressEvent += delegate
            {
                // Destroying the window also removes the game inside it.
                Destroy();
            };

            var fix = new Fixed();
            // The close button is placed near the right edge of the allocated width, 2 pixels from
            // the top.
            fix.Put(closeBt, Allocation.Width - ViewUtils.scale(37), 2);
            var fixBox = new EventBox { Child = fix };
            fixBox.BorderWidth = (uint)ViewUtils.scale(7);
            fixBox.ModifyBg(StateType.Normal, new Color(0, 147, 204));
            fixBox.ShowAll();
            this.Add(fixBox);

            var snakeWT = new SnakeWT(this.Allocation.Width, this.Allocation.Height);
            // White foreground is copied to the score labels when the game widget first exposes.
            snakeWT.ModifyFg(StateType.Normal, new Color(255,255,255));
            fix.Put(snakeWT, 0, 0);
        }


    }
}
