/*
 * Wraps a GTK combo box whose rows hold an icon, a text and an integer id. Each selection change
 * is reported through OnComboClickEvent with that row's text and id. A dictionary keyed by text
 * rejects duplicate texts and lets SetPosition select an entry by its text.
 */
using System;
using System.Collections.Generic;
using Gtk;

namespace XRest
{
    public class CustomComboBoxCC : Gtk.Paned
    {
        public delegate void ComboClickEvent(string text, int id);

        public event ComboClickEvent OnComboClickEvent;

        /// <summary>
        /// Columns are 0 pixbuf, 1 text and 2 id; OnChange reads columns 1 and 2.
        /// </summary>
        private ListStore store;

        private VBox vbox;

        private ComboBox combo;

        /// <summary>
        /// Maps each text to its id. SetPosition(string) uses that id as the row index, so it picks
        /// the right row only when ids match row order starting at 0.
        /// </summary>
        private Dictionary<string, int> ItemsPosition;

        public CustomComboBoxCC()
        {
            this.ItemsPosition = new Dictionary<string, int>();

            this.vbox = new VBox(false, 5);
            this.vbox.BorderWidth = 0;
            CellRendererPixbuf imageStore = new CellRendererPixbuf();
            CellRendererText textStore = new CellRendererText();

            this.store = new ListStore(typeof(Gdk.Pixbuf), typeof(string), typeof(int));
            this.combo = new ComboBox(this.store);
            this.combo.HeightRequest = 40;

            this.combo.Changed += this.OnChange;

            this.combo.PackStart(imageStore, false);
            this.combo.PackStart(textStore, false);

            this.combo.AddAttribute(imageStore, "pixbuf", 0);
            this.combo.AddAttribute(textStore, "text", 1);
            TreeIter iter;
            if (this.store.GetIterFirst(out iter))
            {
                this.combo.SetActiveIter(iter);
            }
            this.vbox.PackStart(this.combo, false, false, 0);
            this.Add(this.vbox);
            this.ShowAll();
        }

        protected void OnChange(object sender, EventArgs args)
        {
            TreeIter iter;
            string text = string.Empty;
            // With no active row, the event receives an empty text and Int32.MinValue.
            int id = Int32.MinValue;
            if ((sender as ComboBox).GetActiveIter(out iter))
            {
                text = (string)store.GetValue(iter, 1);
                id = (int)store.GetValue(iter, 2);
            }

            if (this.OnComboClickEvent != null)
            {
                this.OnComboClickEvent(text, id);
            }
        }

        public void AddItem(Gdk.Pixbuf image, string text, int id)
        {
            // A repeated text is ignored, even if its id differs.
            if (!this.ItemsPosition.ContainsKey(text))
            {
                this.ItemsPosition.Add(text, id);
                this.store.AppendValues(image, text, id);
                TreeIter iter;
                // The first row is selected after every add, so adding an item resets any choice
                // to the first entry.
                if (this.store.GetIterFirst(out iter))
                {
                    this.combo.SetActiveIter(iter);
                }

                this.ShowAll();
            }
        }

        public void SetPosition(int position)
        {
            // A position of -1 leaves no row active.
            this.combo.Active = position;
        }

        public void SetPosition(string text)
        {
            if (this.ItemsPosition.ContainsKey(text))
            {
                this.combo.Active = this.ItemsPosition[text];
            }
            else
            {
                this.combo.Active = -1;
            }
        }

        /// <summary>
        /// Counts distinct texts, which equals the number of rows because duplicates are never
        /// added.
        /// </summary>
        public int Count()
        {
            return this.ItemsPosition.Keys.Count;
        }

        /// <summary>
        /// The rows and the ItemsPosition entries are cleared.
        /// </summary>
        public void Clear()
        {
            this.ItemsPosition.Clear();
            this.store = new ListStore(typeof(Gdk.Pixbuf), typeof(string), typeof(int));
            combo.Model = this.store;
        }

    }
}
