/*
 * Builds the window's widget tree: one vertical box with a right-aligned version label, a file
 * chooser row, the sheet count label, a status label, a combo row, a report check box and a row of
 * three buttons. MainWindow's constructor calls Build after CheckArgs. It then rewrites several
 * labels, fills the combo, attaches the click and file handlers, and disables Import. Build itself
 * attaches OnDeleteEvent, so closing the window ends the process.
 */
namespace XLS2XD {
    
    
    public partial class MainWindow {
        
        /// <summary>
        /// Root container. It holds the six rows in the order of their Position values, 0 to 6.
        /// </summary>
        private Gtk.VBox vbox2;
        
        private Gtk.HBox hbox4;
        
        /// <summary>
        /// Version label, packed at the end of its row so it sits to the right. The constructor
        /// replaces its text with markup that includes the version.
        /// </summary>
        private Gtk.Label label3;
        
        private Gtk.HBox hbox3;
        
        private Gtk.Label label4;
        
        /// <summary>
        /// File chooser. Its FileSet handler stores the chosen path and enables Analyze. The
        /// constructor adds the Excel and all-files filters.
        /// </summary>
        private Gtk.FileChooserButton filechooserbutton1;
        
        /// <summary>
        /// Sheet count label. The constructor and a successful analysis replace its text from the
        /// template.
        /// </summary>
        private Gtk.Label lbExcelInfo;
        
        /// <summary>
        /// Status label. ExecuteCustomers, ExecuteItemGroups, ExecuteItems and ExecuteItemsFiscal
        /// write progress into it through Application.Invoke.
        /// </summary>
        private Gtk.Label label1;
        
        private Gtk.HBox hbox2;
        
        /// <summary>
        /// Text combo, empty here. The constructor appends the two translated options and selects
        /// index 1, the one that keeps existing data.
        /// </summary>
        private Gtk.ComboBox combobox1;
        
        private Gtk.Label label2;
        
        /// <summary>
        /// Report check box, created checked to match the initial value of showAnalizeReport.
        /// </summary>
        private Gtk.CheckButton chbShowReport;
        
        private Gtk.HBox hbox1;
        
        /// <summary>
        /// Analyze button. It stays enabled from startup, so an analysis can run on the preselected
        /// file.
        /// </summary>
        private Gtk.Button btAnalize;
        
        private Gtk.Button btImport;
        
        private Gtk.Button btClose;
        
