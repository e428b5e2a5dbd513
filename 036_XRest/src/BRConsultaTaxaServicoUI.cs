/*
 * Shows a full-screen, exit-only form that lists service tax movements for one employee over a
 * date range, with their summed total. The constructor builds the layout and runs a first query,
 * ignoring any failure from it. Employee, start date and end date feed the provider through
 * `RefreshDatagrid`. That call replaces the shared `_currentList` and the total label. The print
 * and PDF buttons both read that list and label, so they always output the last query's results.
 * Printing sends the rows plus a one-row total table to a `.dok` template. Exporting writes a PDF
 * to a user-chosen path and opens it.
 */
using System;
using Gtk;
using Gdk;
using Pango;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using System.Collections.Generic;

using RalnoRa.Data;

using RalnoRa.Utils.Printing;
using System.IO;
using System.IO.Ports;
using RalnoRa.GC.Widgets;

using PrintSystem = XRest.XCPrintSystem;


using System.Diagnostics;

using RalnoRa.License;
using RalnoRa.Entities.Brazil;

namespace XRest
{
	public class BRConsultaTaxaServicoUI : CommonFormUI
	{	
		/// <summary>
		/// Data source queried by `RefreshDatagrid`; it returns the rows and their total through an
		/// out parameter.
		/// </summary>
		private BRConsultaTaxaServicoProvider _provider = null;
        private List<BRConsultaTaxaServicoBE> _currentList = null;
        /// <summary>
        /// Clones of the global employee list in the same order as the combo entries, so a combo
        /// index maps directly to an employee here.
        /// </summary>
        private List<UserBE> _listEmployee = null;
		
		/// <summary>
		/// Employee filter for queries. A positive id passed in locks the combo to that employee;
		/// otherwise the combo selection sets it.
		/// </summary>
		private int _currentEmployeeId = 0;
		
		private DataGridList<BRConsultaTaxaServicoBE> datagrid = null;
		private ComboBoxXD comboEmployee = null;
		private XDctrDateCalendarWT comboInitialDate = null;
		private XDctrDateCalendarWT comboFinalDate = null;
		private Label labelTotal = null;
        
        public BRConsultaTaxaServicoUI (Gtk.Window parent, int employeeId) : base (parent, 1024, 768, typeof(BRConsultaTaxaServicoUI).ToString(), "Consultar Taxa de Serviço")
        {
        	_currentEmployeeId = employeeId;
        	
        	Initialize(FormType.ExitOnlyForm, false);
        	
			_provider = new BRConsultaTaxaServicoProvider();
			_currentList = new List<BRConsultaTaxaServicoBE>();
			
        	Build();
			
			// The first load swallows errors, so the form still opens, possibly with an empty
			// grid; the search button reports errors instead.
			try
            {
            	RefreshDatagrid();
            }
            catch (Exception)
            {
            }
        }
        
