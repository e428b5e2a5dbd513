/*
 * Shows the movement history of one prepaid card in a two-tab window, with the card balance
 * underneath. The constructor picks simplified mode from the card's series discount and loads both
 * lists and the balance. MyBuild then creates the widgets. RefreshGrid later reloads everything
 * from CheckingAccountCardsBO, passing the checkbox state as the second argument of both extract
 * queries. The print button acts on whichever tab is current, and the optional manual-movements
 * button opens CheckingAccountCardsUI and reloads when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using NLog;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class PrepaidCardExtractUI : CommonFormUI
	{
        //: Properties
        HBox hboxSession;
        /// <summary>
        /// Its state is the second argument of both extract queries on every refresh, and toggling
        /// it reloads the grids. It is never packed into the window in simplified mode.
        /// </summary>
        CheckButton checkSession;

        /// <summary>
        /// grid shows the document rows (_list) on the first tab; grid2 shows the per-item detail
        /// rows (_list2) on the second tab.
        /// </summary>
        DataGridList<PrepaidCardExtractBE> grid;
        DataGridList<PrepaidCardExtractBE> grid2;

        /// <summary>
        /// These hold the last loaded rows; _list2 is also the source of the details report printed
        /// from the second tab.
        /// </summary>
        List<PrepaidCardExtractBE> _list;
        List<PrepaidCardExtractBE> _list2;

        Label labelBalance;

        /// <summary>
        /// Shown in labelBalance and printed as the report's Total row; it stays 0 if the
        /// constructor's load fails before reaching it.
        /// </summary>
        decimal _currentBalance;

        int _currentCardNumber;

        /// <summary>
        /// Set when the card's series discount is of type CardNumberByOrdinal. It hides the session
        /// checkbox, drops the document-number column from both grids and hides the print button
        /// whenever the first tab is selected.
        /// </summary>
        bool _isPrepaidSimplified;

        NotebookXD notebook;

        XDctrButtonWT buttonPrint;

        public PrepaidCardExtractUI(Gtk.Window parent, int cardNumber)
            : base(parent, 800, 750, "XRest.PrepaidCardExtractUI", Language.Translate(41768).ToString())
		{
            _currentCardNumber = cardNumber;

            // The card number is the table key for the series discount lookup; a null result
            // leaves simplified mode off.
            SeriesDiscountBE seriedDiscount = TableManager.GetInstance().GetSeriesDiscountForTable(_currentCardNumber);

            if (seriedDiscount != null && seriedDiscount.SerieType == SeriesDiscountType.CardNumberByOrdinal)
            {
                _isPrepaidSimplified = true;
            }


			this.Initialize (CommonFormUI.FormType.ExitOnlyForm, true);

            // The first load always passes true as the second argument, matching the checkbox
            // being set active below. Any exception is swallowed, leaving whatever was not yet
            // loaded at its default (null list, zero balance).
            try
            {
                _list = CheckingAccountCardsBO.GetInstance().GetPrepaidCardExtract(cardNumber, true);
                _list2 = CheckingAccountCardsBO.GetInstance().GetPrepaidCardExtractDetails(cardNumber, true);
                _currentBalance = CheckingAccountCardsBO.GetInstance().GetBalance(cardNumber);
            }
            catch (Exception)
            { }

            // Has to come after the load, because the grids are built from _list and _list2 and
            // the label from _currentBalance.
            this.MyBuild();

            // This can only run after MyBuild has created the checkbox and both grids. If the box
            // starts unchecked, this raises Toggled and RefreshGrid loads the data once more.
            checkSession.Active = true;

            base.ShowAll();
        }

        public void MyBuild()
        {
            hboxSession = new HBox();
            checkSession = GetNewCheckBox(Language.Translate(41769).ToString(), 800, true, false);
            hboxSession.PackStart(checkSession, false, true, 6);
            checkSession.Toggled += (a, b) =>
            {
                this.RefreshGrid();
            };

            if (!_isPrepaidSimplified)
            {
                this.Content.PackStart(hboxSession, false, false, 6);
            }

            notebook = new NotebookXD();

            HBox hbox = new HBox();

            // Each column spec is one comma-separated string: translated header,
            // PrepaidCardExtractBE property name, alignment and an optional width, as in
            // header,EmployeeName,left,150.
            string[] colum_list;
            if (!_isPrepaidSimplified)
            {
                colum_list = new string[] {
                    Language.Translate(10310) + ",CreationDateHolder,left", // DATA
                    Language.Translate(14408) + ",CreationTimeHolder,left", // HORA
                    Language.Translate(10412) + ",DocumentIdentifier,left", // N.TALÃO

                    Language.Translate(10153) + ",DocumentValueHolder,right", // VALOR

                    Language.Translate(35100) + ",Bar,right", // MÁQUINA
                    Language.Translate(35522) + ",Terminal,right", // TERMINAL
                    Language.Translate(10325) + ",EmployeeNumber,right", // Operador
                    Language.Translate(20001) + ",EmployeeName,left,150", // NOME OPERADOR
                    Language.Translate(32059) + ",Observations,left,270", // Obs
                };
            }
            else
            {
                // Same columns as the full mode, minus DocumentIdentifier.
                colum_list = new string[] {
                    Language.Translate(10310) + ",CreationDateHolder,left", // DATA
                    Language.Translate(14408) + ",CreationTimeHolder,left", // HORA

                    Language.Translate(10153) + ",DocumentValueHolder,right", // VALOR

                    Language.Translate(35100) + ",Bar,right", // MÁQUINA
                    Language.Translate(35522) + ",Terminal,right", // TERMINAL
                    Language.Translate(10325) + ",EmployeeNumber,right", // Operador
                    Language.Translate(20001) + ",EmployeeName,left,150", // NOME OPERADOR
                    Language.Translate(32059) + ",Observations,left,270", // Obs
                };

            }

            grid = new DataGridList<PrepaidCardExtractBE>(_list, colum_list);
            hbox.PackStart(grid, true, true, 6);

            notebook.AddNewTab(Language.Translate(41770).ToString(), null, hbox);

            HBox hbox2 = new HBox();

            string[] colum_list2;
            if (!_isPrepaidSimplified)
            {
                // Item-level columns for the details tab; here DocumentValueHolder is shown under
                // the price header.
                colum_list2 = new string[] {
                    Language.Translate(10310) + ",CreationDateHolder,left", // DATA
                    Language.Translate(14408) + ",CreationTimeHolder,left", // HORA
                    Language.Translate(10412) + ",DocumentIdentifier,left", // N.TALÃO
                    Language.Translate(33090) + ",ItemKeyId,left", // CODIGO
                    Language.Translate(70) + ",ItemDescription,left", // DESCRIÇÃO
                    Language.Translate(31595) + ",Quantity,right", // QUANTIDADE
                    Language.Translate(32206) + ",DocumentValueHolder,right", // PRECO
                    Language.Translate(35100) + ",Bar,right", // Nº BAR
                    Language.Translate(35522) + ",Terminal,right", // Nº TERMINAL
                    Language.Translate(10325) + ",EmployeeNumber,right", // Operador
                    Language.Translate(20001) + ",EmployeeName,left,200", // NOME OPERADOR
                };
            }
            else
            {
                // Same detail columns minus DocumentIdentifier.
                colum_list2 = new string[] {
                    Language.Translate(10310) + ",CreationDateHolder,left", // DATA
                    Language.Translate(14408) + ",CreationTimeHolder,left", // HORA
                    Language.Translate(33090) + ",ItemKeyId,left", // CODIGO
                    Language.Translate(70) + ",ItemDescription,left", // DESCRIÇÃO
                    Language.Translate(31595) + ",Quantity,right", // QUANTIDADE
                    Language.Translate(32206) + ",DocumentValueHolder,right", // PRECO
                    Language.Translate(35100) + ",Bar,right", // Nº BAR
                    Language.Translate(35522) + ",Terminal,right", // Nº TERMINAL
                    Language.Translate(10325) + ",EmployeeNumber,right", // Operador
                    Language.Translate(20001) + ",EmployeeName,left,200", // NOME OPERADOR
                };

            }

            grid2 = new DataGridList<PrepaidCardExtractBE>(_list2, colum_list2);
            hbox2.PackStart(grid2, true, true, 6);

            notebook.AddNewTab(Language.Translate(41771).ToString(), null, hbox2);

            // The single print button does two jobs. On tab 0 it reprints the selected receipt,
            // and it stays hidden in simplified mode. On any other tab it prints the details
            // report. It is shown again on the other tab.
            notebook.SwitchPage += (a, b) =>
            {
                // This handler is attached after both AddNewTab calls, so it only runs on later
                // switches, by which time buttonPrint has been created below.
                if (notebook.CurrentTab == 0)
                {
                    buttonPrint.Text = Language.Translate(10551);
                    buttonPrint.Visible = !_isPrepaidSimplified;
                }
                else
                {
                    buttonPrint.Text = Language.Translate(30027);
                    buttonPrint.Visible = true;
                }
            };


            this.Content.PackStart(notebook, true, true, 6);

            HBox hboxbalance = new HBox();
            // The expanding empty Fixed pushes the caption and the balance to the right edge.
            hboxbalance.PackStart(new Fixed(), true, true, 6);
            hboxbalance.PackStart(GetNewLabel(Language.Translate(30793), -1, 1f, true, SkinUtilsUI.Font.FontSize.H1), false, false, 6);
            labelBalance = GetNewLabel("", -1, 1f, true, SkinUtilsUI.Font.FontSize.H1);
            // Always two decimals, so 12.5 is shown as 12.50.
            labelBalance.Text = _currentBalance.ToString("0.00");
            hboxbalance.PackStart(labelBalance, false, false, 6);
            this.Content.PackStart(hboxbalance, false, false, 6);



            buttonPrint = new XDctrButtonWT(ButtonType.Print);
            buttonPrint.Text = Language.Translate(10551); // Imprimir
            buttonPrint.Clicked += (XDctrButtonWT sender) =>
            {
                try
                {
                    PrepaidCardExtractBE currentDocPrepaidCardExtract = null;

                    // On the first tab a second copy of the selected document is printed,
                    // identified by its type, series and number; with no row selected the click
                    // does nothing.
                    if (notebook.CurrentTab == 0)
                    {
                        currentDocPrepaidCardExtract = grid.GetSelectedDocument();
                        if (currentDocPrepaidCardExtract != null)
                        {
                            XCPrintSystem.PrintDocumentSecondInvoice(currentDocPrepaidCardExtract.DocumentTypeId, currentDocPrepaidCardExtract.SerieId, currentDocPrepaidCardExtract.Number);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {                        
                        // Only these six properties of _list2 become report columns, and
                        // DocumentValue is used here rather than the DocumentValueHolder shown in
                        // the grid.
                        System.Data.DataTable dtPrepaidCardExtractDetails = Collections.ToDataTable<RalnoRa.Entities.PrepaidCardExtractBE>(_list2,
                        "CreationDateHolder",
                        "CreationTimeHolder",
                        "ItemKeyId",
                        "ItemDescription",
                        "Quantity",
                        "DocumentValue");

                        // A one-row, one-column table carries the current balance as the report's
                        // Total.
                        System.Data.DataTable dtTotal = new System.Data.DataTable();
                        dtTotal.Columns.Add(new System.Data.DataColumn("Total", typeof(decimal)));
                        System.Data.DataRow dr = dtTotal.NewRow();
                        dr[0] = _currentBalance;
                        dtTotal.Rows.Add(dr);

                        // The report is named prepaidcardextract, dated with the session date in
                        // yyyy-MM-dd form and tagged with the card number.
                        XCPrintSystem.PrintFunctionREPORTS(IniFile.Terminal, "prepaidcardextract", dtPrepaidCardExtractDetails, dtTotal, "reports.dok", GlobalVars.GlobalXConfigBE.SessionDate.ToString("yyyy-MM-dd"), _currentCardNumber);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in either print path is shown in an error dialog: a translated
                    // caption, then the exception message on the next line.
                    MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(41937) + ": \n" + ex.Message);
                }
            };
            ContentButtons.PackStart(buttonPrint, false, false, 6);

            XDctrButtonWT buttonBack = new XDctrButtonWT(ButtonType.Back);
            buttonBack.Text = Language.Translate(41767); // MOVIMENTOS MANUAIS
            buttonBack.Clicked += (XDctrButtonWT sender) =>
            {
                // RefreshGrid runs only after Run returns, so movements entered in that form show
                // in the grids and the balance as soon as it closes.
                CheckingAccountCardsUI cacUI = new CheckingAccountCardsUI(this, _currentCardNumber, 0, 0);
                cacUI.Run();
                this.RefreshGrid();
            };
            // The manual-movements button is packed only when the employee found by
            // GlobalEmployeeNumber has the MobileDataEdition permission.
            if (Function.ValidatePermission(GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber), Permission.MobileDataEdition))
            {
                ContentButtons.PackStart(buttonBack, false, false, 0);
            }
        }

        public void RefreshGrid()
        {
            // Both queries reuse the checkbox state, so toggling it switches the grids and the
            // printed details together.
            _list = CheckingAccountCardsBO.GetInstance().GetPrepaidCardExtract(_currentCardNumber, checkSession.Active);
            _list2 = CheckingAccountCardsBO.GetInstance().GetPrepaidCardExtractDetails(_currentCardNumber, checkSession.Active);

            // Each grid is given an empty list, then the new list, and then ReConnectData rebinds
            // it.
            grid.ModifyList(new List<PrepaidCardExtractBE>());

            grid.ModifyList(_list);
            grid.ReConnectData();


            grid2.ModifyList(new List<PrepaidCardExtractBE>());

            grid2.ModifyList(_list2);
            grid2.ReConnectData();

            // The balance is read again on every refresh. Nothing here catches exceptions, unlike
            // the constructor, so a failing query reaches the Toggled handler or the back-button
            // handler.
            _currentBalance = CheckingAccountCardsBO.GetInstance().GetBalance(_currentCardNumber);
            labelBalance.Text = _currentBalance.ToString("0.00");
        }
	}
}