        /// <summary>
        /// Creates and packs each widget, shows the children and then the window, and attaches the
        /// close handler. The constructor's later lookups of button labels depend on the image
        /// buttons created here.
        /// </summary>
        protected virtual void Build() {
            // Prepares the icon and GUI support used by the IconLoader calls below.
            Stetic.Gui.Initialize(this);
            // Widget XLS2XD.MainWindow
            WidthRequest = 420;
            // Fixed size of 420 by 310 pixels, matching the default size set at the end. With
            // Resizable and AllowGrow off, the window keeps that size.
            HeightRequest = 310;
            this.Name = "XLS2XD.MainWindow";
            this.Title = Mono.Unix.Catalog.GetString("XLS2XD");
            this.Icon = Stetic.IconLoader.LoadIcon(this, "gtk-go-up", Gtk.IconSize.Menu);
            // CenterAlways keeps the window centred on screen.
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.BorderWidth = ((uint)(6));
            this.Resizable = false;
            this.AllowGrow = false;
            // Container child XLS2XD.MainWindow.Gtk.Container+ContainerChild
            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox4 = new Gtk.HBox();
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;
            this.hbox4.BorderWidth = ((uint)(5));
            // Container child hbox4.Gtk.Box+BoxChild
            this.label3 = new Gtk.Label();
            this.label3.Name = "label3";
            this.label3.Xalign = 1F;
            this.label3.LabelProp = Mono.Unix.Catalog.GetString("<b>Versão: </b>");
            this.label3.UseMarkup = true;
            this.hbox4.Add(this.label3);
            Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox4[this.label3]));
            // PackType End places the version label against the right edge of its row.
            w1.PackType = Gtk.PackType.End;
            w1.Position = 2;
            w1.Expand = false;
            w1.Fill = false;
            this.vbox2.Add(this.hbox4);
            Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox4]));
            w2.Position = 0;
            w2.Expand = false;
            w2.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            // Container child hbox3.Gtk.Box+BoxChild
            this.label4 = new Gtk.Label();
            this.label4.Name = "label4";
            this.label4.LabelProp = Mono.Unix.Catalog.GetString("Ficheiro Excel:");
            this.hbox3.Add(this.label4);
            Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox3[this.label4]));
            w3.Position = 0;
            w3.Expand = false;
            w3.Fill = false;
            // Container child hbox3.Gtk.Box+BoxChild
            this.filechooserbutton1 = new Gtk.FileChooserButton(Mono.Unix.Catalog.GetString("Select a File"), Gtk.FileChooserAction.Open);
            this.filechooserbutton1.Name = "filechooserbutton1";
            this.hbox3.Add(this.filechooserbutton1);
            Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox3[this.filechooserbutton1]));
            w4.Position = 1;
            this.vbox2.Add(this.hbox3);
            Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox3]));
            w5.Position = 1;
            w5.Expand = false;
            w5.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.lbExcelInfo = new Gtk.Label();
            this.lbExcelInfo.HeightRequest = 50;
            this.lbExcelInfo.Name = "lbExcelInfo";
            this.lbExcelInfo.Xalign = 0F;
            // Placeholder text without the Fiscal Brasil line. The constructor overwrites it
            // before the window is used.
            this.lbExcelInfo.LabelProp = "Informação existente no ficheiro Excel\n\nArtigos\t\t: 0\nFamilias\t\t: 0\nEntidades\t: 0";
            this.lbExcelInfo.Wrap = true;
            this.vbox2.Add(this.lbExcelInfo);
            Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.vbox2[this.lbExcelInfo]));
            w6.Position = 2;
            // Container child vbox2.Gtk.Box+BoxChild
            this.label1 = new Gtk.Label();
            this.label1.Name = "label1";
            this.label1.Xalign = 0F;
            // Initial prompt. The worker thread later replaces it with import progress.
            this.label1.LabelProp = Mono.Unix.Catalog.GetString("Por favor escolha o que deseja fazer com os dados existentes:");
            this.label1.Wrap = true;
            this.vbox2.Add(this.label1);
            Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.vbox2[this.label1]));
            w7.Position = 3;
            w7.Expand = false;
            w7.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            this.hbox2.BorderWidth = ((uint)(5));
            // Container child hbox2.Gtk.Box+BoxChild
            this.combobox1 = Gtk.ComboBox.NewText();
            this.combobox1.Name = "combobox1";
            this.hbox2.Add(this.combobox1);
            Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.hbox2[this.combobox1]));
            w8.Position = 0;
            w8.Expand = false;
            // Container child hbox2.Gtk.Box+BoxChild
            this.label2 = new Gtk.Label();
            this.label2.Name = "label2";
            this.label2.LabelProp = Mono.Unix.Catalog.GetString("dados existentes");
            this.hbox2.Add(this.label2);
            Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.hbox2[this.label2]));
            w9.Position = 1;
            w9.Expand = false;
            w9.Fill = false;
            this.vbox2.Add(this.hbox2);
            Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox2]));
            w10.Position = 4;
            w10.Expand = false;
            w10.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.chbShowReport = new Gtk.CheckButton();
            this.chbShowReport.CanFocus = true;
            this.chbShowReport.Name = "chbShowReport";
            this.chbShowReport.Label = Mono.Unix.Catalog.GetString("Mostrar relatorio apos analise do ficheiro excel");
            // Starts checked, matching showAnalizeReport. Unchecking it stops LoadData from
            // opening report.txt.
            this.chbShowReport.Active = true;
            this.chbShowReport.DrawIndicator = true;
            this.chbShowReport.UseUnderline = true;
            this.vbox2.Add(this.chbShowReport);
            Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.vbox2[this.chbShowReport]));
            w11.Position = 5;
            w11.Expand = false;
            w11.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            // Container child hbox1.Gtk.Box+BoxChild
            this.btAnalize = new Gtk.Button();
            this.btAnalize.CanFocus = true;
            this.btAnalize.Name = "btAnalize";
            this.btAnalize.UseUnderline = true;
            // The Analyze label is plain text without markup. The constructor translates the
            // labels of Import and Close, but not this one.
            this.btAnalize.Label = "Analizar";
            Gtk.Image w12 = new Gtk.Image();
            w12.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-refresh", Gtk.IconSize.Menu);
            this.btAnalize.Image = w12;
            this.hbox1.Add(this.btAnalize);
            Gtk.Box.BoxChild w14 = ((Gtk.Box.BoxChild)(this.hbox1[this.btAnalize]));
            w14.Position = 0;
            w14.Expand = false;
            w14.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.btImport = new Gtk.Button();
            this.btImport.CanFocus = true;
            this.btImport.Name = "btImport";
            this.btImport.UseUnderline = true;
            this.btImport.Label = Mono.Unix.Catalog.GetString("Iniciar a Importação");
            Gtk.Image w15 = new Gtk.Image();
            w15.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-apply", Gtk.IconSize.Menu);
            this.btImport.Image = w15;
            this.hbox1.Add(this.btImport);
            Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hbox1[this.btImport]));
            w17.Position = 1;
            w17.Expand = false;
            w17.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.btClose = new Gtk.Button();
            this.btClose.CanFocus = true;
            this.btClose.Name = "btClose";
            this.btClose.UseUnderline = true;
            this.btClose.Label = Mono.Unix.Catalog.GetString("Fechar");
            Gtk.Image w18 = new Gtk.Image();
            w18.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-close", Gtk.IconSize.Menu);
            this.btClose.Image = w18;
            this.hbox1.Add(this.btClose);
            Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(this.hbox1[this.btClose]));
            // Close is packed at the end of the button row, away from Analyze and Import.
            w20.PackType = Gtk.PackType.End;
            w20.Position = 3;
            w20.Expand = false;
            w20.Fill = false;
            this.vbox2.Add(this.hbox1);
            Gtk.Box.BoxChild w21 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox1]));
            w21.Position = 6;
            w21.Expand = false;
            this.Add(this.vbox2);
            // Children are shown before the window itself, so every widget is visible when the
            // window appears.
            if ((this.Child != null)) {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 420;
            this.DefaultHeight = 310;
            this.Show();
            // Closing the window runs OnDeleteEvent, which kills the process, including any
            // running import thread.
            this.DeleteEvent += new Gtk.DeleteEventHandler(this.OnDeleteEvent);
        }
    }
}
