/*
 * Main window with two phrase grids side by side: a read-only base grid on the left and an
 * editable translation grid on the right, each showing the language picked in the combo box above
 * it. Build lays out the widgets. The constructor then stores the controller and calls
 * InitiateGui, which fills both grids from separate GetLanguageStructure calls, keeps their
 * scrolling and selected row in step, and connects the combo handlers. Edits reach
 * ModificationControl, which writes the new text into the selected document's phrase table. A
 * worker thread saves every two minutes while the auto-save box is checked, and both ways of
 * closing abort it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Gtk;

using DalnoTo;

public class MainWindow : Gtk.Window {
	#region widgets
	private Gtk.VBox vbox1;
	private Gtk.HBox hbox1;
	private Gtk.VBox vbox3;
	private Gtk.HBox hbox3;
	private Gtk.ComboBox cmbBaseList;
	private Gtk.HBox hBoxTranslatingGrid1;
	private Gtk.HBox hBoxBaseGrid;
	private Gtk.VBox vbox2;
	private Gtk.HBox hbox2;
	private Gtk.ComboBox cmbTranslateList;
	private Gtk.HBox hBoxTranslatingGrid;
	private Gtk.Table table1;
	private Gtk.Button button1;
	private Gtk.Button button4;
	private Gtk.CheckButton chkAutoSave;
	private Gtk.Label label1;
	#endregion

	#region necessary data
	/// <summary>
	/// Source of the phrase lists for both grids and of both save paths. The auto-save thread also
	/// reads it.
	/// </summary>
	MainController mainController;
	/// <summary>
	/// Created with the default foreground setting, so while it runs it keeps the process alive.
	/// Both close handlers abort it before quitting.
	/// </summary>
	Thread autoSave;

    public int pos = 0;
    /// <summary>
    /// Counts ModificationControl calls. It moves 0→1 on the first call, and on the second it
    /// refreshes the translation grid and goes back to 0.
    /// </summary>
    public int trys = 0;

	#endregion

	#region Constructors and Gui controlers

	/// <summary>
	/// Build must run first because InitiateGui packs grids into boxes that Build creates.
	/// mainController must be assigned before InitiateGui, which calls GetLanguageStructure.
	/// </summary>
	public MainWindow (MainController mainController): base (Gtk.WindowType.Toplevel)
	{
		Build ();
		this.mainController = mainController;

		// Replaces the title and position that Build set.
		this.Title = "IxreLor translation tool";
		this.SetPosition(WindowPosition.CenterAlways);
		
		InitiateGui();

		// Sleeps 2*60*1000 = 120000 ms, then queues the check-and-save on the GTK main loop
		// through Application.Invoke, so chkAutoSave is only read on the GTK thread. The loop ends
		// only when the thread is aborted.
		autoSave = new Thread(() =>
		{
			while (true)
			{
				Thread.Sleep(2*60*1000);
				Gtk.Application.Invoke(delegate
				{
					if (chkAutoSave.Active)
					{
						Console.WriteLine("Saving...");
						// This save path differs from the Guardar button, which calls
						// SaveLanguageStructure.
						mainController.PhrasesController.SavePhrasesToFile();
					}
				});
			}
		});
		autoSave.Start();
	}

	/// <summary>
	/// Builds vbox1 with two parts. The top is hbox1, holding two columns, each a combo box above
	/// an empty box that InitiateGui fills with a grid. The bottom is table1, holding the buttons,
	/// hint label and auto-save box.
	/// </summary>
	protected virtual void Build ()
	{
		Stetic.Gui.Initialize (this);
		// Widget MainWindow
		this.Name = "MainWindow";
		this.Title = Mono.Unix.Catalog.GetString ("MainWindow");
		this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
		this.AllowGrow = false;
		// Container child MainWindow.Gtk.Container+ContainerChild
		this.vbox1 = new Gtk.VBox ();
		this.vbox1.Name = "vbox1";
		this.vbox1.Spacing = 6;
		// Container child vbox1.Gtk.Box+BoxChild
		this.hbox1 = new Gtk.HBox ();
		this.hbox1.Name = "hbox1";
		this.hbox1.Spacing = 6;
		this.hbox1.BorderWidth = 5;
		// Container child hbox1.Gtk.Box+BoxChild
		this.vbox3 = new Gtk.VBox ();
		this.vbox3.Name = "vbox3";
		this.vbox3.Spacing = 6;
		// Container child vbox3.Gtk.Box+BoxChild
		this.hbox3 = new Gtk.HBox ();
		this.hbox3.Name = "hbox3";
		this.hbox3.Spacing = 6;
		// Container child hbox3.Gtk.Box+BoxChild
		this.cmbBaseList = Gtk.ComboBox.NewText ();
		this.cmbBaseList.WidthRequest = 400;
		this.cmbBaseList.Name = "cmbBaseList";
		this.hbox3.Add (this.cmbBaseList);
		// With Expand and Fill off, each combo box keeps its requested 400-pixel width instead of
		// stretching.
		Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox3 [this.cmbBaseList]));
		w1.Position = 0;
		w1.Expand = false;
		w1.Fill = false;
		this.vbox3.Add (this.hbox3);
		Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.vbox3 [this.hbox3]));
		w2.Position = 0;
		w2.Expand = false;
		w2.Fill = false;
		// Container child vbox3.Gtk.Box+BoxChild
		this.hBoxTranslatingGrid1 = new Gtk.HBox ();
		this.hBoxTranslatingGrid1.Name = "hBoxTranslatingGrid1";
		this.hBoxTranslatingGrid1.Spacing = 6;
		// Container child hBoxTranslatingGrid1.Gtk.Box+BoxChild
		this.hBoxBaseGrid = new Gtk.HBox ();
		this.hBoxBaseGrid.Name = "hBoxBaseGrid";
		this.hBoxBaseGrid.Spacing = 6;
		this.hBoxTranslatingGrid1.Add (this.hBoxBaseGrid);
		Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hBoxTranslatingGrid1 [this.hBoxBaseGrid]));
		w3.Position = 0;
		this.vbox3.Add (this.hBoxTranslatingGrid1);
		Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.vbox3 [this.hBoxTranslatingGrid1]));
		w4.Position = 1;
		this.hbox1.Add (this.vbox3);
		Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox1 [this.vbox3]));
		w5.Position = 0;
		w5.Expand = false;
		w5.Fill = false;
		// Container child hbox1.Gtk.Box+BoxChild
		this.vbox2 = new Gtk.VBox ();
		this.vbox2.Name = "vbox2";
		this.vbox2.Spacing = 6;
		// Container child vbox2.Gtk.Box+BoxChild
		this.hbox2 = new Gtk.HBox ();
		this.hbox2.Name = "hbox2";
		this.hbox2.Spacing = 6;
		// Container child hbox2.Gtk.Box+BoxChild
		this.cmbTranslateList = Gtk.ComboBox.NewText ();
		this.cmbTranslateList.WidthRequest = 400;
		this.cmbTranslateList.Name = "cmbTranslateList";
		this.hbox2.Add (this.cmbTranslateList);
		Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.hbox2 [this.cmbTranslateList]));
		w6.Position = 0;
		w6.Expand = false;
		w6.Fill = false;
		this.vbox2.Add (this.hbox2);
		Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.vbox2 [this.hbox2]));
		w7.Position = 0;
		w7.Expand = false;
		w7.Fill = false;
		// Container child vbox2.Gtk.Box+BoxChild
		this.hBoxTranslatingGrid = new Gtk.HBox ();
		this.hBoxTranslatingGrid.Name = "hBoxTranslatingGrid";
		this.hBoxTranslatingGrid.Spacing = 6;
		this.vbox2.Add (this.hBoxTranslatingGrid);
		Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.vbox2 [this.hBoxTranslatingGrid]));
		w8.Position = 1;
		this.hbox1.Add (this.vbox2);
		Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.hbox1 [this.vbox2]));
		w9.Position = 1;
		w9.Expand = false;
		w9.Fill = false;
		this.vbox1.Add (this.hbox1);
		Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.vbox1 [this.hbox1]));
		w10.Position = 0;
		// Container child vbox1.Gtk.Box+BoxChild
		this.table1 = new Gtk.Table (2, 4, false);
		this.table1.Name = "table1";
		this.table1.RowSpacing = 6;
		this.table1.ColumnSpacing = 6;
		this.table1.BorderWidth = 5;
		// Container child table1.Gtk.Table+TableChild
		this.button1 = new Gtk.Button ();
		this.button1.CanFocus = true;
		this.button1.Name = "button1";
		this.button1.UseUnderline = true;
		this.button1.Label = Mono.Unix.Catalog.GetString ("Guardar");
		this.table1.Add (this.button1);
		Gtk.Table.TableChild w11 = ((Gtk.Table.TableChild)(this.table1 [this.button1]));
		w11.XOptions = Gtk.AttachOptions.Fill;
		w11.YOptions = Gtk.AttachOptions.Fill;
		// Container child table1.Gtk.Table+TableChild
		this.button4 = new Gtk.Button ();
		this.button4.CanFocus = true;
		this.button4.Name = "button4";
		this.button4.UseUnderline = true;
		this.button4.Label = Mono.Unix.Catalog.GetString ("Sair");
		this.table1.Add (this.button4);
		Gtk.Table.TableChild w12 = ((Gtk.Table.TableChild)(this.table1 [this.button4]));
		w12.LeftAttach = 1;
		w12.RightAttach = 2;
		w12.XOptions = Gtk.AttachOptions.Fill;
		w12.YOptions = Gtk.AttachOptions.Fill;
		// Container child table1.Gtk.Table+TableChild
		this.chkAutoSave = new Gtk.CheckButton ();
		this.chkAutoSave.CanFocus = true;
		this.chkAutoSave.Name = "chkAutoSave";
		this.chkAutoSave.Label = Mono.Unix.Catalog.GetString ("Auto Save [2min]");
		this.chkAutoSave.DrawIndicator = true;
		this.chkAutoSave.UseUnderline = true;
		this.table1.Add (this.chkAutoSave);
		Gtk.Table.TableChild w13 = ((Gtk.Table.TableChild)(this.table1 [this.chkAutoSave]));
		w13.LeftAttach = 3;
		w13.RightAttach = 4;
		w13.YOptions = Gtk.AttachOptions.Fill;
		// Container child table1.Gtk.Table+TableChild
		this.label1 = new Gtk.Label ();
		this.label1.Name = "label1";
		this.label1.LabelProp = Mono.Unix.Catalog.GetString ("Select a line from the right table and press Enter, to translate that phrase.");
		this.table1.Add (this.label1);
		Gtk.Table.TableChild w14 = ((Gtk.Table.TableChild)(this.table1 [this.label1]));
		w14.LeftAttach = 2;
		w14.RightAttach = 3;
		w14.XOptions = Gtk.AttachOptions.Fill;
		w14.YOptions = Gtk.AttachOptions.Fill;
		this.vbox1.Add (this.table1);
		Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.vbox1 [this.table1]));
		w15.Position = 1;
		this.Add (this.vbox1);
		// Makes every packed widget visible before the window itself is shown.
		if ((this.Child != null)) {
			this.Child.ShowAll ();
		}
		this.DefaultWidth = 816;
		this.DefaultHeight = 352;
		this.Show ();
		// Handlers are connected last, once every widget they use exists.
		this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);
		this.button4.Clicked += new System.EventHandler (this.OnButton4Clicked);
		this.button1.Clicked += new System.EventHandler (this.OnButton1Clicked);
	}

    /// <summary>
    /// Edit callback from both grids. Only the translation grid has editing on, so it is the one
    /// that calls this. The new text is the sender's string form. It is stored in the selected
    /// document's Phrases under the lowercased combo text, so "PT" becomes key "pt".
    /// </summary>
    public void ModificationControl(object sender, EventArgs e)
    {
          string newValue = sender.ToString();

          translateGrid.GetSelectedDocument().Phrases[cmbTranslateList.ActiveText.ToLower()] = newValue;

          // On every second call (trys already 1), the grid reloads its data and then re-selects
          // the base grid's current row, so the cursor stays on the edited line.
          if (trys == 1)
          {
              translateGrid.ReConnectData();
              translateGrid.SelectedRow = baseGrid.SelectedRow;
              trys = 0;
          }
          else
          {
              trys++;
          }
    }

	DataGridList<PhraseModel> baseGrid;
	DataGridList<PhraseModel> translateGrid;

	public void InitiateGui()
	{

		// Base list shown in English, matching cmbBaseList.Active = 0 set below.
		List<PhraseModel> dataModel = mainController.GetLanguageStructure();
		
		foreach (PhraseModel pm in dataModel)
			pm.selectedLang = PhraseModel.LangType.en;

		// ModificationControl is passed to both grids as their change callback.
		baseGrid = new DataGridList<PhraseModel>(dataModel,
			new String[]
			{
				"Id,Id",
				"Phrase,SelectedPhrarse"
			},
			ModificationControl);

        // Only the right-hand grid takes edits.
        baseGrid.EditEnabled = false;

		// Second fetch for the right grid. Its items are set to pt to match
		// cmbTranslateList.Active = 1 below.
		List<PhraseModel> translateList = mainController.GetLanguageStructure();

		foreach (PhraseModel pm in translateList)
			pm.selectedLang = PhraseModel.LangType.pt;

		translateGrid = new DataGridList<PhraseModel>(translateList,
				new String[]
				{
					"Id,Id",
					"Phrase,SelectedPhrarse"
				}, ModificationControl);

        translateGrid.EditEnabled = true;

		//Size Windows
		baseGrid.WidthRequest = 400;
		translateGrid.WidthRequest = 400;

		baseGrid.HeightRequest = 400;
		translateGrid.HeightRequest = 400;
	
		//Windows Settings
        translateGrid.SetTextFont("STSong Bold 15");

		baseGrid.SetTextMargin(30);
		baseGrid.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
	
		translateGrid.SetTextFont("STSong Bold 15");
		translateGrid.SetTextMargin(30);
		// The translation grid hides its scrollbars. Its position follows the base grid through
		// the handlers below.
		translateGrid.SetScrollBarPolicy(Gtk.PolicyType.Never, Gtk.PolicyType.Never);

		//Set World and PT V Scoll 

		baseGrid.VScroolBarMovedHandler((sender, e) =>
		{
			translateGrid.SetVScroolPosition(baseGrid.GetVScroolPosition());
		});

		translateGrid.VScroolBarMovedHandler((sender, e) =>
		{
			baseGrid.SetVScroolPosition(translateGrid.GetVScroolPosition());
		});

		baseGrid.HScroolBarMovedHandler((sender, e) =>
		{
			translateGrid.SetHScroolPosition(baseGrid.GetHScroolPosition());
		});

        // Each grid copies its row to the other only when the two differ, so once both agree the
        // pair of handlers stops setting each other.
        translateGrid.TreeView.CursorChanged += (object sender, EventArgs e) =>
            {
                
                if (translateGrid.SelectedRow != baseGrid.SelectedRow)
                {
                    baseGrid.SelectedRow = translateGrid.SelectedRow;
                }
            };

        baseGrid.TreeView.CursorChanged += (object sender, EventArgs e) =>
            {
                if (translateGrid.SelectedRow != baseGrid.SelectedRow)
                {
                    translateGrid.SelectedRow = baseGrid.SelectedRow;
                }
            };

        translateGrid.EditEnabled = true;

		//Put both grids in the window
		hBoxBaseGrid.PackStart(baseGrid);
		hBoxTranslatingGrid.PackStart(translateGrid);
	
		//Fill combobox
		cmbBaseList.AppendText("EN");
		cmbBaseList.AppendText("PT");
		cmbBaseList.AppendText("BR");
		cmbBaseList.AppendText("ES");
		cmbBaseList.AppendText("RU");
		// Both combo boxes get their first selection before their Changed handlers are connected,
		// so filling them does not trigger a reload.
		cmbBaseList.Active = 0;

		// The base language cannot be changed by the user and stays EN.
		cmbBaseList.Sensitive = false;

		cmbTranslateList.AppendText("EN");
        cmbTranslateList.AppendText("PT");
		cmbTranslateList.AppendText("BR");
		cmbTranslateList.AppendText("ES");
		cmbTranslateList.AppendText("RU");
		cmbTranslateList.Active = 1;

		//Connect Events
		cmbBaseList.Changed += HandleCmbBaseListhandleChanged;
		cmbTranslateList.Changed += HandleCmbTranslateListhandleChanged;

		this.ShowAll();
	}

	/// <summary>
	/// Fetches the structure again and sets each item's language from the combo text; any other
	/// text falls back to en. It then swaps the list into the translation grid and copies the base
	/// grid's vertical scroll so the rows line up again.
	/// </summary>
	void HandleCmbTranslateListhandleChanged(object sender, EventArgs e)
	{
		List<PhraseModel> translateList = mainController.GetLanguageStructure();
		
		foreach (PhraseModel pm in translateList)
		{
			switch (cmbTranslateList.ActiveText.ToString())
			{
				case "EN":
					pm.selectedLang = PhraseModel.LangType.en;
					break;
				case "PT":
					pm.selectedLang = PhraseModel.LangType.pt;
					break;
				case "BR":
					pm.selectedLang = PhraseModel.LangType.br;
					break;
				case "ES":
					pm.selectedLang = PhraseModel.LangType.es;
					break;
				case "RU":
					pm.selectedLang = PhraseModel.LangType.ru;
					break;
				default:
					pm.selectedLang = PhraseModel.LangType.en;
					break;
			}
		}

		// Passes a new List holding the same items, not the fetched list object itself.
		translateGrid.ModifyList(new List<PhraseModel>(translateList));
		
		//Set scroll correctly
		translateGrid.Sw.Vadjustment.Value = baseGrid.Sw.Vadjustment.Value;
	}

	/// <summary>
	/// Same language mapping as the translation handler. The scroll position is not re-synced here.
	/// </summary>
	void HandleCmbBaseListhandleChanged(object sender, EventArgs e)
	{
		List<PhraseModel> baseList = mainController.GetLanguageStructure();
		
		foreach (PhraseModel pm in baseList)
		{
			switch (cmbBaseList.ActiveText.ToString())
			{
				case "EN":
					pm.selectedLang = PhraseModel.LangType.en;
					break;
				case "PT":
					pm.selectedLang = PhraseModel.LangType.pt;
					break;
				case "BR":
					pm.selectedLang = PhraseModel.LangType.br;
					break;
				case "ES":
					pm.selectedLang = PhraseModel.LangType.es;
					break;
				case "RU":
					pm.selectedLang = PhraseModel.LangType.ru;
					break;
				default:
					pm.selectedLang = PhraseModel.LangType.en;
					break;
			}
		}

		baseGrid.ModifyList(new List<PhraseModel>(baseList));
	}

	#endregion

	#region Events

	/// <summary>
	/// Window close: aborts the auto-save thread, then quits the main loop. RetVal = true marks the
	/// delete event as handled, so GTK does not run its default destroy.
	/// </summary>
	protected void OnDeleteEvent (object sender, Gtk.DeleteEventArgs a)
	{
		autoSave.Abort();
		Gtk.Application.Quit ();
		a.RetVal = true;
	}

	/// <summary>
	/// Guardar button: saves through the controller. Any exception is caught and shown as a failure
	/// message instead of the success message.
	/// </summary>
	protected void OnButton1Clicked(object sender, System.EventArgs e)
	{
		try
		{
			mainController.SaveLanguageStructure();
			InfoMessage im = new InfoMessage("As alterações foram guardadas no ficheiro.");
			im.ShowAll();
		}
		catch (Exception) 
		{
			InfoMessage imm = new InfoMessage("Foi impossível guardar as alterações.");
			imm.ShowAll();
		}

	}

	/// <summary>
	/// Quits the main loop only; it does not touch the window's auto-save thread.
	/// </summary>
	public static void AppQuit()
	{
		Gtk.Application.Quit();
	}

	/// <summary>
	/// Sair button: aborts the auto-save thread, destroys the window and quits the main loop.
	/// </summary>
	protected void OnButton4Clicked(object sender, System.EventArgs e)
	{
		autoSave.Abort();
		this.Destroy();
		Gtk.Application.Quit();

	}

	#endregion
}
