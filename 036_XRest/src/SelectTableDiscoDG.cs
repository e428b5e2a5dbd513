/*
 * Shows a dialog that lets the user pick a restaurant table and then closes it. Tables come from
 * SaleZoneAreaObjectBO and are kept only when free, or when closed with a total above zero. They
 * appear as buttons labelled with the table Id, placed in a 10x10 grid, and a paginator moves
 * through them 100 at a time. Clicking a table button checks the current employee's permission,
 * sets that table as the active board, loads its requests and destroys the dialog.
 */
using System;



using System.Data;


using System.Collections.Generic;






using System.Linq;

using System.Web;

using System.Web.UI;

using DataTable = System.Data.DataTable;



using RalnoRa.Business;

using RalnoRa.Entities;

using RalnoRa.Utils;

using static RalnoRa.Utils.Localization;




using Mono.Data.Sqlite;

using Gtk;





using Gdk;



using Pango;



namespace XRest

{
  public partial class SelectTableDiscoDG : Gtk.Dialog{

  private VBox vboxBase;

  /// <summary>
  /// Filtered table list that LoadButtons pages through and that CreatePaginator sizes itself from.
  /// </summary>
  private List<SaleZoneAreaObjectBE> listAllTables;

  private Gtk.Button buttonBase;

  private PaginatorWT PaginatorWidget;

  private Gtk.Button buttonLeave;
  
  private Table tableBase;

  public SelectTableDiscoDG(string title, Gtk.Window parent, DialogFlags flags,

     params object[] button_data) : base (title, parent, flags, button_data) {
   
    
    this.TransientFor = parent;
    this.Build();

    // The order matters here, because LoadButtons (called from CreateWidgets) reads listAllTables
    // and CreatePaginator takes its Count, so LoadListTables has to run before both.
    this.CreateWindow();
    
    this.LoadListTables();
    
    this.CreateWidgets();
    
    this.CreatePaginator();

    this.ShowAll();
      
  }

   
  public void CreateWindow()
  {
    
    this.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
  }

  public void LoadListTables(){
  
    listAllTables = SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectFaster();
        
    // A table with Status Closed and Total 0 is dropped, while a Free table is kept whatever its
    // total.
    listAllTables = listAllTables.FindAll(l => l.Status == Convert.ToInt32(BoardStatus.Free) ||
        (l.Status == Convert.ToInt32(BoardStatus.Closed) && l.Total > 0));
    
  }

  public void CreateWidgets(){

    tableBase = new Table(10, 10, true);
    
    tableBase.ColumnSpacing = 6;

    tableBase.RowSpacing = 6;
    
    tableBase.HeightRequest = ViewUtils.scaleHeight(640);
     
    // The first page shows items 0 to 99, which matches the page size of 100 given to PaginatorWT.
    LoadButtons(0, 100);
    
    vboxBase.Add(this.tableBase);
    
    tableBase.ShowAll();
  
  }

  public void CreatePaginator()
  {
    int rows = this.listAllTables.Count;
       
    this.PaginatorWidget = new PaginatorWT(100, rows);

    // Each paginator click rebuilds the grid with the page's first index and row count.
    this.PaginatorWidget.OnButtonClick += (int first , int rows) =>{
      LoadButtons(first, rows);
    };

    vboxBase.Add(this.PaginatorWidget);
  }

  public void LoadButtons(int ini, int rows){
    
    // Existing buttons are removed first so a new page does not stack on the old one.
    foreach (Widget hijo in tableBase.Children) {
            tableBase.Remove (hijo);
            }  

    List<SaleZoneAreaObjectBE> listTables = listAllTables.Skip(ini).Take(rows).ToList();

    // i is the column and j is the row; index 22 of a page, for example, lands at column 2, row 2.
    uint i = 0,j = 0;
    
    foreach(SaleZoneAreaObjectBE item in listTables){
    
    // The label holds the table Id, which OnClick reads back with Convert.ToInt32.
    buttonBase = new Gtk.Button(Convert.ToString(item.Id));
    
    buttonBase.Clicked += this.OnClick;
      
    tableBase.Attach(this.buttonBase, i, i+1, j, j+1);  
     
    i ++;
    
    if(i >= 10){
      i = 0;
      j ++;
      }

    }

    tableBase.ShowAll();
    
  }

  protected void OnClick(object sender, EventArgs e)
  {
      
      // If no employee matches GlobalEmployeeNumber, the permission check below is skipped.
      var employee = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
      
      //Verifica se usuario tem a role "xdpos_operations_tableselection" ou é mestre
      if(employee != null && (!Function.ValidatePermission(employee, "xdpos_operations_tableselection") && 
      !Function.ValidatePermission(employee, Permission.Supervisor))){
          
          MessageDG.ShowExclamation(this.TooltipWindow, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(57));
          
          return;
      
      }

      int id = Convert.ToInt32(((Gtk.Button)sender).Label);

      ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(id, false, true);

      // Board requests are loaded only when SetBoardNumber leaves a nonzero GlobalBoardNumber.
      if (GlobalVars.GlobalBoardNumber != 0)
      {
          ItemsSelectionWT.GetInstance().GetBoardRequests(id, false);
      }

      this.Destroy();

  }

  protected void OnButtonLeaveClicked(object sender, EventArgs e)
  {
      
    this.Destroy();

  }
  
  }
}
