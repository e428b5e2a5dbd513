/*
 * Builds and runs a top-level dialog window for setting up twenty kitchen printer rows, numbered 1
 * to 20. Each row has a plain combo box, an editable port combo, description, terminal and layout
 * text entries, and a test button. The constructor makes the window a dialog of its parent and
 * hooks the close event. It then builds the widgets and attaches one Changed handler per combo
 * box. After that it initialises and clears the controls, loads each numbered printer into its row
 * and finally enables keyboard handling, strictly in that order.
 */
using XRest;
using RalnoRa.Utils;
using System.IO.Ports;
using System;
using Gtk;
using Gdk;

namespace XRest
{
public partial class KitchenPrintersUI: Gtk.Window
{
	private Gtk.VBox vbox2;
	private Gtk.ScrolledWindow ScroolBarLarge;
	private Gtk.Table table1;
	/// <summary>
	/// Each per-row group of widgets is declared in string order (1, 10, 11 … 19, 2, 20, 3 …), so
	/// the numeric suffix, not the position in this list, tells which row a widget belongs to.
	/// </summary>
	private Gtk.ComboBoxEntry cmbPort1;
	private Gtk.ComboBoxEntry cmbPort10;
	private Gtk.ComboBoxEntry cmbPort11;
	private Gtk.ComboBoxEntry cmbPort12;
	private Gtk.ComboBoxEntry cmbPort13;
	private Gtk.ComboBoxEntry cmbPort14;
	private Gtk.ComboBoxEntry cmbPort15;
	private Gtk.ComboBoxEntry cmbPort16;
	private Gtk.ComboBoxEntry cmbPort17;
	private Gtk.ComboBoxEntry cmbPort18;
	private Gtk.ComboBoxEntry cmbPort19;
	private Gtk.ComboBoxEntry cmbPort2;
	private Gtk.ComboBoxEntry cmbPort20;
	private Gtk.ComboBoxEntry cmbPort3;
	private Gtk.ComboBoxEntry cmbPort4;
	private Gtk.ComboBoxEntry cmbPort5;
	private Gtk.ComboBoxEntry cmbPort6;
	private Gtk.ComboBoxEntry cmbPort7;
	private Gtk.ComboBoxEntry cmbPort8;
	private Gtk.ComboBoxEntry cmbPort9;
	private Gtk.ComboBox combobox1;
	private Gtk.ComboBox combobox10;
	private Gtk.ComboBox combobox11;
	private Gtk.ComboBox combobox12;
	private Gtk.ComboBox combobox13;
	private Gtk.ComboBox combobox14;
	private Gtk.ComboBox combobox15;
	private Gtk.ComboBox combobox16;
	private Gtk.ComboBox combobox17;
	private Gtk.ComboBox combobox18;
	private Gtk.ComboBox combobox19;
	private Gtk.ComboBox combobox2;
	private Gtk.ComboBox combobox20;
	private Gtk.ComboBox combobox3;
	private Gtk.ComboBox combobox4;
	private Gtk.ComboBox combobox5;
	private Gtk.ComboBox combobox6;
	private Gtk.ComboBox combobox7;
	private Gtk.ComboBox combobox8;
	private Gtk.ComboBox combobox9;
	private Gtk.Label label10;
	private Gtk.Label label11;
	private Gtk.Label label12;
	private Gtk.Label label13;
	private Gtk.Label label14;
	private Gtk.Label label15;
	private Gtk.Label label16;
	private Gtk.Label label17;
	private Gtk.Label label18;
	private Gtk.Label label19;
	private Gtk.Label label20;
	private Gtk.Label label21;
	private Gtk.Label label22;
	private Gtk.Label label23;
	private Gtk.Label label24;
	private Gtk.Label label25;
	private Gtk.Label label26;
	private Gtk.Label label27;
	private Gtk.Label label28;
	private Gtk.Label label9;
	private Gtk.Label labelDescription;
	private Gtk.Label labelDriver;
	private Gtk.Label labelNumber;
	private Gtk.Label labelPort;
	private Gtk.Label labelReportFile;
	private Gtk.Label labelTerminal;
	private Gtk.Entry txtDescr1;
	private Gtk.Entry txtDescr10;
	private Gtk.Entry txtDescr11;
	private Gtk.Entry txtDescr12;
	private Gtk.Entry txtDescr13;
	private Gtk.Entry txtDescr14;
	private Gtk.Entry txtDescr15;
	private Gtk.Entry txtDescr16;
	private Gtk.Entry txtDescr17;
	private Gtk.Entry txtDescr18;
	private Gtk.Entry txtDescr19;
	private Gtk.Entry txtDescr2;
	private Gtk.Entry txtDescr20;
	private Gtk.Entry txtDescr3;
	private Gtk.Entry txtDescr4;
	private Gtk.Entry txtDescr5;
	private Gtk.Entry txtDescr6;
	private Gtk.Entry txtDescr7;
	private Gtk.Entry txtDescr8;
	private Gtk.Entry txtDescr9;
	private Gtk.Entry txtLayout1;
	private Gtk.Entry txtLayout10;
	private Gtk.Entry txtLayout11;
	private Gtk.Entry txtLayout12;
	private Gtk.Entry txtLayout13;
	private Gtk.Entry txtLayout14;
	private Gtk.Entry txtLayout15;
	private Gtk.Entry txtLayout16;
	private Gtk.Entry txtLayout17;
	private Gtk.Entry txtLayout18;
	private Gtk.Entry txtLayout19;
	private Gtk.Entry txtLayout2;
	private Gtk.Entry txtLayout20;
	private Gtk.Entry txtLayout3;
	private Gtk.Entry txtLayout4;
	private Gtk.Entry txtLayout5;
	private Gtk.Entry txtLayout6;
	private Gtk.Entry txtLayout7;
	private Gtk.Entry txtLayout8;
	private Gtk.Entry txtLayout9;
	private Gtk.Entry txtTerm1;
	private Gtk.Entry txtTerm10;
	private Gtk.Entry txtTerm11;
	private Gtk.Entry txtTerm12;
	private Gtk.Entry txtTerm13;
	private Gtk.Entry txtTerm14;
	private Gtk.Entry txtTerm15;
	private Gtk.Entry txtTerm16;
	private Gtk.Entry txtTerm17;
	private Gtk.Entry txtTerm18;
	private Gtk.Entry txtTerm19;
	private Gtk.Entry txtTerm2;
	private Gtk.Entry txtTerm20;
	private Gtk.Entry txtTerm3;
	private Gtk.Entry txtTerm4;
	private Gtk.Entry txtTerm5;
	private Gtk.Entry txtTerm6;
	private Gtk.Entry txtTerm7;
	private Gtk.Entry txtTerm8;
	private Gtk.Entry txtTerm9;
	
