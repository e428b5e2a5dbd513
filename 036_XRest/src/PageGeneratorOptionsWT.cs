/*
 * Builds a modal, undecorated options dialog for the page generator and saves the chosen settings
 * to an XML file. The constructor builds the widgets, wires the close and OK handlers, then fills
 * the widgets from LoadPageGeneratorOptions, which falls back to fixed defaults when the file is
 * missing or unreadable. On OK the inputs are range-checked, copied into the static
 * PageGeneratorOptions.Options, saved, and the dialog responds Accept and is destroyed. A keyboard
 * button is enabled only while a supported entry has focus, and it writes a numeric keyboard's
 * result into that entry.
 */
using System;
using Gtk;
using Gdk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class PageGeneratorOptionsWT : Gtk.Dialog
    {
        //CONTENT
		private CheckButton cbOrderId;
		private CheckButton cbPreservateFirstPage;
		private CheckButton cbBackuFirstPage;
		private EntryXD  entryBackupPage;
        private EntryXD entryNColumns;
        private EntryXD entryNRows;

        //BOTTOM BUTTONS
        private XDctrButtonWT cancelBt;
        private XDctrButtonWT okBt;
		/// <summary>
		/// Starts insensitive and is enabled by ActivateKeyboard only while an entry with that
		/// focus handler is focused.
		/// </summary>
		private XDctrButtonWT keyboardBt;
		
		
		/// <summary>
		/// Chooses the generator name in the title, whether the preserve-first-page option is
		/// usable, and whether that option is stored on OK.
		/// </summary>
		private PageGeneratorOptions.GeneratorType _funtionOption;
		
		/// <summary>
		/// The widget that last gained focus through ActivateKeyboard, and the target that
		/// OpenKeyboard writes into.
		/// </summary>
		private object currentFocusedObject;

		
		public PageGeneratorOptionsWT (Gtk.Window parent, PageGeneratorOptions.GeneratorType funtionOption)
        {
            //Gobject properties
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
			
			_funtionOption = funtionOption;

            // The order matters: LoadEvents hooks handlers onto buttons that MyBuild creates, and
            // LoadWidgetsOptions then overwrites the default texts set while building with the
            // stored options.
            MyBuild();
            LoadEvents();
            LoadWidgetsOptions();
        }

        private void MyBuild()
        {
            try
            {
                this.SetSizeRequest(450, 300);

                Gtk.Fixed fixedMainContainer = new Gtk.Fixed();
				
				// AUTOPLU and AUTOFAMI map to their own names, and every other generator type is
				// shown as AUTOFAMIXPLUS.
				string funtionName = _funtionOption == PageGeneratorOptions.GeneratorType.AUTOPLU ? "AUTOPLU": _funtionOption == PageGeneratorOptions.GeneratorType.AUTOFAMI ? "AUTOFAMI" : "AUTOFAMIXPLUS";
				
                // Panel and inner box share the 450x300 size set on the dialog, so the layout
                // fills the window exactly.
                SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMainContainer,450,300);

                Gtk.Label labelTitle = new Gtk.Label(Language.Translate(2019) + " " + funtionName);
                SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H1);

                Gtk.VBox mainContainer = new Gtk.VBox();
				
				string mySecondPageLabel = Language.Translate(2210) + " x " + Language.Translate(2209);
				
                mainContainer.SetSizeRequest(450,300);
                mainContainer.BorderWidth = 10;
				
                #region BottomContent

                keyboardBt = new XDctrButtonWT(ButtonType.openKeyboard);
				keyboardBt.HeightRequest = ViewUtils.scaleHeight(45);
				keyboardBt.Sensitive = false;
				keyboardBt.Clicked += OpenKeyboard;
                cancelBt = new XDctrButtonWT(ButtonType.cancel);
                cancelBt.HeightRequest = ViewUtils.scaleHeight(45);
                okBt = new XDctrButtonWT(ButtonType.ok);
                okBt.HeightRequest = ViewUtils.scaleHeight(45);
				

                #endregion

                #region CheckButtons

                Gtk.Label labelOrdenacaoPorId = new Gtk.Label(Language.Translate(14152));
                labelOrdenacaoPorId.Xalign = 0;
                labelOrdenacaoPorId.WidthRequest = 250;

                SkinUtilsUI.Font.SetLabelFont(labelOrdenacaoPorId, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				
                cbOrderId = new CheckButton();
                cbOrderId.SetSizeRequest(25,25);

				Gtk.Label labelCbPreservarPrimeiraPagina = new Gtk.Label(Language.Translate(14153));
                labelCbPreservarPrimeiraPagina.Xalign = 0;
                labelCbPreservarPrimeiraPagina.WidthRequest = 250;

                SkinUtilsUI.Font.SetLabelFont(labelCbPreservarPrimeiraPagina, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                cbPreservateFirstPage = new CheckButton();
                cbPreservateFirstPage.SetSizeRequest(25,25);
				
				Gtk.Label labelBackuPage = new Gtk.Label(Language.Translate(14172));
                labelBackuPage.Xalign = 0;
                labelBackuPage.WidthRequest = 250;

                SkinUtilsUI.Font.SetLabelFont(labelBackuPage, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                cbBackuFirstPage = new CheckButton();
                cbBackuFirstPage.SetSizeRequest(25,25);
				// Starts active so the backup page entry starts sensitive. Later Active changes,
				// including the one in LoadWidgetsOptions, run HandleToggled to keep the entry in
				// step.
				cbBackuFirstPage.Active = true;
				cbBackuFirstPage.Toggled += HandleToggled;
				
				Gtk.Label labelBackuPageNumber = new Gtk.Label("Pagina de backup");
                labelBackuPageNumber.Xalign = 0;
                labelBackuPageNumber.WidthRequest = 250;

                SkinUtilsUI.Font.SetLabelFont(labelBackuPageNumber, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				entryBackupPage = new EntryXD();
                entryBackupPage.Xalign = 1;
                entryBackupPage.WidthRequest = 50;
                entryBackupPage.HasFrame = true;
                entryBackupPage.AcceptsNegativeSignal = false;
                entryBackupPage.Format = EntryXD.FormatType.Integer;
                // Placeholder default matching the reset value in LoadPageGeneratorOptions. It is
                // replaced by the stored value in LoadWidgetsOptions.
                entryBackupPage.Text = "1101";
				entryBackupPage.FocusInEvent += ActivateKeyboard;
				
				Gtk.Label labelSecondPage = new Gtk.Label(mySecondPageLabel);
                labelSecondPage.Xalign = 0;
                labelSecondPage.WidthRequest = 250;

                SkinUtilsUI.Font.SetLabelFont(labelSecondPage, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				entryNColumns = new EntryXD();
                entryNColumns.Xalign = 1;
                entryNColumns.WidthRequest = 50;
                entryNColumns.HasFrame = true;
                entryNColumns.AcceptsNegativeSignal = false;
                entryNColumns.Format = EntryXD.FormatType.Integer;
                entryNColumns.Text = "6";
				entryNColumns.FocusInEvent += ActivateKeyboard;
				// Both insert and delete are watched, so typing or erasing digits in the columns
				// entry can copy the value into the rows entry.
				entryNColumns.TextInserted += OnEntryColumnsTextChangeHandler;
				entryNColumns.TextDeleted += OnEntryColumnsTextChangeHandler;
				
				entryNRows = new EntryXD();
                entryNRows.Xalign = 1;
                entryNRows.WidthRequest = 50;
                entryNRows.HasFrame = true;
                entryNRows.AcceptsNegativeSignal = false;
                entryNRows.Format = EntryXD.FormatType.Integer;
                entryNRows.Text = "6";
				
                #endregion

                mainContainer.Add(labelTitle);

                Gtk.HBox hboxAux = new HBox();

                hboxAux = new HBox();
                hboxAux.PackStart(labelOrdenacaoPorId, false, false, 5);
                hboxAux.PackStart(cbOrderId, false, false, 5);
				// Each option row is a fresh HBox of a fixed-width label plus its control, so the
				// controls line up in one column.
				mainContainer.PackStart(hboxAux, true, true, 10);

                hboxAux = new HBox();
                hboxAux.PackStart(labelCbPreservarPrimeiraPagina, false, false, 5);
                hboxAux.PackStart(cbPreservateFirstPage, false, false, 5);
                mainContainer.PackStart(hboxAux, true, true, 10);
				
				
				// Preserving the first page is greyed out for AUTOFAMI, and on OK it is stored
				// only for AUTOPLU.
				if(_funtionOption == PageGeneratorOptions.GeneratorType.AUTOFAMI){
					cbPreservateFirstPage.Sensitive = false;
					labelCbPreservarPrimeiraPagina.Sensitive = false;
				}
				
				hboxAux = new HBox();
                hboxAux.PackStart(labelBackuPage, false, false, 5);
                hboxAux.PackStart(cbBackuFirstPage, false, false, 5);
                mainContainer.PackStart(hboxAux, true, true, 10);
				
				hboxAux = new HBox();
                hboxAux.PackStart(labelBackuPageNumber, false, false, 5);
                hboxAux.PackStart(entryBackupPage, false, false, 5);
                mainContainer.PackStart(hboxAux, true, true, 10);
				
				hboxAux = new HBox();
                hboxAux.PackStart(labelSecondPage, false, false, 5);
                hboxAux.PackStart(entryNColumns, false, false, 5);
				hboxAux.PackStart(entryNRows, false, false, 5);
                mainContainer.PackStart(hboxAux, true, true, 10);

                hboxAux = new HBox();
				hboxAux.PackStart(keyboardBt, false, false, 5);
                hboxAux.PackEnd(okBt, false, true,5);
                hboxAux.PackEnd(cancelBt, false, true,5);
                // PackEnd places OK at the far right with Cancel to its left, while the keyboard
                // button stays on the left.
                mainContainer.PackEnd(hboxAux, false, true, 5);
				
				
				

                fixedMainContainer.Put(mainContainer, 0, 0);
                this.VBox.Add(fixedMainContainer);

                this.ShowAll();
            }
            catch (Exception err)
            {
                // Build errors are logged and swallowed, so the constructor still goes on to
                // LoadEvents and LoadWidgetsOptions.
                Log.Write(err);
            }
        }
		
		/// <summary>
		/// Mirrors the column count into the rows entry whenever the text parses into 6..10. For
		/// example, typing "1" then "0" leaves rows alone at "1" and sets rows to "10" once the
		/// text reads "10". Out-of-range text never changes rows.
		/// </summary>
		protected void OnEntryColumnsTextChangeHandler (object o, EventArgs args)
	    {
	        if(!String.IsNullOrEmpty(entryNColumns.Text) &&
	           (entryNColumns.GetInteger() >= 6 && 
	            entryNColumns.GetInteger() <= 10))
	        {
	            entryNRows.Text = entryNColumns.Text;
	        }
	    }
		
		/// <summary>
		/// Keeps the backup page entry editable only while the backup checkbox is checked.
		/// </summary>
		protected void HandleToggled (object sender, EventArgs e)
		{
			if((sender as CheckButton).Active)
			{
				entryBackupPage.Sensitive = true;
				return;
			}
			entryBackupPage.Sensitive = false;
		}

        private void LoadEvents()
        {	
			this.DeleteEvent += new Gtk.DeleteEventHandler(HandleDeleteEvent);
            // Cancel reuses the delete handler with null arguments; that handler ignores them and
            // only destroys the dialog.
            cancelBt.Clicked += delegate(XDctrButtonWT button)
            { 	HandleDeleteEvent(null,null); };
            okBt.Clicked += OnOkBtClickedHandler;
        }
        /// <summary>
        /// Reads the options file, or falls back to defaults, and then pushes each value into its
        /// widget.
        /// </summary>
        private void LoadWidgetsOptions()
        {
        	LoadPageGeneratorOptions();
			
			cbOrderId.Active = PageGeneratorOptions.Options.OrderById;
			cbPreservateFirstPage.Active = PageGeneratorOptions.Options.PreservateFirstPage;
			cbBackuFirstPage.Active = PageGeneratorOptions.Options.BackupFirstPage;
			entryBackupPage.Text = PageGeneratorOptions.Options.BackupPage.ToString();
			
			// Columns are set before rows because setting the columns text can fire
			// OnEntryColumnsTextChangeHandler, which copies columns into rows. Assigning rows
			// afterwards keeps the stored row count.
			entryNColumns.Text = PageGeneratorOptions.Options.NumberOfColumns.ToString();
			entryNRows.Text = PageGeneratorOptions.Options.NumberOfRows.ToString();
        }
        protected void HandleDeleteEvent(object o, DeleteEventArgs args)
        {
            this.Destroy();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. A backup page of 0 or less returns
        /// silently. A page from 1 to 1100 shows a message naming 1100. Columns and rows must each
        /// fall in 6..10. Only valid input replaces Options, is saved, and closes the dialog with
        /// Accept.
        /// </summary>
        protected void OnOkBtClickedHandler(XDctrButtonWT button)
        {
			if(entryBackupPage.GetInteger() <= 0){ return; }
			
			if(entryBackupPage.GetInteger() <= 1100){
				MessageDG.ShowInfo(this, Constant.ApplicationName, String.Format(Language.Translate(14171), 1100));
				return;
			}
			
			if(entryNColumns.GetInteger() < 6 || entryNColumns.GetInteger() > 10){
				MessageDG.ShowInfo(this, Constant.ApplicationName, String.Format(Language.Translate(2204), 6, 10));
				return;
			}
			
			if(entryNRows.GetInteger() < 6 || entryNRows.GetInteger() > 10){
				MessageDG.ShowInfo(this, Constant.ApplicationName, String.Format(Language.Translate(2204), 6, 10));
				return;
			}
			
			if(entryBackupPage.GetInteger() == 1){
				return;
			}
			
			// A new struct replaces the loaded options, so only the fields assigned below carry
			// the dialog's values.
			PageGeneratorOptions.Options = new PageGeneratorOptions.PageGeneratorStruct();
			PageGeneratorOptions.Options.OrderById = cbOrderId.Active;
			// Only AUTOPLU may keep the preserve flag; every other generator type stores false,
			// whatever the checkbox shows.
			if(_funtionOption == PageGeneratorOptions.GeneratorType.AUTOPLU){
				PageGeneratorOptions.Options.PreservateFirstPage = cbPreservateFirstPage.Active;
			}else{
				PageGeneratorOptions.Options.PreservateFirstPage = false;
			}
			
			PageGeneratorOptions.Options.BackupFirstPage = cbBackuFirstPage.Active;
			PageGeneratorOptions.Options.BackupPage = entryBackupPage.GetInteger();
			
			PageGeneratorOptions.Options.NumberOfColumns = entryNColumns.GetInteger();
			PageGeneratorOptions.Options.NumberOfRows = entryNRows.GetInteger();
			
			SavePageGeneratorOptions();
			
            // Respond is emitted before Destroy, so a caller waiting on the dialog's response sees
            // Accept.
            this.Respond(Gtk.ResponseType.Accept);

            HandleDeleteEvent(null,null);
        }

        /// <summary>
        /// Writes Options to PAGE_GENERATOR_OPTIONS.xml under Constant.PathXml. If the write
        /// throws, the file is deleted, so the next load falls back to defaults instead of reading
        /// a partial file.
        /// </summary>
        public static void SavePageGeneratorOptions()
        {
            try
            {
                Serialize.SerializeToXmlUft8<PageGeneratorOptions.PageGeneratorStruct>(Constant.PathXml + "PAGE_GENERATOR_OPTIONS.xml", PageGeneratorOptions.Options);
            }
            catch (Exception)
            {
                if (System.IO.File.Exists(Constant.PathXml + "PAGE_GENERATOR_OPTIONS.xml"))
                    System.IO.File.Delete(Constant.PathXml + "PAGE_GENERATOR_OPTIONS.xml");

            }

        }

        /// <summary>
        /// Fills the static Options from the XML file. A missing file or any deserialisation error
        /// sets the defaults: no id ordering, no preserved first page, backup on page 1101, 6
        /// columns and 6 rows.
        /// </summary>
        public static void LoadPageGeneratorOptions()
        {
            bool reset = false;
            string path = Constant.PathXml + "PAGE_GENERATOR_OPTIONS.xml";
            if (System.IO.File.Exists(path))
            {
                try
                {
                    PageGeneratorOptions.Options = Serialize.DeserializeFromXmlUtf8<PageGeneratorOptions.PageGeneratorStruct>(path);
                }
                catch (Exception)
                {
                    reset = true;
                }
            }
            else
            {
                reset = true;
            }
            if (reset)
            {
				PageGeneratorOptions.Options = new PageGeneratorOptions.PageGeneratorStruct();
				PageGeneratorOptions.Options.OrderById = false;
				PageGeneratorOptions.Options.PreservateFirstPage = false;
				PageGeneratorOptions.Options.BackupFirstPage = true;
				PageGeneratorOptions.Options.BackupPage = 1101;				
				PageGeneratorOptions.Options.NumberOfColumns = 6;
				PageGeneratorOptions.Options.NumberOfRows = 6;
            }
        }
		/// <summary>
		/// The button is disabled first and enabled again only when the sender's exact runtime type
		/// is one of the four listed and it currently has focus. Subclasses of those types do not
		/// match, because the test compares GetType for equality.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			keyboardBt.Sensitive = false;
			if(sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardBt.Sensitive = true;
			}
			if(sender.GetType() == typeof(XRest.EntryXD) && (sender as XRest.EntryXD).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardBt.Sensitive = true;
			}
			if(sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardBt.Sensitive = true;
			}
			if(sender.GetType() == typeof(XRest.FormatedEntryWT) && (sender as XRest.FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardBt.Sensitive = true;
			}
			
		}
		
		/// <summary>
		/// Acts only when the remembered widget is exactly an EntryXD. The integer from the numeric
		/// keyboard is formatted through decimal and written as the entry's text; for example, 1101
		/// becomes "1101".
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if(currentFocusedObject != null)
			{
				if(currentFocusedObject.GetType() == typeof(XRest.EntryXD))
				{
					Gtk.Entry entry = currentFocusedObject as Gtk.Entry;
					XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this,Language.Translate(1042),false, "");
				    int res = keyboard.RunInt();
					entry.Text = ((decimal)res).ToString();
				}
			}
		}

    }
}