        public void Build()
        {
            HBox hboxEmployee = new HBox();
            
            Label labelEmployee = GetNewLabel("Empregado:", 80, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			
			// Each combo entry reads "id - name"; `indexEmployee` stays -1 if the given id is not
			// in the list, leaving no active entry.
			string[] listStr = new string[GlobalVars.GlobalListEmployee.Count];
            _listEmployee = new List<UserBE>();
			
			int indexEmployee = -1;
			for(int i=0; i < GlobalVars.GlobalListEmployee.Count; i++)
			{
				_listEmployee.Add(GlobalVars.GlobalListEmployee[i].Clone());
				listStr[i] = string.Format("{1} - {0}", GlobalVars.GlobalListEmployee[i].Name, GlobalVars.GlobalListEmployee[i].Id);
				
				if(GlobalVars.GlobalListEmployee[i].Id == _currentEmployeeId)
					indexEmployee = i;
			}
			
			comboEmployee = GetNewComboXD(200, listStr);
			comboEmployee.Active = indexEmployee;
			
			if (_currentEmployeeId > 0)
			{
				comboEmployee.Sensitive = false;
			}
			
			// Converts the selected combo index back to an employee id through the parallel cloned
			// list.
			comboEmployee.Changed += (object sender, EventArgs e) => {
				_currentEmployeeId = _listEmployee[comboEmployee.Active].Id;
			};
            
            hboxEmployee.PackStart(labelEmployee, false, false, 6);
            hboxEmployee.PackStart(comboEmployee, false, false, 6);
            
            Content.PackStart(hboxEmployee, false, false, 6);
            
            Label labelInitialDate = GetNewLabel("Data Inicial:", 80, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			// Both date pickers start on the current session date, so the first query covers a
			// single day.
			comboInitialDate = GetNewDateCalendar(GlobalVars.GlobalXConfigBE.SessionDate);			
			
			Label labelFinalDate = GetNewLabel("Data Final:", -1, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			comboFinalDate = GetNewDateCalendar(GlobalVars.GlobalXConfigBE.SessionDate);
			
			XDctrButtonWT searchButton = GetNewButton("Pesquisar", -1, ButtonType.List);
			searchButton.Clicked += (XDctrButtonWT a) => {
				try
	            {
	            	RefreshDatagrid();
	            }
	            catch (Exception e)
	            {
	            	MessageDG.ShowError(this, Constant.ApplicationName, "Não foi possível carregar os dados.");
	            }
			};
			
			HBox hboxFilters = new HBox();
			hboxFilters.PackStart(labelInitialDate, false, false, 6);
			hboxFilters.PackStart(comboInitialDate, false, false, 6);
			hboxFilters.PackStart(labelFinalDate, false, false, 6);
			hboxFilters.PackStart(comboFinalDate, false, false, 6);
			hboxFilters.PackStart(searchButton, false, false, 6);
			hboxFilters.PackStart(new Fixed(), true, true, 6);
			
			this.Content.PackStart(hboxFilters, false, false, 6);
			
            // Grid columns bind by property name to the row type's display fields.
            datagrid = GetNewDataGrid<BRConsultaTaxaServicoBE>(_currentList,
                GetDataGridColumnDefinition("Data", "CreationDateHolder", DataGridColumnAlignment.Left, 100),
                GetDataGridColumnDefinition("Código", "ItemKeyId", DataGridColumnAlignment.Left, 100),
                GetDataGridColumnDefinition("Descrição", "ItemDescription", DataGridColumnAlignment.Left, 400),
                GetDataGridColumnDefinition("Quantidade", "QuantityHolder", DataGridColumnAlignment.Right, 100),
                GetDataGridColumnDefinition("Valor Taxa", "ServiceTaxValueHolder", DataGridColumnAlignment.Right, 100)
                );
            datagrid.SetSortableAndReordenable(true, true);
            Content.PackStart(datagrid, true, true, 6);
            
            HBox hboxTotal = new HBox();
            
            labelTotal = GetNewLabel("Total: R$ 0.00", -1, 0f, true, SkinUtilsUI.Font.FontSize.H2);
            labelTotal.Xalign = 1;
            
            hboxTotal.PackStart(labelTotal, true, true, 6);
            
            Content.PackStart(hboxTotal, false, false, 6);
            
			
			XDctrButtonWT printButton = GetNewButton("Imprimir", -1, ButtonType.Print);
            printButton.Clicked += (XDctrButtonWT a) => {
				// Printing is refused when the last query returned no rows.
				if(_currentList != null && _currentList.Count > 0)
				{
					System.Data.DataTable dt1 = _currentList.ToDataTable();
					
					System.Data.DataTable dt2 = new System.Data.DataTable("Total");
					dt2.Columns.Add("Total", typeof(string));
					System.Data.DataRow totalRow = dt2.NewRow();
					// The total table carries the label's text as shown, including the "Total: R$"
					// prefix.
					totalRow[0] = labelTotal.LabelProp;
					dt2.Rows.Add(totalRow);
					
					System.Data.DataTable[] dataTables = new System.Data.DataTable[2]{dt1, dt2};
					
					// The id is the one used for the search; the name is empty when no employee
					// is selected in the combo.
					List<PrinterVars> parameters = new List<PrinterVars>{
						new PrinterVars("EMPLOYEEID", _currentEmployeeId.ToString()),
						new PrinterVars("EMPLOYEENAME", comboEmployee.Active >= 0 ? _listEmployee[comboEmployee.Active].Name : string.Empty),
						new PrinterVars("INITIALDATE", comboInitialDate.Value.ToString("yyyy-MM-dd")),
						new PrinterVars("FINALDATE", comboFinalDate.Value.ToString("yyyy-MM-dd")),
					};
					
		            try
		            {
						// Prints through the terminal's print configuration using the service tax
						// summary template, the two tables and the filter parameters; failures
						// surface as a message with the exception text.
						PrintSystem.PrintFunctionPRINTDOK(IniFile.Terminal, "taxaservico_resumo.dok", null, parameters, dataTables);
		            }
		            catch (Exception e)
		            {
						MessageDG.ShowExclamation(this, Constant.ApplicationName, e.Message);
					}
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não estão disponíveis dados para imprimir.");
				}
			};
            
            XDctrButtonWT exportPDFButton = GetNewButton("Exportar PDF", -1, ButtonType.Save);
            exportPDFButton.Clicked += (XDctrButtonWT a) => {
				if(_currentList != null && _currentList.Count > 0)
				{
					// The chooser starts on the desktop with a time-stamped name such as
					// taxaservico_143005.pdf.
					FileChooserDialog fileChooser = new FileChooserDialog("Gravar", (Gtk.Window)this, FileChooserAction.Save, new object[] { FileChooserAction.Save });
	                fileChooser.SetCurrentFolderUri(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
					
					string fileName = "taxaservico_" + DateTime.Now.ToString("HHmmss") + ".pdf";
					fileChooser.CurrentName = fileName;
	
	                fileChooser.AddButton("Gravar", ResponseType.Ok);
	                fileChooser.AddButton("Cancelar", ResponseType.Cancel);
	                fileChooser.WindowPosition = WindowPosition.CenterAlways;
	                
					ResponseType response = (ResponseType)fileChooser.Run();
	
	                // The chosen path is read before the dialog is destroyed, and returning on any
	                // response other than Ok skips the export.
	                string filePath = fileChooser.Filename; 
					fileChooser.Destroy();
					fileChooser.Dispose();
					
	                if (response != ResponseType.Ok)
	                {
	                    return;
	                }
					
					try
	                {
						PDFGenerate pdf = new PDFGenerate("Exportação de movimentos de Taxa de Serviço", Constant.ApplicationName, "Exportação de Taxa de Serviço", DateTime.Now, DateTime.Now.ToString("yyyy-MM-dd"));
						// Each column spec lists, comma-separated, the row property, the header,
						// the width and the alignment.
						pdf.AddDataTable(_currentList.ToDataTable(), "Extrato", new string[]{
								"CreationDateHolder,Data,80,center",
								"ItemKeyId,Código,100,left",
								"ItemDescription,Descrição,200,left",
								"QuantityHolder,Quantidade,60,center",
								"ServiceTaxValueHolder,Valor,60,right"
							}
						);
						// The left padding pushes the total line toward the right edge in the
						// fixed-width Courier font.
						pdf.AddString(labelTotal.LabelProp.PadLeft(110), sharpPDF.Enumerators.predefinedFont.csCourierBold, 15);
						pdf.generatePDFDocument().createPDF(filePath);
						
						// The file is opened with the system's default handler only if it was
						// actually written.
						if(File.Exists(filePath))
						{
							Process.Start(filePath);
						}
					}
					catch (Exception e)
					{
						Log.Write(e);
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não foi possível exportar o ficheiro PDF.");
					}
				}
			};
            
            ContentButtons.PackStart(printButton, false, false, 6);
            ContentButtons.PackStart(exportPDFButton, false, false, 6);
        }
        
        /// <summary>
        /// Queries with the current employee and both picker dates. It replaces the list that print
        /// and export read and rebinds the grid. It also rewrites the total label; if the provider
        /// throws, the previous list and total stay in place.
        /// </summary>
        public void RefreshDatagrid()
        {
			decimal total;
        	_currentList = _provider.GetList(_currentEmployeeId, comboInitialDate.Value, comboFinalDate.Value, out total);
			datagrid.ModifyList(_currentList);
            datagrid.ReConnectData();
            labelTotal.LabelProp = "Total: R$ " + total.ToString("0.00");
        }
    }
}
