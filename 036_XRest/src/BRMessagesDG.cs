/*
 * Modal message dialog showing a text in a scrollable label above the given parent; the
 * constructor calls ShowAll, so creating an instance displays it, and OK destroys it.
 */
using System;
using Gtk;

namespace XRest
{
    public partial class BRMessagesDG : Gtk.Dialog
    {
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.Label labelMessage;
        private Gtk.Button buttonOk;

        public BRMessagesDG(string msg, string title, Gtk.Dialog parent, Gtk.DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data)
        {
            this.TransientFor = parent;
            this.Build();
            this.Modal = true;
            this.labelMessage.Text = msg;
            this.ShowAll();
        }

        protected void OnButtonOkClicked(object sender, EventArgs e)
        {
            this.Destroy();
        }
    }
}
