/*
 * Lets the user pick an exported page from the XML folder and import it under a new page number,
 * or delete that page's exported files. GetList reads the EXP_PAG_ files into listGridStruct, and
 * LoadGrid sorts them and shows them in dataGrid. The entry takes the target number, typed in or
 * set through the keypad. On Ok, ValidateFields gates the import; PageBO then loads the page and
 * button files, the result is registered in MainWindow and ItemsSelectionWT, the page is opened,
 * and the user chooses whether to save it or drop it. Build must run before CreateWidgets, because
 * Build creates vboxBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gdk;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ImportPageUI : Gtk.Window
	{
		/// <summary>
		/// Both are set only by OnButtonOkClicked after validation passes: PageNumberFile is the
		/// number parsed from the selected file name and PageTarget the number typed in the entry.
		/// Until then they stay 0.
		/// </summary>
		public int PageNumberFile { get; set; }
		public int PageTarget { get; set; }
		
		private Gtk.Window parent;
		/// <summary>
		/// Rebuilt from the XML folder by every GetList call and pushed into dataGrid with
		/// ModifyList; it is the grid's row source.
		/// </summary>
		private List<GridStruct> listGridStruct;
		private DataGridList<GridStruct> dataGrid;
		
		private Gtk.Entry entryPageTarget;
		
		private Gtk.VBox vbox1;
		private Gtk.VBox vboxBase;
		private Gtk.HBox hbox1;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonCancel;
		private XDctrButtonWT buttonOk;
		
		/// <summary>
		/// One grid row. PageNumber stays the string cut from the file name and is turned into an
		/// int with Convert.ToInt32 wherever a number is needed: sorting, rebuilding file names and
		/// PageNumberFile.
		/// </summary>
		private struct GridStruct
		{
			public string FileName { get; set; }
			public string PageNumber { get; set; }
		}
		
		#region Construtor

		public ImportPageUI(string title, Gtk.Window parent, DialogFlags flags, params object[] button_data)
			: base(title)
		{
			this.Decorated = false;
			WindowPosition = WindowPosition.CenterAlways;
			TransientFor = parent;
			this.parent = parent;
			Modal = true;

			Build();
			
			CreateWidgets();
			
			vboxBase.ShowAll();
			ShowAll();
		}

		#endregion
		
		#region Create Widgets
		
		private void CreateWidgets()
		{
			Gtk.Label labelTitle = new Gtk.Label(Language.Translate(323));
			labelTitle.SetSizeRequest(250, 45);
			labelTitle.ModifyFont(Pango.FontDescription.FromString("Sans 15"));
			this.vboxBase.Add(labelTitle);
			
			// LoadGrid packs the grid into vboxBase at this point, so the grid sits between the
			// title and the target-page row.
			this.LoadGrid();

			Gtk.HBox hbox = new Gtk.HBox();
			Gtk.Label labelTagetPage = new Gtk.Label(Language.Translate(324));
			labelTagetPage.ModifyFont(Pango.FontDescription.FromString("Sans 15"));
			labelTagetPage.SetAlignment(0, 0.5f);
			labelTagetPage.SetSizeRequest(100, 45);
			labelTitle.ModifyFont(Pango.FontDescription.FromString("Sans 15"));
			
			entryPageTarget = new Gtk.Entry();
			entryPageTarget.HeightRequest = 45;
			entryPageTarget.ModifyFont(Pango.FontDescription.FromString("Sans 15"));
			entryPageTarget.Xalign = 1;
			
			hbox.PackStart(labelTagetPage, false, false, 5);
			hbox.PackStart(entryPageTarget, false, true, 5);
			
			this.vboxBase.Add(hbox);
			
			SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { labelTagetPage, labelTitle },true, SkinUtilsUI.Font.FontSize.Paragraph1, false);
		}

		/// <summary>
		/// The mask matches both exported files of a page, and the PAGE filter keeps one row per
		/// page. For EXP_PAG_12_PAGE.xml, Split('_') gives EXP, PAG, 12 and PAGE.xml, so index 2
		/// yields "12". EXP_PAG_12_BUTTON.xml does not contain PAGE and is skipped. Contains is
		/// case-sensitive.
		/// </summary>
		private void GetList()
		{
			// Obtem lista de Arquivos Existentes na pasta XML
			DirectoryInfo dinfo = new DirectoryInfo(Constant.PathXml);		
			string mask = "EXP_PAG_*";
			FileInfo[] Files = dinfo.GetFiles(mask, SearchOption.TopDirectoryOnly);
			
			listGridStruct = new List<GridStruct>();
			GridStruct gridStruct;

			foreach (FileInfo file in Files)
			{
				// Adiciona na grade somente arquivos PAGE
				if (file.Name.Contains("PAGE"))
				{
					gridStruct = new GridStruct();
					gridStruct.FileName = file.Name;
					gridStruct.PageNumber = file.Name.Split('_')[2];
					this.listGridStruct.Add(gridStruct);
				}
			}
		}
		
		private void LoadGrid()
		{
			// Carrega a lista com valores existentes da tabela
			this.GetList();
			
			// Built with an empty list and filled below through ModifyList. Each column spec is
			// header, property name, alignment and width, separated by commas, and the property
			// names match GridStruct.
			this.dataGrid = new DataGridList<GridStruct>(
				new List<GridStruct>(), new string[]
					{
						Language.Translate(325) + ",FileName,left,250",
						Language.Translate(2118) + ",PageNumber,center,20"
					});
			
			this.dataGrid.WidthRequest = 250;
			this.dataGrid.HeightRequest = 250;
			this.dataGrid.HeadersClickable = false;
			this.dataGrid.SetSortableAndReordenable(false, false);
			this.dataGrid.SetTextMargin(40);
			this.dataGrid.SetTextFont("Bold 12");
			this.dataGrid.SetScrollBarPolicy(PolicyType.Never, PolicyType.Automatic);
			
			// Ordena a lista por PageNumber
			if (this.listGridStruct.Count > 0)
				this.listGridStruct.Sort((GridStruct X, GridStruct Y) => Convert.ToInt32(X.PageNumber).CompareTo(Convert.ToInt32(Y.PageNumber)));

			this.dataGrid.ModifyList(listGridStruct);
			this.vboxBase.PackStart(this.dataGrid, true, true, 5);
		}
		
		#endregion
		
		#region Events
		
		protected void ActionKeyboard(object sender)
		{
			// The keypad dialog is parented to the caller's window, not this one. On Accept its
			// value is written back with format "0", i.e. with no decimal places, so the entry
			// holds a whole number for ValidateFields to parse.
			KeyboardDG keypad = new KeyboardDG(Language.Translate(324), "0", parent, DialogFlags.DestroyWithParent);
			if (keypad.Run() == (int)ResponseType.Accept)
				entryPageTarget.Text = keypad.Value.ToString("0");
		}
		
		/// <summary>
		/// The whole import runs only when ValidateFields passes; otherwise this window stays open
		/// so the user can correct the input.
		/// </summary>
		protected void OnButtonOkClicked(object sender)
		{
			if(this.ValidateFields())
			{
				// Recupera o registro selecionado
				GridStruct data = dataGrid.GetSelectedDocument();
				
				// The selected row's number is parsed back to an int, and the file names below are
				// rebuilt from it; row 12 gives EXP_PAG_12_PAGE.xml and EXP_PAG_12_BUTTON.xml.
				this.PageNumberFile = Convert.ToInt32(data.PageNumber);
				this.PageTarget = Convert.ToInt32(entryPageTarget.Text);
				
				// Starts as null and is passed by ref, so whatever LoadTable leaves in it is what
				// gets added to MainWindow.listMatrixBE.
				ButtonMatrixBE matrix = null;
				
				// Obtem os arquivos a serem importados
				string importedPageFile = String.Format("EXP_PAG_{0}_PAGE.xml", this.PageNumberFile);
				string importedButtonFile = String.Format("EXP_PAG_{0}_BUTTON.xml", this.PageNumberFile);
				
				// Importa PAGE
				Gtk.Table tableLoaded = PageBO.GetInstance().LoadTable(ref matrix, this.PageTarget, importedPageFile, importedButtonFile, /* showConfigTable */ true);
            
				// The loaded table and matrix are registered in the global collections before
				// LoadPage below opens the page under PageTarget.
				MainWindow.listMatrixBE.Add(matrix);
				MainWindow.GlobalPages.Add(this.PageTarget, tableLoaded);
				
				ItemsSelectionWT.ListOfPages.Add(this.PageTarget);
				// ListOfPages is kept in ascending order after each insert. ValidateFields has
				// already checked that PageTarget was not in it.
				ItemsSelectionWT.ListOfPages.Sort((int X, int Y) => X.CompareTo(Y));
				
				MessageDG.ShowSuccess(this, "IMPPAGE", Language.Translate(5034)); // Página Importada.
				// Sleeps on the calling thread for Constant.SleepTimePage, so the window does not
				// respond during that pause.
				Thread.Sleep(Constant.SleepTimePage);
				
				// Abre página importada (NÃO Salva)
				ItemsSelectionWT.GetInstance().LoadPage(this.PageTarget, "");
				ItemsSelectionWT.GetInstance().AddAllEvents();
				
				// Abre Pergunta: "Salvar Página?"
                if (MessageDG.ShowQuestionYesNo(this, Language.Translate(2200), Language.Translate(2116)) == MessageDG.MessageResponse.Yes)
					ItemsSelectionWT.GetInstance().SavePageDirectly(this.PageTarget);
				else
				{
					// Declining the save undoes the import on screen: the page is removed, the
					// page given by GlobalInitialPageNumber is shown again, and the button
					// configuration is closed.
					ItemsSelectionWT.GetInstance().RemovePage(this.PageTarget);
					ItemsSelectionWT.GetInstance().LoadPage(GlobalVars.GlobalInitialPageNumber, "");
					ItemsSelectionWT.GetInstance().CloseButtonConfig();
				}
				
				this.Destroy();
			}
		}
		
		protected void OnButtonCancelClicked(object sender)
		{
			this.Destroy();
		}
		
		protected void OnButtonDeleteClicked(object sender)
		{
			// SelectedRow is -1 when no row is selected; in that case only an info message is
			// shown.
			if (dataGrid.SelectedRow != -1)
			{
				if (MessageDG.ShowQuestionYesNo(this, Language.Translate(323), Language.Translate(326)) == MessageDG.MessageResponse.Yes) //Deseja excluir!?!
				{
					// Recupera o registro selecionado
					GridStruct data = dataGrid.GetSelectedDocument();
					// Both exported files of the selected page are deleted. Their names are
					// compared exactly against the full listing of the XML folder.
					string filePage = String.Format("EXP_PAG_{0}_PAGE.xml", Convert.ToInt32(data.PageNumber));
					string fileButton = String.Format("EXP_PAG_{0}_BUTTON.xml", Convert.ToInt32(data.PageNumber));
					
					// Deleta arquivo da Pasta XML
					DirectoryInfo dinfo = new DirectoryInfo(Constant.PathXml);		
					FileInfo[] Files = dinfo.GetFiles();
					
					foreach (FileInfo file in Files)
					{
						if ((file.Name.Equals(filePage)) || (file.Name.Equals(fileButton)))
							File.Delete(Constant.PathXml + file.Name);
					}
					
					// Recarregar a grade
					this.GetList();
					this.dataGrid.ModifyList(listGridStruct);
				}
			}
			else
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(327));
			}
		}
		
		/// <summary>
		/// Checks run in a fixed order and stop at the first failure, each showing one message. A
		/// row must be selected; the entry must be non-empty and an integer; the number must not
		/// lie in 1000–1100 unless it equals GlobalVars.FamixPlus_PageNumber; and it must not
		/// already be in ItemsSelectionWT.ListOfPages. Example: 1050 is refused unless it is the
		/// FamixPlus page, while 999 and 1101 pass the range check.
		/// </summary>
		private bool ValidateFields()
		{
			// Page está selecionada
			if (dataGrid.SelectedRow == -1)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(327));
				return false;
			}		
			
			// Verifica se o Número da Página a ser impotada está em branco
			if (string.IsNullOrEmpty(entryPageTarget.Text))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(328)); //Campo não pode estar em branco!
				return false;
			}
			
			int pageTargetValue;
			if (!int.TryParse(entryPageTarget.Text, out pageTargetValue))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(328));
				return false;
			}
			
			// As páginas de 1000 a 1100 são reservadas, exceto a página do FamixPlus
			if (((Convert.ToInt32(entryPageTarget.Text) >= 1000) && (Convert.ToInt32(entryPageTarget.Text) <= 1100)) && 
			    (Convert.ToInt32(entryPageTarget.Text) != GlobalVars.FamixPlus_PageNumber))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(329));
				return false;
			}
			
			// Verifica se a página de destino já está sendo usada
			if (ItemsSelectionWT.ListOfPages.Contains(Convert.ToInt32(entryPageTarget.Text)))
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(2201)); // Página escolhida já está em uso.
				return false;
			}
				
			return true;
		}
		
		#endregion
		
		/// <summary>
		/// Lays out the fixed 450 by 450 frame. vbox1 holds vboxBase, which CreateWidgets fills
		/// later, and the button row packed at the bottom. PackEnd puts the first packed child at
		/// the far right, so the row reads keyboard on the left, then Delete, Cancel and Ok on the
		/// right. All button handlers are wired here.
		/// </summary>
		protected virtual void Build() 
		{
			this.Name = "XRest.ImportPageUI";
			this.Title = string.Format("ImportPageUI");
			vbox1 = new Gtk.VBox();
			vbox1.Name = "vbox1";
			vbox1.Spacing = 6;
			vbox1.BorderWidth = ((uint)(15));
			this.vboxBase = new Gtk.VBox();
			this.vboxBase.Name = "vboxBase";
			this.vboxBase.Spacing = 6;
			this.vboxBase.BorderWidth = ((uint)(6));
			vbox1.Add(this.vboxBase);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(vbox1[this.vboxBase]));
			w2.Position = 0;
			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.buttonDelete = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Delete);
			this.buttonDelete.CanFocus = true;
			this.buttonDelete.Name = "buttonDelete";
			this.buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
			this.buttonOk.HeightRequest = 45;
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.Name = "buttonOk";
			
			XDctrButtonWT buttonKeyboard = new XDctrButtonWT();
			// The keyboard icon is loaded from PathImageControls and scaled to 35 by 35, keeping
			// its aspect ratio.
			buttonKeyboard.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 35, 35, true);
			buttonKeyboard.Text = "";
			buttonKeyboard.WidthRequest = 45;
			buttonKeyboard.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.ActionKeyboard);
			
			this.hbox1.PackStart(buttonKeyboard, false, false, 5);
			this.hbox1.PackEnd(this.buttonOk, false, false, 5);
			this.hbox1.PackEnd(this.buttonCancel, false, false, 5);
			this.hbox1.PackEnd(this.buttonDelete, false, false, 5);
			vbox1.PackEnd(this.hbox1, false, true, 5);
			buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonCancelClicked);
			buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonOkClicked);
			buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonDeleteClicked);
			
			Gtk.Fixed fix = new Gtk.Fixed();
			fix.WidthRequest = 450;
			fix.HeightRequest = 450;
			vbox1.WidthRequest = 450;
			vbox1.HeightRequest = 450;
			
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, 450, 450);
			fix.Put(vbox1, 0, 0);
			this.Add(fix);
            this.ShowAll();
		}
	}
}
