/*
 * Shows a modal, undecorated dialog with the items charged to one card (a sale zone area object)
 * and either the card's last invoice total or its prepaid balance. The constructor works out the
 * title, whether the card is a prepaid card and the RP text, then calls MyBuild to lay out the
 * widgets. MyBuild calls GetAllItems to fill the grid, and that call also sets _cardTotal,
 * _invoiceSerie and _invoiceNumeber, which the labels built right after it read. Locked cards are
 * read from TmpDocumentsTables, and other cards from the last matching DocumentsHeaders row and
 * its DocumentsBodys lines. Buttons open the credit-note flow, the cloakroom dialog, or close the
 * window.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Gdk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using System.Data;
using System.Windows;

namespace XRest
{
	/// <summary>
	/// Apart from the grid, all state lives in the fields below; the constructor and GetAllItems
	/// fill them before the widgets that show them are created.
	/// </summary>
	public class ShowPaidCardInfoDG : Gtk.Window
	
	{
        #region fields

        VBox _mainVBox;
        HBox buttonBox;

        XDctrButtonWT ExitButton;
        XDctrButtonWT buttonBengaleiro;
        XDctrButtonWT buttonPrepaidCredit;

        /// <summary>
        /// Used both as the window title and as the header label text, so the two always match.
        /// </summary>
        string _WinName;
        /// <summary>
        /// Set by GetAllItems; stays 0.00 when no header or temporary row matches the card.
        /// </summary>
        decimal _cardTotal = 0.00m;
        int _cardId;
        /// <summary>
        /// For locked cards the query returns the constant 0 for serie and number; otherwise these
        /// hold the last matching header for the session date.
        /// </summary>
        int _invoiceSerie;
        int _invoiceNumeber;
        bool _lockedCard;
        /// <summary>
        /// Stays null when the card has no RP id, and is empty when the id is not found among the
        /// employees; MyBuild adds the RP label in neither case.
        /// </summary>
        string _rpInfo;


        /// <summary>
        /// Grid of ItemCardStruct rows; its column definitions name the struct's properties.
        /// </summary>
        XDctrListFilter<ItemCardStruct> gridItemsFilter;
        /// <summary>
        /// True only when the card's series discount is of type PrepaidCard; it makes MyBuild show
        /// the balance and credit button instead of the invoice number and total.
        /// </summary>
        bool _isNormalPrepaidCard;
        decimal _prepaidBalance;
        
        #endregion

        #region ctor
        /// <summary>
        /// szao.Id identifies the card throughout; lockedCard selects both the subtitle and the
        /// table GetAllItems reads from.
        /// </summary>
        public ShowPaidCardInfoDG(Gtk.Window ParentWin, SaleZoneAreaObjectBE szao, bool lockedCard = false)
            : base(Gtk.WindowType.Toplevel)
        {

            // The two branches differ only in the translated subtitle on the second line of the
            // title.
            if (!lockedCard)
            {
                _WinName = Language.Translate(12271) + " : " + szao.Id + "\n(" + Language.Translate(12283) + ")";
            }
            else
            {
                _WinName = Language.Translate(12271) + " : " + szao.Id + "\n(" + Language.Translate(6019) + ")";
            }

            _cardId = szao.Id;
            _lockedCard = lockedCard;

            // is normal prepaid card ?
            SeriesDiscountBE sde = TableManager.GetInstance().GetSeriesDiscountForTable(szao.Id);
            // A card with no series discount, or one of another type, is treated as a normal card
            // with zero balance.
            if (sde != null && sde.SerieType == SeriesDiscountType.PrepaidCard)
            {
                _isNormalPrepaidCard = true;
                // The balance is read once here; the dialog does not refresh it while open.
                _prepaidBalance = XRest.CheckingAccountCardsBO.GetInstance().GetBalance(_cardId);
            }
            else
            {
                _prepaidBalance = 0;
            }

            // Ids of zero or below skip the lookup and leave _rpInfo null.
            if (szao.PublicRelationsId > 0)
            {
                // For example, employee 12 gives "12 - " followed by that employee's name.
                UserBE rp = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == szao.PublicRelationsId);
                if (rp != null)
                {
                    _rpInfo = rp.Id.ToString() + 
                        " - " + rp.Name;
                }
                else
                {
                    _rpInfo = "";
                }
            }


            this.Title = _WinName;
            this.Decorated = false;
            // Same scaled size as the background that MyBuild paints, so the painted area covers
            // the window.
            this.WidthRequest = ViewUtils.scale(680);
            this.HeightRequest = ViewUtils.scaleHeight(650);
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            // MyBuild must run before the focus lines below, because it is what creates
            // ExitButton.
            MyBuild();
            this.TypeHint = WindowTypeHint.Dialog;
            this.TransientFor = ParentWin;
            this.Modal = true;

            this.ExitButton.CanFocus = true;
            this.Focus = ExitButton;


            ShowAll();

            // Escape, Return and keypad Enter all close the window, so Enter never activates a
            // focused button through this path.
            this.KeyPressEvent += delegate(object o, KeyPressEventArgs args)
            {
                if ((args.Event.Key == Gdk.Key.Escape) || (args.Event.Key == Gdk.Key.Return) || (args.Event.Key == Gdk.Key.KP_Enter))
                {
                    this.Destroy();
                }

            };
        }
        #endregion

        #region Screen

        /// <summary>
        /// Builds everything on a Fixed container: icon and title at fixed positions, then a VBox
        /// holding the RP label, grid and button row.
        /// </summary>
        void MyBuild()
        {

            Fixed myFix = new Fixed();
            this.Add(myFix);
            
            SkinUtilsUI.Background.SetFixedBackgroundColor(myFix,
                ViewUtils.scale(680),
                ViewUtils.scaleHeight(650)
            );

            // When the icon file is missing the image is left out and the rest of the layout is
            // unchanged.
            string pathImageBtn1Off = Constant.PathImageControls + "stop.png";
            if (File.Exists(pathImageBtn1Off))
            {
                myFix.Put
                    (
                    new Gtk.Image(new Pixbuf(pathImageBtn1Off,
                        ViewUtils.scale(80),
                        ViewUtils.scaleHeight(80),
                        false
                        )
                    ),
                    8, 3);
            }

            Gtk.Label lblMessage = new Gtk.Label();
            lblMessage.LabelProp = _WinName;

            lblMessage.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18).ToString()));
            lblMessage.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            lblMessage.Xalign = 0;
            myFix.Put(lblMessage, 100, 10);

            _mainVBox = new Gtk.VBox();
            // The VBox starts at y 80, below the 80-pixel icon and the title label.
            myFix.Put(_mainVBox, 10, 80);

            if (!string.IsNullOrEmpty(_rpInfo))
            {
                Label lblRP = new Gtk.Label();
                lblRP.LabelProp = "RP: " + _rpInfo;

                lblRP.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14).ToString()));
                lblRP.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                lblRP.Xalign = 0;
                _mainVBox.PackStart(lblRP, true, true, 6);
            }


            // Each entry joins a translated header, an ItemCardStruct property name and an
            // alignment with commas; only the Description column adds a scaled width.
            string[] itemsColumnDefinition = new string[]
            {
                    Language.Translate(2071)+",BarId,right",
                    Language.Translate(6006)+ ",UserId,right",
                    Language.Translate(10312) + ",KeyId,left",
                    Language.Translate(70) + ",Description,left," + ViewUtils.scale(370),
                    Language.Translate(10302) + ",Quantity,right",
                    Language.Translate(10202) + ",Total,right" 
            };


            // GetAllItems runs here and sets _cardTotal and _invoiceNumeber, so the labels below
            // must be built after this call. On an exception it returns null instead of a list.
            gridItemsFilter = new XDctrListFilter<ItemCardStruct>(this,GetAllItems(_lockedCard), itemsColumnDefinition);
            gridItemsFilter.ShowSearchBox = false;
            gridItemsFilter.DataGridList.SetSortableAndReordenable(true, true);
            gridItemsFilter.Height = ViewUtils.scaleHeight(580);
            gridItemsFilter.WidthRequest = ViewUtils.scale(660);
            gridItemsFilter.DataGridList.SetTextFont(("Arial " + ViewUtils.scale(16)));
            // Keeping the grid unfocusable leaves focus on the exit button that the constructor
            // selects.
            gridItemsFilter.CanFocus = false;
            _mainVBox.PackStart(gridItemsFilter, true, true, 0);

            buttonBox = new HBox();
            _mainVBox.PackStart(buttonBox, false, false, 6);

            // Normal cards show invoice number and total; prepaid cards show the balance and
            // possibly the credit button.
            if (!_isNormalPrepaidCard)
            {
                Gtk.Label label1 = new Label(Language.Translate(10412) + "\n" + _invoiceNumeber);
                label1.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
                label1.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                label1.Xalign = 0;
                // For locked cards the number label is created but not packed, since the locked
                // query always yields number 0.
                if (!_lockedCard)
                {
                    buttonBox.PackStart(label1, false, false, 20);
                }

                Gtk.Label label2 = new Label(Language.Translate(10202) + "\n" + _cardTotal.ToString("0.00"));
                label2.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
                label2.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                label2.Xalign = 1;

                buttonBox.PackStart(label2, false, false, 3);

                // An expanding empty Fixed takes up the spare width and pushes the buttons packed
                // after it to the right.
                buttonBox.PackStart(new Fixed(), true, true, 3);

            }
            else
            {
                Gtk.Label label2 = new Label(Language.Translate(42465));
                label2.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
                label2.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                label2.Xalign = 0;

                buttonBox.PackStart(label2, false, false, 20);
                Gtk.Label lblSaldo = new Label(_prepaidBalance.ToString("0.00"));
                lblSaldo.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
                lblSaldo.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                lblSaldo.Xalign = 1;

                buttonBox.PackStart(lblSaldo, false, false, 3);

                buttonBox.PackStart(new Fixed(), true, true, 3);

                // Created for every prepaid card but packed only when the balance is positive, so
                // a zero or negative balance shows no credit button.
                buttonPrepaidCredit = new XDctrButtonWT(ButtonType.AccountBook);
                buttonPrepaidCredit.Text = Language.Translate(42466);
                buttonPrepaidCredit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(delegate
                {
                    // Hands the card id to ItemsSelectionWT for the credit note, then closes this
                    // dialog.
                    ItemsSelectionWT.GetInstance().CARDNOTACREDITO(this, _cardId);
                    this.Destroy();
                });
                if (_prepaidBalance > 0)
                {
                    buttonBox.PackStart(buttonPrepaidCredit);
                }

            }

            buttonBengaleiro = new XDctrButtonWT(ButtonType.BengaleiroSmall);
            buttonBengaleiro.Text = Language.Translate(14087); 
            buttonBengaleiro.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonBengaleiroClicked);

            // The cloakroom button is shown only when the provider returns at least one record for
            // this card; a null result hides it too.
            List<CloakRoomBE> _CloackedRooms = new CloakRoomProvider().GetAllForCard(_cardId);
            if (_CloackedRooms != null && _CloackedRooms.Count > 0)
            {
                buttonBox.PackStart(buttonBengaleiro);
            }

            // Packed last, so it sits at the right end of the button row.
            ExitButton = new XDctrButtonWT(ButtonType.Close);
            ExitButton.WidthRequest = ViewUtils.scale(130);
            ExitButton.HeightRequest = ViewUtils.scaleHeight(50);
            ExitButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ExitButtonClicked);
            buttonBox.PackStart(ExitButton, false, true, 3);
        }
        #endregion

        /// <summary>
        /// Opens the cloakroom UI for the same card as a modal window above this one.
        /// </summary>
        protected void OnButtonBengaleiroClicked(XDctrButtonWT button)
        {
            new CloakRoomUI(this, _cardId){Modal=true}.ShowAll();
        }

        #region DG Items Card

        /// <summary>
        /// Row type for the grid; its property names must match the second field of each column
        /// definition in MyBuild.
        /// </summary>
        struct ItemCardStruct
        {
            public string BarId { get; set; }
            public string UserId { get; set; }
            public string KeyId { get; set; }
            public string Description { get; set; }
            public int Quantity { get; set; }
            public decimal Total { get; set; }
        }

        /// <summary>
        /// Shorthand for the unlocked case.
        /// </summary>
        private List<ItemCardStruct> GetAllItems()
        {
            return GetAllItems(false);
        }
        
        /// <summary>
        /// Returns the grid rows for the card and, as a side effect, sets _cardTotal, _invoiceSerie
        /// and _invoiceNumeber. Both branches log any exception and return null.
        /// </summary>
        private List<ItemCardStruct> GetAllItems(bool isLockedCard)
        {
            // LOCKED OR UNLOKED CARD?

            if (isLockedCard)
            {
                try
                {
                    // The aggregate returns one row even when nothing matches, and ifnull turns
                    // the empty sum into 0; serie and number are constant zeros.
                    string m_SQL =
                        "Select " +
                            "ifnull(sum(Total),0) as Total," +
                            "0 as SerieId, " +
                            "0 as Number " +
                            "from TmpDocumentsTables " +
                            "where SaleZoneAreaObjectId = " + _cardId.ToString() +
                            " ; ";
                    DataTable dt0 = Db.CurrentDatabase.GetDataTable(m_SQL);
                    if (dt0 != null)
                    {
                        if (dt0.Rows.Count > 0)
                        {
                            // Reads the last row; with this aggregate there is only one.
                            _cardTotal = StringUtils.StringToDecimal(dt0.Rows[dt0.Rows.Count - 1]["Total"]);
                            _invoiceSerie = Convert.ToInt32(dt0.Rows[dt0.Rows.Count - 1]["SerieId"]);
                            _invoiceNumeber = Convert.ToInt32(dt0.Rows[dt0.Rows.Count - 1]["Number"]);
                        }
                    }

                    // Lines for the card, with item key '9015' left out. Each Total is net of its
                    // percentage discount: Total 10.00 with DiscountValue 15 gives 10.00 - 1.50 =
                    // 8.50.
                    m_SQL =
                    "SELECT " +
                        "Bar," +
                        "CreationUserId," +
                        "Number," +
                        "ItemKeyId," +
                        "ItemDescription," +
                        "Quantity," +
                        "( DB.Total - ( DB.Total * ( DB.DiscountValue / 100.00 )  )  ) AS Total " +
                    "FROM TmpDocumentsTables AS DB " +
                    "WHERE SaleZoneAreaObjectId = " + _cardId.ToString() + " and itemkeyid <> '9015' " +
                    ";";

                    DataTable dt = Db.CurrentDatabase.GetDataTable(m_SQL);
                    List<ItemCardStruct> items = new List<ItemCardStruct>();

                    if (dt != null)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            DataRow dr = dt.Rows[i];
                            ItemCardStruct ics = new ItemCardStruct();

                            // A null column leaves the struct default: null for the strings, 0 for
                            // Quantity and Total.
                            if (!dr.IsNull("Bar"))
                            {
                                ics.BarId = dr["Bar"].ToString();
                            }

                            if (!dr.IsNull("CreationUserId"))
                            {
                                ics.UserId = dr["CreationUserId"].ToString();
                            }

                            if (!dr.IsNull("ItemKeyId"))
                            {
                                ics.KeyId = dr["ItemKeyId"].ToString();
                            }

                            if (!dr.IsNull("ItemDescription"))
                            {
                                ics.Description = dr["ItemDescription"].ToString();
                            }

                            if (!dr.IsNull("Quantity"))
                            {
                                ics.Quantity = Convert.ToInt32(dr["Quantity"]);
                            }

                            if (!dr.IsNull("Total"))
                            {
                                // Math.Round on a decimal rounds midpoints to even, so 8.505
                                // becomes 8.50 and 8.515 becomes 8.52.
                                ics.Total = Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2);
                            }

                            items.Add(ics);
                        }
                    }

                    return items;
                }
                catch (Exception e)
                {
                    // The caller gets null instead of a list and the error goes to both the log
                    // and the console.
                    Log.Write(e);
                    Console.WriteLine(e);
                    return null;
                }

            }
            else
            {
                try
                {
                    // Headers created on the session date, which may differ from the clock date,
                    // for this card.
                    string m_SQL =
                        "SELECT " +
                        "Number," +
                        "SerieId," +
                        "Total " +
                        "FROM DocumentsHeaders " +
                        "WHERE " +
                                "date( Creationdate ) = '" +
                                Function.GetSessionDateTime().ToString("yyyy-MM-dd") + "' " +
                                "AND SaleZoneAreaObjectId = " + _cardId.ToString() + "; ";
                        DataTable dt0 = Db.CurrentDatabase.GetDataTable(m_SQL);
                        if (dt0 != null)
                        {
                            if(dt0.Rows.Count > 0)
                            {
                                // When several headers match, the values come from the last row
                                // returned.
                                _cardTotal = StringUtils.StringToDecimal(dt0.Rows[dt0.Rows.Count-1]["Total"]);
                                _invoiceSerie = Convert.ToInt32(dt0.Rows[dt0.Rows.Count-1]["SerieId"]);
                                _invoiceNumeber = Convert.ToInt32(dt0.Rows[dt0.Rows.Count-1]["Number"]);
                            }
                        }

                        // Body lines of that one invoice, again without item key '9015'. If no
                        // header matched, number and serie keep their earlier values, which are 0
                        // on first use.
                        m_SQL =
                        "SELECT " +
                            "Bar," +
                            "CreationUserId," +
                            "Number," +
                            "ItemKeyId," +
                            "ItemDescription," +
                            "Quantity," +
                            "( DB.Total - ( DB.Total * ( DB.DiscountValue / 100.00 )  )  ) AS Total " +
                        "FROM DocumentsBodys AS DB " +
                        "WHERE Number = " + _invoiceNumeber.ToString() +
                        "        AND " +
                        "        SaleZoneAreaObjectId = " + _cardId.ToString() + " and ItemKeyId <> '9015'" +
                        "        AND " +
                        "        SerieId = " + _invoiceSerie.ToString() + ";  ";

                    // Rows are mapped exactly as in the locked branch above.
                    DataTable dt = Db.CurrentDatabase.GetDataTable(m_SQL);
                    List<ItemCardStruct> items = new List<ItemCardStruct>();

                    if (dt != null)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            DataRow dr = dt.Rows[i];
                            ItemCardStruct ics = new ItemCardStruct();

                            if (!dr.IsNull("Bar"))
                            {
                                ics.BarId = dr["Bar"].ToString();
                            }

                            if (!dr.IsNull("CreationUserId"))
                            {
                                ics.UserId = dr["CreationUserId"].ToString();
                            }

                            if (!dr.IsNull("ItemKeyId"))
                            {
                                ics.KeyId = dr["ItemKeyId"].ToString();
                            }

                            if (!dr.IsNull("ItemDescription"))
                            {
                                ics.Description = dr["ItemDescription"].ToString();
                            }

                            if (!dr.IsNull("Quantity"))
                            {
                                ics.Quantity = Convert.ToInt32(dr["Quantity"]);
                            }

                            if (!dr.IsNull("Total"))
                            {
                                ics.Total = Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2);
                            }

                            items.Add(ics);
                        }
                    }

                    return items;
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    Console.WriteLine(e);
                    return null;
                }

            }

            

        }

        #endregion

        #region Buttons Clicked
        /// <summary>
        /// Destroys the window and then disposes this object.
        /// </summary>
        protected void ExitButtonClicked(XDctrButtonWT sender)
        {
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Asks for confirmation, turns every available prepaid document into a credit note for its
        /// due value, then offers to print the notes and closes the window.
        /// </summary>
        private void ButtonPrepaidCredit_Clicked(XDctrButtonWT button)
        {
            
            
            // Answering No returns before any document is touched.
            if(MessageDG.ShowQuestionYesNo(this,Constant.ApplicationName,"Confirma a emissão de nota de crédito?") == MessageDG.MessageResponse.No)
            {
                return;
            }

            // Generate Invoice count balance equivalent

            List<DocumentHeaderBE> list = null;

            List<DocumentHeaderBE> toPrintList = new List<DocumentHeaderBE>();

            try
            {
                // Per document, the credit note is generated first and the due value reset second;
                // both calls pass list[i].DueValue.
                list = CheckingAccountCardsBO.GetInstance().GetAvailablePrepaidFCR(_cardId);
                
                for (int i=0;i< list.Count;i++)
                {
                    toPrintList.Add(CheckingAccountCardsBO.GetInstance().GenerateNCCForDocumentClosure(list[i],list[i].DueValue));
                    CheckingAccountCardsBO.GetInstance().ResetDocumentDueValue(list[i],list[i].DueValue);
                }

                
            }
            catch (Exception)
            {

                // After an error the code still goes on to printing; toPrintList keeps any notes
                // generated before the failure.
                MessageDG.ShowError(this,Constant.ApplicationName, "Não foi possível realizar a operação!");
            }

            // With no notes, both prompts are skipped and only the window is closed.
            if (toPrintList.Count > 0)
            {
                if (MessageDG.ShowQuestionYesNo(this,Constant.ApplicationName, "Deseja imprimir documento(s)?") == MessageDG.MessageResponse.No)
                {
                    // Declining to print returns before the Destroy at the end, so the window
                    // stays open.
                    return;
                }
                else
                {
                    // PRINT DOCUMENTS
                     
                    XConfigDocumentsSeriesBE _seriesDefinitions = null;
                    XConfigDocumentsTypesBE _typeDefinitions = null;
                    SaleZoneAreaObjectBE _worKPlaceDefinitions = null;
                    // The current user is looked up once and reused for every document.
                    UserBE currentUser = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
                    Entity currentEntity = null;

                    // For each note the series, type, work place and entity definitions are looked
                    // up; any of them may be null when not found. Only notes with no type
                    // definition, or whose type uses the Xtouch 6-inch printer system, are
                    // printed.
                    for (int i = 0; i < toPrintList.Count; i++)
                    {

                        _seriesDefinitions = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault
                                (o => o.Id == toPrintList[i].SerieId);

                        _typeDefinitions = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault
                                (o => o.Id == toPrintList[i].DocumentTypeId);

                        _worKPlaceDefinitions = GlobalVars.GlobalListBoardsBD.FirstOrDefault
                                (o => o.Id == toPrintList[i].SaleZoneAreaObjectId);

                        // The entity key is compared trimmed and upper-cased, so " c001" matches
                        // "C001".
                        currentEntity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.Trim().ToUpper()
                            == toPrintList[i].EntityKeyId.Trim().ToUpper());

                        //print

                        if (_typeDefinitions == null || _typeDefinitions.PrintSystemType == PrintSystemType.Xtouch6InchesPrinter)
                        {
                            // current printer system

                            XCPrintSystem.PrintFunctionFCONTA
                            (
                            IniFile.Terminal,
                            toPrintList[i],
                            null,
                            toPrintList[i].Total,
                            0,
                            "DocumentsBodys",
                            "",
                            false,
                            "DocumentsHeaders",
                            _seriesDefinitions,
                            _typeDefinitions,
                            _worKPlaceDefinitions,
                            currentUser,
                            currentEntity,
                            null,
                            null,
                            false,
                            null
                            );

                        }

                    }


                }

            }

            // just close this window

            this.Destroy();
        }


        #endregion

	}
}
