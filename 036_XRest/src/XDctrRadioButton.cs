/*
 * Draws a radio button by hand with Cairo: a ring, a filled dot when active, and a text label, in
 * skin colors that switch while the mouse hovers over it. Buttons share one List passed to each
 * constructor, and each constructor appends itself to it; making one button active sets every
 * other member of that list inactive. Redrawing only starts after the first expose event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gtk;

namespace XRest
{
    [ToolboxItem(true)]
    public class XDctrRadioButton : EventBox
    {
        /// <summary>
        /// Shared by every button built with the same list; a null list starts a new group holding
        /// only this button.
        /// </summary>
        private List<XDctrRadioButton> _group;
        private string _text;
        private bool _active;
        private bool _initialized;
        private bool _hightLight;
        public XDctrRadioButton(string text = default(string), List<XDctrRadioButton> group = default(List<XDctrRadioButton>))
        {
            _text = (string.IsNullOrEmpty(text) ? string.Empty : text);
            _group = (group != null) ? group : new List<XDctrRadioButton> ();
            _group.Add(this);
            // Without its own window the control paints into the parent's GdkWindow, which is why
            // UpdateDesign offsets every coordinate by Allocation.X and Allocation.Y.
            VisibleWindow = false;
            this.ExposeEvent += (a, b) =>
            {
                _initialized = true;
                UpdateDesign();
            };
            this.EnterNotifyEvent += (a, b) =>
            {
                _hightLight = true;
                UpdateDesign();
            };
            this.LeaveNotifyEvent += (a, b) =>
            {
                _hightLight = false;
                UpdateDesign();
            };
            // A click only ever turns the button on; clicking a button that is already active
            // leaves it active.
            this.ButtonReleaseEvent += (a, b) =>
            {
                if (!_active)
                {
                    Active = true;
                }
            };
            BackgroundColor = new Gdk.Color(255, 255, 255);
            RadioColor = SkinUtilsUI.LoadedSkin.SkinBox.ForegroundColor;
            RadioHightLightColor = SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor;
            TextColor = SkinUtilsUI.LoadedSkin.SkinBox.ForegroundColor;
            TextHightLightColor = SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor;
        }
        public event EventHandler<EditValueChangedEventArgs> ActiveChanged;
        public List<XDctrRadioButton> Group
        {
            get
            {
                return _group;
            }
        }
        public Gdk.Color BackgroundColor { get; set; }
        public Gdk.Color RadioColor { get; set; }
        public Gdk.Color RadioHightLightColor { get; set; }
        public Gdk.Color TextColor { get; set; }
        public Gdk.Color TextHightLightColor { get; set; }
        public bool Active
        {
            get
            {
                return _active;
            }

            set
            {
                // The equality check ends the recursion: the other members are cleared through
                // this same setter, but with a new value of false they never loop over the group
                // again, and members already inactive are skipped entirely.
                if (value != _active)
                {
                    _active = value;
                    if (ActiveChanged != null)
                    {
                        // Handlers get the new state followed by its negation, and run before the
                        // other members of the group are cleared.
                        ActiveChanged(this, new EditValueChangedEventArgs(_active, !_active));
                    }
                    UpdateDesign();
                    if (_active)
                    {
                        _group.ForEach(x =>
                        {
                            if (x != this)
                            {
                                x.Active = false;
                            }
                        });
                    }
                }
            }
        }
        private void UpdateDesign()
        {
            // Before the first expose there is no drawn surface to paint on, so state changes are
            // only stored and appear on the next expose.
            if (!_initialized)
            {
                return;
            }
            using (var context = Gdk.CairoHelper.Create(GdkWindow))
            {
                var angle = 2 * Math.PI;
                // Every size follows the allocation height: for a height of 30 at X 0 and Y 0, the
                // ring has radius 10 centred at (15, 15) with a line width of 3, the dot has
                // radius 5, and the text is drawn at size 15 starting at (30, 20).
                var radius = Allocation.Height / 3d;
                var centerX = (double)(Allocation.Height / 2f) + Allocation.X;
                var centerY = (double)(Allocation.Height / 2f) + Allocation.Y;
                context.LineWidth = Allocation.Height / 10d;
                context.Color = GTKViewUtils.ToCairoColor(BackgroundColor);
                context.Rectangle(Allocation.X, Allocation.Y, Allocation.Width, Allocation.Height);
                context.Fill();
                context.Color = GTKViewUtils.ToCairoColor(_hightLight ? RadioHightLightColor : RadioColor);
                context.Arc(centerX, centerY, radius, 0f, angle);
                context.Stroke();
                if (_active)
                {
                    context.Color = GTKViewUtils.ToCairoColor(RadioColor);
                    context.Arc(centerX, centerY, radius / 2, 0f, angle);
                    context.Fill();
                }
                context.Color = GTKViewUtils.ToCairoColor(_hightLight ? TextHightLightColor : TextColor);
                context.SetFontSize(Allocation.Height / 2f);
                context.MoveTo(Allocation.Height + Allocation.X, Allocation.Height - (Allocation.Height / 3d) + Allocation.Y);
                context.ShowText(_text);
                ((IDisposable)context.Target).Dispose();
                ((IDisposable)context).Dispose();
            }
        }
    }
}
