/*
 * Represents one configurable report column as a row with a check box carrying the column's label,
 * a description label and a two-entry alignment combo. Callers set PropLabel, PropName and the
 * other properties, read Value and Alignment back, and listen to XDctrSortRelesed, which fires
 * when the check box is pressed. Build creates the widgets. The constructor then fills the combo
 * and the label with translated texts, so the entry order must match the index mapping in
 * Alignment.
 */
using System;
using Gtk;
using static RalnoRa.Utils.Localization;

#pragma warning disable 612

namespace XRest
{

	[System.ComponentModel.ToolboxItem(true)]
	public class SortableCfgReportObjectWT : BinContainer
	{
        private Gtk.HBox hbox1;
        private Gtk.CheckButton MainCb;
        private Gtk.Label DescLabel;
        private Gtk.ComboBox cbAlingment;

        private string _propName;
        /// <summary>
        /// Setting the label updates the check box text and keeps a copy in _label for the getter.
        /// </summary>
        public string PropLabel
        {
            get {
                return _label;
            }
            set {
				this.MainCb.Label = value;
                _label = value;
            }
        }
        public string PropName
        {
            get {
                return _propName;
            }
            set {

                _propName = value;
            }
        }
        /// <summary>
        /// Combo index 0 means "right". Any other index, including -1 when nothing is selected,
        /// reads as "left".
        /// </summary>
        public string Alignment
        {
            get {
                string a = "";
                if (this.cbAlingment.Active == 0) {
                    a = "right";
                }
                else {
                    a = "left";
                }
                return a;
            }
            // Only the exact string "right" selects index 0. Every other value, null included,
            // selects index 1.
            set {

                if (value == "right") {
                    this.cbAlingment.Active = 0;
                }
                else
                {
                    this.cbAlingment.Active = 1;
                }
            }
        }
        public bool Value
        {
            get {
                return this.MainCb.Active;
            }
            set {

                this.MainCb.Active = value;
            }
        }

        /// <summary>
        /// The check box's first child must be a Label, which exists because Build gives the check
        /// box a label. The value is appended as the size in points to an Arial font description.
        /// </summary>
        public int TextSize
        {
            set {
                (MainCb.Children[0] as Label).ModifyFont(Pango.FontDescription.FromString("Arial " + value));
            }
        }

        private string _decimalPlaces;
        private string _columnWidth;
        /// <summary>
        /// Both are stored as plain strings and do not affect any widget here.
        /// </summary>
        public string DecimalPlaces { get { return _decimalPlaces; } set { _decimalPlaces = value; } }
        public string ColumnWidth { get { return _columnWidth; } set { _columnWidth = value; } }

        private string _label;

        /// <summary>
        /// Raised with this row as sender and the check box's event arguments.
        /// </summary>
        public event Relesed XDctrSortRelesed;
        public delegate void Relesed(object sender, EventArgs args);


        protected virtual void Build()
		{
			// Widget XRest.SortableCfgReportObjectWT
			this.Name = "XRest.SortableCfgReportObjectWT";
			// Container child XRest.SortableCfgReportObjectWT.Gtk.Container+ContainerChild
			this.hbox1 = new global::Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// Container child hbox1.Gtk.Box+BoxChild
			this.MainCb = new global::Gtk.CheckButton ();
			this.MainCb.CanFocus = true;
			this.MainCb.Name = "MainCb";
			this.MainCb.Label = "Label";
			this.MainCb.DrawIndicator = true;
			this.MainCb.UseUnderline = true;
			this.hbox1.Add (this.MainCb);
			global::Gtk.Box.BoxChild w1 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.MainCb]));
			w1.Position = 0;
			// Container child hbox1.Gtk.Box+BoxChild
			this.DescLabel = new global::Gtk.Label ();
			this.DescLabel.Name = "DescLabel";
			this.hbox1.Add (this.DescLabel);
			global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.DescLabel]));
			w2.Position = 1;
			w2.Expand = false;
			w2.Fill = false;
			// Container child hbox1.Gtk.Box+BoxChild
			this.cbAlingment = Gtk.ComboBox.NewText ();
			this.cbAlingment.Name = "cbAlingment";
			this.hbox1.Add (this.cbAlingment);
			global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.cbAlingment]));
			w3.Position = 2;
			w3.Expand = false;
			w3.Fill = false;
			this.Add (this.hbox1);
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			// The row itself stays hidden until a caller shows it. Its children were already shown
			// above.
			this.Hide ();
			// Pressed fires when the mouse button goes down, before the click toggles the box. A
			// handler reading Value still sees the previous state.
			this.MainCb.Pressed += new global::System.EventHandler (this.OnMainCbPressed);
		}

		public SortableCfgReportObjectWT ()
		{
			this.Build ();
			// The first appended text becomes index 0, which the Alignment property maps to
			// "right".
			cbAlingment.AppendText ( Language.Translate(12311));
            cbAlingment.AppendText (Language.Translate(12310));
            DescLabel.Text = Language.Translate(2106);
		}

		protected void OnMainCbPressed (object sender, EventArgs e)
		{
            if (this.XDctrSortRelesed != null)
            {
                XDctrSortRelesed(this, e);
            }
		}
    }
}