	private Gtk.HBox hbox1;
	
	/// <summary>
	/// One test button per row, numbered like the row widgets. The keyboard, close and save buttons
	/// are shared by the whole window.
	/// </summary>
	private XDctrButtonWT keyboardButton;
	private Gtk.Fixed fixed5;
	private XDctrButtonWT buttonClose; 
	private XDctrButtonWT buttonSave;
	private Gtk.Label labelTitle;
	private XDctrButtonWT buttonTestPrinter1; 
	private XDctrButtonWT buttonTestPrinter2; 
	private XDctrButtonWT buttonTestPrinter3; 
	private XDctrButtonWT buttonTestPrinter4; 
	private XDctrButtonWT buttonTestPrinter5;
	private XDctrButtonWT buttonTestPrinter6;
	private XDctrButtonWT buttonTestPrinter7; 
	private XDctrButtonWT buttonTestPrinter8;
	private XDctrButtonWT buttonTestPrinter9;
	private XDctrButtonWT buttonTestPrinter10;
	private XDctrButtonWT buttonTestPrinter11; 
	private XDctrButtonWT buttonTestPrinter12; 
	private XDctrButtonWT buttonTestPrinter13; 
	private XDctrButtonWT buttonTestPrinter14; 
	private XDctrButtonWT buttonTestPrinter15;
	private XDctrButtonWT buttonTestPrinter16;
	private XDctrButtonWT buttonTestPrinter17; 
	private XDctrButtonWT buttonTestPrinter18;
	private XDctrButtonWT buttonTestPrinter19;
	private XDctrButtonWT buttonTestPrinter20;

