/*
 * Shows a DataTable in a borderless modal window as a sortable, resizable list and lets the user
 * export the table to a text file. The constructor replaces a null table with an empty one.
 * MyBuild then maps three fixed columns onto the table and lays out the title, the list and the
 * Close and Save buttons. Save asks for a destination folder and writes the file through
 * SaftValidationManager.SaveToFile under a name stamped with the current day. When the write
 * reports success, it opens the written file and closes the window.
 */
using System;
using System.Drawing;
using System.Data;
using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using RalnoRa.Business.SAFT;
using System.IO;

namespace XRest
{
	/// <summary>
	/// Forma base para mostrar tabelas em uma GRID simples
	/// </summary>
	public class SimpleGridUI : Gtk.Window
	{
		/// <summary>
		/// The same scaled width and height are used for the window request, the background and the
		/// layout box, so the three stay the same size.
		/// </summary>
		int                     _width = global::RalnoRa.Utils.ViewUtils.scale(800);
		int                     _height = global::RalnoRa.Utils.ViewUtils.scaleHeight(600);
		XDctrListView           _dataListDataTable = null;

        string _title;
        System.Data.DataTable _dataTable;
		
        /// <summary>
		/// Construtor da clase
		/// </summary>
		public SimpleGridUI(Gtk.Window parent, string title, System.Data.DataTable dataTable)
            : base(Gtk.WindowType.Toplevel) //https://developer.gnome.org/hig/stable/windows.html.en#dialogs
		{
            Decorated = false;
            Modal = true;
            TransientFor = parent;
            WindowPosition = WindowPosition.CenterOnParent;

            _dataTable = dataTable;
            // Replacing null with an empty table means the list and the Save handler never receive
            // a null table.
            if (_dataTable == null)
            {
                _dataTable = new DataTable();
            }
            _title = title;
            MyBuild();
		}
		
		/// <summary>
		/// Altera a origem de dados da lista
		/// </summary>
		public void SetDataSource(System.Data.DataTable dataTable)
		{
			// Relies on the list created by MyBuild during construction. Only the list's data
			// changes; _dataTable, which Save writes, keeps the constructor's table.
			_dataListDataTable.ModifyDataTable(dataTable);
		}
		
		/// <summary>
		/// Constrói a interface propriamente dita
		/// </summary>
		private void MyBuild()
		{
            _dataListDataTable = new XDctrListView(_dataTable);
            _dataListDataTable.SetActiveRowColor(SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut, SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor);
            _dataListDataTable.ShowLineColor = true;
            _dataListDataTable.Resizable = true;
            _dataListDataTable.Sortable = true;
            // Each entry is one comma-separated string giving a header, a column name of the table
            // and an alignment; the Aviso entry adds a fourth value, 80.
            string[] colList = {
                "Documento,DocumentIdentifier,left",
                "Aviso,ErrorType,left,80",
                "Mensagem,ErrorDescription,left",
            };
            _dataListDataTable.SetColumnsProperties(colList);

            SetSizeRequest(_width, _height);
			
			var fixedMain = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMain, _width, _height);

            var vb = new Gtk.VBox();
            vb.BorderWidth = (uint)ViewUtils.scale(15);
			vb.SetSizeRequest(_width, _height);
			
			var hbMessage = new Gtk.HBox();
            var lbTitle = new Gtk.Label(_title);
            lbTitle.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(lbTitle, true, SkinUtilsUI.Font.FontSize.H1);

			var btnClose = new XDctrButtonWT(ButtonType.CloseButton);
            var btnSave = new XDctrButtonWT(ButtonType.SaveButton);
            
            btnClose.Clicked += BtClose_Clicked;
            btnSave.Clicked += BtSave_Clicked;

			
			vb.PackStart(lbTitle, false, true, 5);
			vb.PackStart(_dataListDataTable, true, true, 5);
			// PackEnd places the first widget packed at the far end, so Save sits rightmost with
			// Close to its left.
			hbMessage.PackEnd(btnSave, false, false, 5);
			hbMessage.PackEnd(btnClose, false, false, 5);
			vb.PackEnd(hbMessage, false, true, 5);
			
			fixedMain.Put(vb, 0, 0);
			
			Add(fixedMain);
			
			ShowAll();
		}
		
		/// <summary>
		/// Evento para fechar a janela da grid
		/// </summary>
		private void BtClose_Clicked(XDctrButtonWT button)
		{
			Destroy();
		}

        void BtSave_Clicked(XDctrButtonWT button)
        {
            SaftValidationManager manager = new SaftValidationManager();

            // The name carries only the day, so a second save to the same folder on the same day
            // produces the same path.
            var filename = "SAFT_VALIDATION_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

            // With SelectFolder, dialog.Filename returns the chosen folder, which is then combined
            // with the generated file name.
            global::Gtk.FileChooserDialog dialog = new global::Gtk.FileChooserDialog("Pasta de Destino", this, FileChooserAction.SelectFolder, "Cancel", ResponseType.Cancel, "Save", ResponseType.Accept);
            dialog.SetCurrentFolder(Environment.GetFolderPath (Environment.SpecialFolder.Desktop));

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                string saveName = System.IO.Path.Combine(dialog.Filename, filename); 

                // The window closes only when SaveToFile returns true; otherwise it stays open and
                // the user can try again. Process.Start opens the saved file with the program the
                // system associates with .txt.
                if (manager.SaveToFile(_dataTable, saveName))
                {
                    System.Diagnostics.Process.Start(saveName);

                    Destroy();
                }

                dialog.Destroy();
            }
            else
            {
                // Both branches destroy the chooser, whether the user accepted or cancelled.
                dialog.Destroy();
            }
        }
	}
}
