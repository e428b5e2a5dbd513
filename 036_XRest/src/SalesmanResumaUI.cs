/*
 * Shows a modal dialog listing the documents one employee closed on a given day, with their grand
 * total, and can send that list to a printed report. The constructor runs the query that fills the
 * row list, the total and the employee name, and only then builds the widgets, because the grid,
 * the total label and the print button's state all read those fields. The print handler reuses the
 * grid's rows together with the stored total and name. The OK handler tears the window down.
 * ShortItem is the row type shared by the query, the grid and the report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using Gtk;
using static XRest.SkinUtilsUI;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class SalesmanResumaUI : Window
    {
        private VBox      mainVBox;
        /// <summary>
        /// Both sizes go through the scaling helpers so the layout follows the display scale. The
        /// same pair sizes the window, its background and the main box.
        /// </summary>
        private int       _winWidth  = ViewUtils.scale( 500 );
        private int       _winHeight = ViewUtils.scaleHeight( 600 );
        
        private DataGridList<ShortItem> listView;
        private XDctrButtonWT           btOk;
        private XDctrButtonWT           btPrint;
                
        private int                    _userId;
        private DateTime               _consultingDate;
        private Window                 _parentWin;    
        
        /// <summary>
        /// Filled by FillDataTable. If an exception leaves it null, it is set to an empty list, so
        /// the grid and the Count checks never see null.
        /// </summary>
        private List<ShortItem>        _reportData;
        /// <summary>
        /// The sum of every row's Total, computed once after loading. It is shown in the total
        /// label and passed to the report as TOTALSUM.
        /// </summary>
        private decimal                _totalValue;
        private string                 _salesmanName = "";
        
        public SalesmanResumaUI( Window parentWin, int userId, DateTime consultingDate ) : base( WindowType.Toplevel )
        {
            _parentWin     = parentWin;
            _userId        = userId;
            _consultingDate= consultingDate;
            
            // This must run before MyBuild, because the grid, the total label and the print
            // button's sensitivity are built from the fields it fills.
            FillDataTable();
            
            this.MyBuild();            
        }
        
        private void MyBuild()
        {
            // The window is undecorated, modal, transient for the parent and kept centred, so
            // closing it is left to the OK button below.
            this.Decorated           = false;
            this.WidthRequest        = _winWidth;
            this.HeightRequest       = _winHeight;
            this.WindowPosition      = Gtk.WindowPosition.CenterAlways;
            this.TypeHint            = Gdk.WindowTypeHint.Dialog;
            this.TransientFor        = _parentWin;
            this.Modal               = true;
            
            Fixed topFix = new Fixed();
            Background.SetFixedBackgroundColor( topFix, _winWidth, _winHeight );
            this.Add( topFix );
            
            mainVBox = new Gtk.VBox(false, 6 );
            mainVBox.WidthRequest    = _winWidth;
            mainVBox.HeightRequest   = _winHeight;
            mainVBox.BorderWidth     = (uint)ViewUtils.scaleHeight(15);
            topFix.Put( mainVBox, 0, 0 );
                        
            var title = new Label( Language.Translate( ReportInfoBO.GetTranslateId( ReportType.SalesmanConsulting ) ) );
            Font.SetLabelFont( title, true, Font.FontSize.H1 );
            title.Xalign = 0;
            mainVBox.PackStart( title, false, false, 0 );
            mainVBox.PackStart( new HSeparator(), false, false, 0 );
            
            // Each column spec is a comma-separated string holding a translated header, the
            // ShortItem property it binds to, and an alignment. The Total spec adds two more
            // fields, ending in the N2 two-decimal format.
            string[] colsArray = new string[] {
                Language.Translate( 35144 )+ ",DocumentTypeDescription,right",
                Language.Translate( 35218 ) + ",SerieId,right",
                Language.Translate( 35219 ) + ",Number,right",
                Language.Translate( 35222 ) + ",Total,right,0,N2",
            };
            
            
            listView = new DataGridList<ShortItem>( _reportData, colsArray );
            listView.SetSortableAndReordenable( true, true );
            listView.SetScrollBarPolicy( PolicyType.Automatic, PolicyType.Automatic );
            listView.SetColumnsResizable( true );
            listView.SetSelectedRowColor( LoadedSkin.SkinButton.LabelBackgroundColorMouseOut ); 
            // Row text is forced to black in the normal state, whatever the skin sets.
            listView.TreeView.ModifyText( StateType.Normal,new Gdk.Color( (byte)0, (byte)0, (byte)0 ) );
            mainVBox.PackStart( listView, true, true, 0 );
            mainVBox.PackStart( new HSeparator(), false, false, 0 );
            
            HBox totLayout = new HBox(false, 6 );
            mainVBox.PackStart( totLayout, false, false, 0 );
            mainVBox.PackStart( new HSeparator(), false, false, 0 );
            
            Label desc = new Label( Language.Translate( 35222 ) + ":" );
            Font.SetLabelFont( desc, false, Font.FontSize.H3 );
            desc.Xalign = 0;
            totLayout.PackStart( desc, false, false, 0 );
            
            // The total uses N2. For example, 1234.5 shows as 1,234.50 under a culture with comma
            // grouping and a dot decimal.
            Label vatRateLb = new Label( _totalValue.ToString("N2") );
            Font.SetLabelFont( vatRateLb, false, Font.FontSize.H3 );
            vatRateLb.Xalign = 1;
            totLayout.PackStart( vatRateLb, true, true, 0 );
            
            
            HBox lastLibe  = new HBox(false, 6 );
            lastLibe.HeightRequest = ViewUtils.scaleHeight( 37 );
            mainVBox.PackStart( lastLibe, false, false, 0 );
            
            // An expanding empty Fixed takes the spare width, which pushes the print and OK
            // buttons to the right edge.
            lastLibe.PackStart( new Fixed(), true, true, 0 );
            
            btPrint  = new XDctrButtonWT(ButtonType.Print);
            btPrint.Clicked += OnButtonPrintClicked;
            lastLibe.PackStart( btPrint, false, false, 0 );
            // With no rows, printing is disabled. The print handler also checks the count again.
            if ( _reportData.Count <= 0 )
            {
                btPrint.Sensitive = false;
            }
            
            btOk     = new XDctrButtonWT(ButtonType.OK);
            btOk.Clicked += OnButtonOkClicked;
            lastLibe.PackStart( btOk, false, false, 0 );
            
            
        }
        
        private void FillDataTable()
        {
            try
            {
                // The inner query uses UNION ALL to combine headers from DocumentsHeaders and
                // DocHeadersManual, so duplicate rows are kept. It keeps headers whose close date
                // falls on the consulting day and whose creator is the given user. Wrapping
                // CloseDate in DATE() means any time on that day matches. The outer LEFT JOIN to
                // the document types keeps rows that have no matching type, with a null
                // description.
                string sqlDescription = "SELECT " +
                        "    View1.DocumentTypeId, " +
                        "    DocType.Description AS DocumentTypeDescription, " +
                        "    View1.SerieId, " +
                        "    View1.Number, " +
                        "    (View1.Total + 0.000000) as Total " +
                        "FROM ( " +
                        "   SELECT DocBody.DocumentTypeId AS DocumentTypeId, " +
                        "             DocBody.SerieId AS SerieId, " +
                        "             DocBody.Number AS Number, " +
                        "             (DocBody.Total + 0.000000) AS Total " +
                        "        FROM DocumentsHeaders AS DocBody " +
                        "       WHERE DATE( DocBody.CloseDate ) = DATE( '" + this._consultingDate.ToString( "yyyy-MM-dd" ) + "' ) AND DocBody.CreationUserId = " + this._userId.ToString() + " " +
                        "     UNION ALL " +
                        "      SELECT DocBodysMan.DocumentTypeId AS DocumentTypeId, " +
                        "             DocBodysMan.SerieId AS SerieId, " +
                        "             DocBodysMan.Number AS Number, " +
                        "             (DocBodysMan.Total + 0.000000) AS Total " +
                        "        FROM DocHeadersManual AS DocBodysMan " +
                        "       WHERE DATE( DocBodysMan.CloseDate ) = DATE( '" + this._consultingDate.ToString( "yyyy-MM-dd" ) + "' ) AND DocBodysMan.CreationUserId = " + this._userId.ToString() + ") AS View1 " +
                        "LEFt JOIN xconfigdocumentstypes As docType " +
                        "        ON docType.id = View1.DocumentTypeId;";

                DataTable dtDescription = Db.CurrentDatabase.GetDataTable( sqlDescription );
                
                this._reportData = new List<ShortItem>();
                ShortItem record;
                // Each row is copied field by field into a ShortItem, in query order.
                for( int i = 0; i < dtDescription.Rows.Count; i ++ )
                {
                    record                           = new ShortItem();
                    record.DocumentTypeId            = Convert.ToInt32( dtDescription.Rows[ i ]["DocumentTypeId"] );
                    // A null description from the left join becomes an empty string here, because
                    // DBNull converts to "".
                    record.DocumentTypeDescription   = dtDescription.Rows[ i ]["DocumentTypeDescription"].ToString();
                    record.SerieId                   = Convert.ToInt32( dtDescription.Rows[ i ]["SerieId"] );
                    record.Number                    = Convert.ToInt32( dtDescription.Rows[ i ]["Number"] );
                    record.Total                     = StringUtils.StringToDecimal( dtDescription.Rows[ i ]["Total"] );
                    this._reportData.Add( record );
                }
                
                // For an empty list the sum is 0, which is what the label and the report then
                // show.
                this._totalValue      = this._reportData.Sum( x => x.Total );
                // The display name is looked up by id in the global employee list. It is used only
                // as the SALESMANNAME report variable.
                this._salesmanName    = GlobalVars.GlobalListEmployee.FirstOrDefault( x => x.Id == _userId ).Name;
            }
            catch ( Exception ex )
            {
                Log.Write( ex );
                // If the failure happens after the list was created, the list keeps the rows added
                // before the failure, while the total stays at its default of zero.
                if ( this._reportData == null )
                {
                    this._reportData = new List<ShortItem>();
                }
                // The error is shown but not rethrown, so the constructor goes on to build the
                // dialog with whatever rows were loaded.
                MessageDG.ShowError( this, Constant.ApplicationName, ex.Message );
            }   
        }
        
        
        protected void OnButtonPrintClicked( XDctrButtonWT button )
        {
            // These are the named variables handed to the report. QNTSUM and QNTSUM_3 are passed
            // empty. ACTIONDATE is the consulting day and DATETIMENOW is today, both as
            // yyyy-MM-dd.
            Dictionary<string, string> reportVars = new Dictionary<string, string>();
            reportVars.Add( "TOTALSUM", this._totalValue.ToString("N2") );
            reportVars.Add( "QNTSUM", "" );
            reportVars.Add( "QNTSUM_3", "" );
            
            reportVars.Add( "SALESMANNAME", this._salesmanName );
            reportVars.Add( "ACTIONDATE", this._consultingDate.ToString( "yyyy-MM-dd" ) );
            reportVars.Add( "DATETIMENOW", DateTime.Now.ToString( "yyyy-MM-dd" ) );

            if ( this._reportData.Count>0 )
            {             
                ReportPrintUI.DinamicReport report = default( ReportPrintUI.DinamicReport ); 
                report.A4Rep          = ReportInfoBO.GetReportA4Entity( ReportType.SalesmanResume ); 
                // Rows are taken from the grid's DocumentList rather than from _reportData. The
                // same table is also given as the second data set.
                report.DataTable      = Collections.ToDataTable( this.listView.DocumentList );
                report.DataTable2     = report.DataTable;
                report.ReportVars     = reportVars;
                report.DokName        = "SalesmanResume";
                report.ActionDate     = this._consultingDate.ToString( "yyyy-MM-dd" );
                // The report window is opened with this dialog as its owner and with IsInThread
                // set to false.
                new ReportPrintUI( this, report, true, true, true )
                {
                    IsInThread    = false   
                }.ShowAll();
            }
        }
         
        protected void OnButtonOkClicked( XDctrButtonWT button )
        {
            // OK is the dialog's close path: the window is destroyed and then disposed.
            this.Destroy();
            this.Dispose();
        }
    }
    
    /// <summary>
    /// Holds one document header per row. Its property names must match the column aliases read in
    /// FillDataTable and the second field of each column spec in MyBuild.
    /// </summary>
    public class ShortItem
    {
        public int      DocumentTypeId        { get; set; }
        public string   DocumentTypeDescription { get; set; }
        public int      SerieId                 { get; set; }
        public int      Number                  { get; set; }
        public decimal  Total                   { get; set; }    
        
    }

} 