	/// <summary>
	/// Field initialisers run before the constructor body, so this scaled height of 30 units is
	/// already set when MyBuild runs.
	/// </summary>
	private int heightButtonTest = ViewUtils.scaleHeight(30);
	private Gtk.Window parentForm;
	private object currentFocusedObject;
	/// <summary>
	/// The serial port names are read once, when the window is constructed. A port attached after
	/// that only shows up in a newly opened window. If no ports exist, the array is empty rather
	/// than null.
	/// </summary>
	string [] listComPorts = SerialPort.GetPortNames();

	public KitchenPrintersUI(Gtk.Window parent): base (Gtk.WindowType.Toplevel)
	{
		// The parent is kept in a field as well as being set as TransientFor. TransientFor keeps
		// this window stacked above the parent, and the Dialog hint asks the window manager to
		// treat it as a dialog.
		this.parentForm = parent;
		this.TransientFor = parent;
		this.TypeHint = WindowTypeHint.Dialog;

		// The close handler is attached before any widget is built, so it applies from the first
		// moment the window exists.
		this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);


		this.MyBuild();
		// The handlers are attached only after MyBuild, because the combobox fields must already
		// hold widgets; subscribing through a null field would throw a NullReferenceException.
		// Each combo box gets its own numbered handler, so combobox7 raises only
		// OnCombobox7Changed.
		this.combobox1.Changed += new EventHandler(this.OnCombobox1Changed);
		this.combobox2.Changed += new EventHandler(this.OnCombobox2Changed);
		this.combobox3.Changed += new EventHandler(this.OnCombobox3Changed);
		this.combobox4.Changed += new EventHandler(this.OnCombobox4Changed);
		this.combobox5.Changed += new EventHandler(this.OnCombobox5Changed);
		this.combobox6.Changed += new EventHandler(this.OnCombobox6Changed);
		this.combobox7.Changed += new EventHandler(this.OnCombobox7Changed);
		this.combobox8.Changed += new EventHandler(this.OnCombobox8Changed);
		this.combobox9.Changed += new EventHandler(this.OnCombobox9Changed);
		this.combobox10.Changed += new EventHandler(this.OnCombobox10Changed);
		this.combobox11.Changed += new EventHandler(this.OnCombobox11Changed);
		this.combobox12.Changed += new EventHandler(this.OnCombobox12Changed);
		this.combobox13.Changed += new EventHandler(this.OnCombobox13Changed);
		this.combobox14.Changed += new EventHandler(this.OnCombobox14Changed);
		this.combobox15.Changed += new EventHandler(this.OnCombobox15Changed);
		this.combobox16.Changed += new EventHandler(this.OnCombobox16Changed);
		this.combobox17.Changed += new EventHandler(this.OnCombobox17Changed);
		this.combobox18.Changed += new EventHandler(this.OnCombobox18Changed);
		this.combobox19.Changed += new EventHandler(this.OnCombobox19Changed);
		this.combobox20.Changed += new EventHandler(this.OnCombobox20Changed);
		// These run after the handlers are attached, so any selection that InitializeControls,
		// ClearAll or a LoadPrinter call sets on a combo box already raises that row's Changed
		// handler.
		InitializeControls ();
		// Clearing comes before loading, so a row whose LoadPrinter call fills in nothing keeps
		// the cleared state instead of leftover values.
		ClearAll ();

		// The rows load one by one in ascending number, each through its own method, so a change
		// to one row's loading has to be repeated across all twenty methods.
		LoadPrinter1 ();
		LoadPrinter2 ();
		LoadPrinter3 ();
		LoadPrinter4 ();
		LoadPrinter5 ();
		LoadPrinter6 ();
		LoadPrinter7 ();
		LoadPrinter8 ();
		LoadPrinter9 ();
		LoadPrinter10 ();
		LoadPrinter11 ();
		LoadPrinter12 ();
		LoadPrinter13 ();
		LoadPrinter14 ();
		LoadPrinter15 ();
		LoadPrinter16 ();
		LoadPrinter17 ();
		LoadPrinter18 ();
		LoadPrinter19 ();
		LoadPrinter20 ();

		// Keyboard handling is switched on last, once every row has been cleared and loaded.
		ActivateKeyboardEvents ();
	                    
	}	
}
}
