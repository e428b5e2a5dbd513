/*
 * Shows a customer's checking-account movements in a modal GTK window, lets the operator add a
 * manual movement, and prints account statements as a report dialog or as PDF files. A customer
 * key that is typed, picked from a list or entered on the on-screen keypad goes through
 * SerchClientCA to the provider. LoadInfo then runs RebuildExtractList to compute running
 * balances, LoadVisualList fills the grid and UpdateLabelsValues fills the totals. The fields
 * ClientInfo, DocList and currentViewMode carry state between these steps, and currentViewMode
 * changes only in LoadVisualList, so later loads and queries follow the mode of the last grid
 * build. Printing can walk a range of customer keys on a worker thread and hands widget work back
 * to the GTK main thread with Application.Invoke, while the static PrintExtract overloads produce
 * the same statement without an open window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using MonoReports;

namespace XRest
{
    public class ManualCACustomerUI : Window
    {
        /// <summary>
        /// Grid over DocList. LoadVisualList replaces this instance whenever the view mode changes,
        /// so handlers attached to an old grid do not carry over, which is why RowActivated is
        /// attached again there.
        /// </summary>
        DataGridList<CheckingAccountCustomersBE> ClientMovimentList;
        /// <summary>
        /// Rows currently shown. LoadInfo replaces this list with the one RebuildExtractList
        /// returns, so it holds the computed balances. OnNcamApplyButtonClicked appends a new
        /// movement to it before reloading.
        /// </summary>
        List<CheckingAccountCustomersBE> DocList;
        CheckingAccountCustomerProvider _cAProvider;
        /// <summary>
        /// Customer whose account is loaded, or null until a search finds one. Print reassigns it
        /// for each customer it handles, so after a range print it holds the last customer
        /// processed, or null if that customer had no movements.
        /// </summary>
        Entity ClientInfo;
        NewCheckingAccountMovementUI ncam;
        /// <summary>
        /// Column specs for the summary grid (mode 0). Each entry is a comma-separated string that
        /// DataGridList parses: a translated header, then the row property shown, then alignment
        /// and a number.
        /// </summary>
        readonly string[] _listColumns = new string[12];

        //TOTALS
        decimal _TotalDebit;
        /// <summary>
        /// _TotalDebit, _TotalCredit and _Total are recomputed from scratch by UpdateLabelsValues.
        /// _Total is credit minus debit and, after a new movement, becomes the stored customer
        /// balance.
        /// </summary>
        decimal _TotalCredit;
        decimal _Total;
        /// <summary>
        /// Column specs for the detailed grid (mode 1). Some entries carry extra trailing fields,
        /// such as the .NET numeric formats N3 for quantity and N2 for price.
        /// </summary>
        readonly string[] _listColumns2 = new string[11];
        /// <summary>
        /// Waiting window and its label, built by ShowSopinWindow. Print writes progress into the
        /// label and closes the window, but only when these fields are non-null.
        /// </summary>
        Window spinWin;
        Label spinWinLabel;

        #region Components
        VBox MainVBox;
        HBox UpperHBox;

        HBox hbox2;
        HBox hbox3;
        HBox hbox5;
        Label label3;
        Label labelSaldo;

        Label lbClientName;
        Label lbTotalCredit;
        Label lbTotalDebit;
        Label lbTotal;

        Entry entrySaldo;
        Entry EntryClientNumber;
        Entry EntryFinalClientNumber;

        /// <summary>
        /// True when keypad input should go to EntryFinalClientNumber. It is set when that entry
        /// gains focus and on every change of EntryClientNumber, and cleared when EntryClientNumber
        /// gains focus.
        /// </summary>
        bool intervalLimitHasFocus;

        XDctrButtonWT KeyboardButton;
        XDctrButtonWT SearchClientButton;
        XDctrButtonWT NewMoviment;
        XDctrButtonWT ExitButton;
        XDctrButtonWT printButton;

        NotebookXD SaldoNB;
        NotebookXD CustomerDataNB;
        NotebookXD CurrentAcountNB;
        Window parentWindow;
        ComboBoxXD cmbVisualisationMode;

        #endregion
        /// <summary>
        /// When true, printing skips the date dialog, uses startDatePassedByUser and
        /// endDatePassedByUser, and saves PDF files instead of opening the print dialog.
        /// </summary>
        bool isProcessHidden = false;
        /// <summary>
        /// Mode of the grid last built: 0 for summary, 1 for detailed. Only LoadVisualList copies
        /// it from the combo. SerchClientCA, GetCuponSqlQuery and Print read it.
        /// </summary>
        int currentViewMode = 0;
        DateTime startDatePassedByUser;
        DateTime endDatePassedByUser;

        // constructor
        public ManualCACustomerUI(Window parent, string customerKeyId = null, bool hidden = false) : base(Gtk.WindowType.Toplevel)
        {
            // The provider is created before BuildWindow because the handlers wired there call it.
            // BuildWindow must run before the column setup below, since it creates
            // CurrentAcountNB, the entries and the labels used afterwards.
            _cAProvider = new CheckingAccountCustomerProvider();
            parentWindow = parent;
            BuildWindow();
            // Iniciar Variaveis
            DocList = new List<CheckingAccountCustomersBE>();
            // The second field of each spec names the CheckingAccountCustomersBE property shown in
            // the column. The *String properties hold text forms of the numeric movement and
            // balance values.
            _listColumns[0] = Language.Translate(10414) + ",Id,right,80";
            _listColumns[1] = Language.Translate(10151) + ",RegisterDateHolder,right,120";
            _listColumns[2] = Language.Translate(10378) + ",ExpirationDateHolder,right,120";
            _listColumns[3] = Language.Translate(102) + ",DocNumber,right,90";
            _listColumns[4] = Language.Translate(10449) + ",SerieId,right,60";
            _listColumns[5] = "ID,InternalNumber,right,120";
            _listColumns[6] = Language.Translate(1102) + ",Description,left,150";
            // The Type spec has only a header and a property, with no alignment or width fields.
            _listColumns[7] = Language.Translate(4039) + ",Type";
            _listColumns[8] = Language.Translate(43966) + ",MovementDebtString,right,120";
            _listColumns[9] = Language.Translate(43967) + ",MovementCreditString,right,120";
            _listColumns[10] = Language.Translate(43968) + ",BalanceDebtString,right,120";
            _listColumns[11] = Language.Translate(43969) + ",BalanceCreditString,right,120";

            _listColumns2[0] = Language.Translate(10151) + ",RegisterDateHolder,right";
            _listColumns2[1] = Language.Translate(14043) + ",ItemKeyId,left";
            _listColumns2[2] = Language.Translate(70) + ",Description,left";
            _listColumns2[3] = Language.Translate(10302) + ",Quantity,right,0,N3";
            _listColumns2[4] = Language.Translate(61) + ",RetailPrice,right,0,N2";
            _listColumns2[5] = Language.Translate(4029) + ",TerminalId,right";
            _listColumns2[6] = Language.Translate(10325) + ",UserId,right";
            _listColumns2[7] = Language.Translate(43966) + ",MovementDebtString,right";
            _listColumns2[8] = Language.Translate(43967) + ",MovementCreditString,right";
            _listColumns2[9] = Language.Translate(43968) + ",BalanceDebtString,right";
            _listColumns2[10] = Language.Translate(43969) + ",BalanceCreditString,right";

            // The grid starts on the empty DocList with the mode 0 columns. That matches
            // currentViewMode's initial 0 and the combo's initial Active of 0, so LoadVisualList
            // swaps grids only after the combo changes.
            ClientMovimentList = new DataGridList<CheckingAccountCustomersBE>(DocList, _listColumns);
            ClientMovimentList.SetSortableAndReordenable(true, true);
            ClientMovimentList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

            // The grid becomes tab 0. LoadVisualList later removes and replaces
            // Tabs[0].TabContent, so this must stay the first tab of CurrentAcountNB.
            CurrentAcountNB.AddNewTab(Language.Translate(10415), null, ClientMovimentList);

            ClientMovimentList.RowActivated += ClientMovimentList_RowActivated;

            // With a key supplied, the account is loaded first and the entry text is set
            // afterwards. Setting the text fires the Changed handler, which copies the key into
            // EntryFinalClientNumber, enables it and sets intervalLimitHasFocus.
            if (!string.IsNullOrEmpty(customerKeyId))
            {
                ClientInfo = SerchClientCA(customerKeyId);
                EntryClientNumber.Text = customerKeyId;
            }

            // In hidden mode the window is built in full but never shown.
            if (hidden)
            {
                this.HideAll();
            }
            else
            {
                this.ShowAll();
            }
        }

        void ClientMovimentList_RowActivated(object o, RowActivatedArgs args)
        {
            // Reprint is offered only for credit rows with a nonzero InternalNumber, and only
            // after the operator answers Yes.
            CheckingAccountCustomersBE myCACM = ClientMovimentList.GetSelectedDocument();
            if (myCACM.Type == "C" && myCACM.InternalNumber != 0 && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(10416)) == MessageDG.MessageResponse.Yes)
            {
                PrinteSelectedDoc();
            }
        }

        #region Build GTK Code
        /// <summary>
        /// Creates every widget and wires its signals. The top holds a customer row and a balance
        /// panel, the middle holds the movements notebook, and a bottom bar holds the mode combo
        /// and the buttons. Everything sits inside a Fixed sized to the scaled 1024x768 screen.
        /// </summary>
        private void BuildWindow()
        {
            // ScreenMode is compared in upper case, so any letter case of FULLSCREEN switches to
            // full screen. Any other value keeps the requested size.
            if (IniFile.ScreenMode.ToUpper() == "FULLSCREEN")
                this.Fullscreen();
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(1024);
            this.HeightRequest = ViewUtils.scaleHeight(768);
            this.WindowPosition = WindowPosition.CenterAlways;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            // The constructor sets parentWindow before calling BuildWindow, so TransientFor
            // receives the real parent here.
            this.TransientFor = parentWindow;
            this.Modal = true;
            this.Name = "XRest.ManualCACustomerUI";
            this.Title = string.Format(Language.Translate(10415));
            // Vertical Box
            MainVBox = new VBox();
            MainVBox.Name = "MainVBox";
            MainVBox.Spacing = 6;
            /* HBox dos widgets de cima */
            UpperHBox = new HBox();
            UpperHBox.Name = "UpperHBox";
            UpperHBox.Spacing = 6;
            // Coluna 0
            CustomerDataNB = new NotebookXD();
            CustomerDataNB.CanFocus = true;
            CustomerDataNB.Name = "CustomerDataNB";
            hbox3 = new HBox();
            hbox3.Name = "hbox3";
            hbox3.Spacing = 6;
            label3 = new Label();
            label3.Name = "label3";
            label3.Xalign = 0F;
            label3.LabelProp = string.Format(Language.Translate(100));
            hbox3.Add(label3);
            // Box.BoxChild packing properties fix each child's slot: Position orders the children,
            // and Expand and Fill set to false keep each at its natural size.
            Box.BoxChild w2 = ((Box.BoxChild)(hbox3[label3]));
            w2.Position = 0;
            w2.Expand = false;
            w2.Fill = false;

            // Inicio do novo frame que contem os entres or os botoes dos cliente
            HBox hbx = new HBox(false, 5);
            hbox3.Add(hbx);
            Box.BoxChild w3 = ((Box.BoxChild)(hbox3[hbx]));
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;

            EntryClientNumber = new Entry();
            EntryClientNumber.WidthRequest = 50;
            EntryClientNumber.HeightRequest = 50;
            EntryClientNumber.CanFocus = true;
            EntryClientNumber.Name = "EntryClientNumber";
            EntryClientNumber.IsEditable = true;
            EntryClientNumber.InvisibleChar = '●';

            EntryFinalClientNumber = new Entry();
            EntryFinalClientNumber.WidthRequest = 50;
            EntryFinalClientNumber.HeightRequest = 50;
            EntryFinalClientNumber.CanFocus = true;
            EntryFinalClientNumber.Name = "EntryFinalClientNumber";
            EntryFinalClientNumber.IsEditable = true;
            EntryFinalClientNumber.InvisibleChar = '●';

            // The end-of-range entry stays disabled until the start entry changes for the first
            // time.
            EntryFinalClientNumber.Sensitive = false;
            // Every edit of the start entry overwrites the end entry, so the default range is a
            // single customer; the operator must edit the end entry afterwards to widen it.
            // Setting intervalLimitHasFocus here sends the next keypad value to the end entry.
            EntryClientNumber.Changed += delegate
            {
                // Sincroniza os valores dos entries sempre que o entry da esquerda muda
                EntryFinalClientNumber.Text = EntryClientNumber.Text;
                EntryFinalClientNumber.Sensitive = true;
                intervalLimitHasFocus = true;
            };

            // Focus on either entry decides which one the keypad writes to.
            EntryClientNumber.FocusInEvent += delegate
            {
                intervalLimitHasFocus = false;
            };

            EntryFinalClientNumber.FocusInEvent += delegate
            {
                intervalLimitHasFocus = true;
            };

            hbx.PackStart(EntryClientNumber);
            hbx.PackStart(EntryFinalClientNumber);

            // Fim do novo Frame

            KeyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            KeyboardButton.WidthRequest = 50;
            KeyboardButton.HeightRequest = 50;
            KeyboardButton.CanFocus = true;
            KeyboardButton.Name = "keyboardButton";
            KeyboardButton.Clicked += delegate
            {
                // The keypad returns a double. It is cast to int only to test for zero, and a zero
                // value changes nothing.
                EmployeeKeyboardWT ekb = new EmployeeKeyboardWT(Language.Translate(100), this);
                int Value = 0;
                ekb.OnOKClickedEvent += delegate (double _Value)
                {
                    Value = ((int)_Value);
                    if (Value != 0)
                    {
                        // When the end entry is targeted, only its text changes. The search below
                        // still uses the start entry, so the loaded account stays that of the
                        // start key.
                        if(intervalLimitHasFocus)
                        {
                            // Atualiza o valor do entry da direita
                            EntryFinalClientNumber.Text = "";
                            EntryFinalClientNumber.Text = _Value.ToString();
                        }
                        else
                        {
                            // Limpa os Entries
                            EntryClientNumber.Text = "";
                            EntryFinalClientNumber.Text = "";

                            // Atualiza os dois campos
                            EntryClientNumber.Text = _Value.ToString();
                            EntryFinalClientNumber.Sensitive = true;
                            EntryFinalClientNumber.Text = _Value.ToString();
                        }

                        // SerchClientCA loads the grid and the totals. The label is then rewritten
                        // with the entity name, replaced by asterisks of the same length when
                        // names are marked sensitive.
                        ClientInfo = SerchClientCA(EntryClientNumber.Text);
                        if (ClientInfo != null)
                        {
                            lbClientName.Text = ClientInfo.Name;

                            if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Name"))
                            {
                                lbClientName.Text = new string('*', lbClientName.Text.Length);
                            }
                        }
                        else
                        {
                            // When no entity is found, the label shows a translated message. If
                            // the provider returned null, SerchClientCA has already shown its own
                            // message as well.
                            lbClientName.Text = Language.Translate(10423) + "......";
                        }
                    }
                };

            };
            hbox3.Add(KeyboardButton);
            Box.BoxChild w4 = ((Box.BoxChild)(hbox3[KeyboardButton]));
            w4.Position = 2;
            w4.Expand = false;
            w4.Fill = false;

            SearchClientButton = new XDctrButtonWT(ButtonType.Search);
            SearchClientButton.WidthRequest = 50;
            SearchClientButton.HeightRequest = 50;
            hbox3.Add(SearchClientButton);
            Box.BoxChild w5 = ((Box.BoxChild)(hbox3[SearchClientButton]));
            w5.Position = 3;
            w5.Expand = false;
            w5.Fill = false;

            lbClientName = new Label();
            lbClientName.Name = "lbClientName";
            lbClientName.Xalign = 0F;
            lbClientName.LabelProp = string.Format(Language.Translate(10417) + "......");
            hbox3.Add(lbClientName);
            ((Box.BoxChild)(hbox3[lbClientName])).Position = 5;
            // The customer row becomes the only tab of CustomerDataNB.
            CustomerDataNB.AddNewTab(Language.Translate(10418), null, hbox3);
            UpperHBox.Add(CustomerDataNB);
            ((Box.BoxChild)(UpperHBox[CustomerDataNB])).Position = 0;
            SaldoNB = new NotebookXD();
            SaldoNB.CanFocus = true;
            SaldoNB.Name = "SaldoNB";
            hbox5 = new HBox();
            hbox5.Name = "hbox5";
            hbox5.Spacing = 6;
            lbTotalCredit = new Label();
            lbTotalCredit.WidthRequest = 70;
            lbTotalCredit.Name = "lbTotalCredit";
            lbTotalCredit.Xalign = 0F;
            lbTotalCredit.LabelProp = string.Format("...");
            hbox5.Add(lbTotalCredit);
            ((Box.BoxChild)(hbox5[lbTotalCredit])).Position = 0;
            lbTotalDebit = new Label();
            lbTotalDebit.WidthRequest = 70;
            lbTotalDebit.Name = "lbTotalDebit";
            lbTotalDebit.Xalign = 0F;
            lbTotalDebit.LabelProp = string.Format("...");
            hbox5.Add(lbTotalDebit);
            ((Box.BoxChild)(hbox5[lbTotalDebit])).Position = 1;
            lbTotal = new Label();
            lbTotal.WidthRequest = 70;
            lbTotal.Name = "lbTotal";
            lbTotal.Xalign = 0F;
            lbTotal.LabelProp = string.Format("...");
            hbox5.Add(lbTotal);
            ((Box.BoxChild)(hbox5[lbTotal])).Position = 2;
            SaldoNB.AddNewTab(Language.Translate(106), null, hbox5);
            UpperHBox.Add(SaldoNB);

            Box.BoxChild w9 = ((Box.BoxChild)(UpperHBox[SaldoNB]));
            w9.Position = 1;
            w9.Expand = false;
            w9.Fill = false;
            MainVBox.Add(UpperHBox);
            Box.BoxChild w10 = ((Box.BoxChild)(MainVBox[UpperHBox]));
            w10.Position = 0;
            w10.Expand = false;
            w10.Fill = false;
            // CurrentAcountNB
            CurrentAcountNB = new NotebookXD();
            CurrentAcountNB.CanFocus = true;
            CurrentAcountNB.Name = "CurrentAcountNB";
            MainVBox.Add(CurrentAcountNB);
            ((Box.BoxChild)(MainVBox[CurrentAcountNB])).Position = 1;

            //HBox hbox2 
            hbox2 = new HBox();
            hbox2.Name = "hbox2";

            // The font size goes through ViewUtils.scale so the bottom bar text grows with the
            // scaled window.
            var font14 = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(14).ToString());

            //combox
            Label lbCmbMode = new Label();
            lbCmbMode.LabelProp = Language.Translate(43976) + ": ";
            lbCmbMode.Xalign = 1;
            lbCmbMode.ModifyFont(font14);
            SkinUtilsUI.Font.SetLabelFontColor(lbCmbMode);
            hbox2.PackStart(lbCmbMode, false, false, 5);

            // Item order defines the modes: index 0 is the summary view and index 1 the detailed
            // view, matching the values of currentViewMode.
            cmbVisualisationMode = new ComboBoxXD(new string[] { Language.Translate(4061), Language.Translate(4060) });
            cmbVisualisationMode.HasEntry = false;
            cmbVisualisationMode.WidthRequest = 150;

            // Active is set before Changed is connected, so this initial selection triggers no
            // reload.
            cmbVisualisationMode.Active = 0;
            cmbVisualisationMode.Changed += CmbVisualisationMode_Changed;
            hbox2.PackStart(cmbVisualisationMode, false, false, 5);
            //End combobox

            NewMoviment = new XDctrButtonWT(ButtonType.Add);
            NewMoviment.HeightRequest = 40;
            NewMoviment.Text = Language.Translate(32);
            hbox2.PackStart(NewMoviment, false, false, 5);

            printButton = new XDctrButtonWT();
            printButton.Text = Language.Translate(10419);
            printButton.Clicked += OnPrintButtonClicked;
            hbox2.PackStart(printButton, false, false, 5);

            ExitButton = new XDctrButtonWT(ButtonType.Exit);
            ExitButton.WidthRequest = 100;
            ExitButton.HeightRequest = 40;
            hbox2.PackEnd(ExitButton, false, false, 5);

            labelSaldo = new Label(Language.Translate(4271));
            SkinUtilsUI.Font.SetLabelFont(labelSaldo);

            // entrySaldo is read-only and insensitive. UpdateLabelsValues colours its
            // insensitive-state text by the sign of the balance.
            entrySaldo = new Entry();

            labelSaldo.ModifyFont(font14);
            entrySaldo.ModifyFont(font14);

            entrySaldo.Xalign = 1f;
            entrySaldo.WidthRequest = 100;
            entrySaldo.Sensitive = false;
            entrySaldo.IsEditable = false;
            entrySaldo.Name = "entrySaldo";
            hbox2.PackEnd(entrySaldo, false, false, 5);
            hbox2.PackEnd(labelSaldo, false, false, 5);
            // PackEnd puts the button bar at the bottom of MainVBox, below the notebook.
            MainVBox.PackEnd(hbox2, false, true, 5);

            var ffix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(ffix, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            // Altura da Janela
            MainVBox.HeightRequest = ViewUtils.scaleHeight(748);
            MainVBox.WidthRequest = ViewUtils.scale(1004);
            // MainVBox is placed inside the Fixed with a scaled 10-pixel offset and a size
            // slightly under the scaled window.
            ffix.Put(MainVBox, ViewUtils.scale(10), ViewUtils.scale(10));
            // Adicionar le janela à raiz
            this.Add(ffix);
            // Signals
            EntryClientNumber.KeyReleaseEvent += OnEntryClientNumberKeyReleaseEvent;
            SearchClientButton.Clicked += OnSearchClientButtonClicked;
            NewMoviment.Clicked += OnNewMovimentClicked;
            ExitButton.Clicked += OnExitButtonClicked;
        }

        #endregion

        /// <summary>
        /// Needs a loaded customer with rows in the grid, then chooses the statement period and
        /// prints. In visible mode it asks for the dates and prints on a worker thread behind the
        /// waiting window.
        /// </summary>
        protected void OnPrintButtonClicked(XDctrButtonWT sender)
        {
            if (ClientInfo == null)
            {
                MessageDG.ShowExclamation(this, Language.Translate(10415), Language.Translate(10420));
                return;
            }

            if (ClientMovimentList.DocumentList.Count == 0)
            {
                MessageDG.ShowInfo(this, Language.Translate(10415), Language.Translate(10421));
                return;
            }

            // O padrao é mostrar o mes atual
            DateTime inicialDate;
            DateTime finalDate;
            if (isProcessHidden)
            {
                inicialDate = startDatePassedByUser;
                finalDate = endDatePassedByUser;
            }
            else
            {
                // The default period is the current month. If the grid's last row is older than
                // that month's first day, the month of that row is used instead.
                inicialDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

                // Treating the last row as the latest relies on the ascending RegisterDate order
                // produced by RebuildExtractList.
                int lastIndex = ClientMovimentList.DocumentList.Count - 1;
                if (inicialDate > ClientMovimentList.DocumentList[lastIndex].RegisterDate)
                {
                    inicialDate = ClientMovimentList.DocumentList[lastIndex].RegisterDate;
                    inicialDate = new DateTime(inicialDate.Year, inicialDate.Month, 1);
                }

                // Month end: starting from day 1, AddMonths(1) gives the first day of the next
                // month, and subtracting its Day (1) steps back to the last day of the start
                // month, whatever its length.
                finalDate = inicialDate;
                finalDate = finalDate.AddMonths(1);
                finalDate = finalDate.AddDays(-1 * finalDate.Day);
            }

            // Hidden mode prints at once on the calling thread, with no dialog.
            if (isProcessHidden)
            {
                Print(inicialDate, finalDate, false);
            }
            else
            {
                DateRequestUI dateWin = new DateRequestUI(this, inicialDate, finalDate, false);

                // The spinner is shown before the thread starts, so Print can post progress into
                // its label. The date dialog is destroyed right away while the print continues.
                dateWin.Executed += delegate (DateTime InicialDate, DateTime FinalDate)
                {
                    ShowSopinWindow();
                    // true marks the call as running off the GTK thread, so Print posts its report
                    // and dialog work through Application.Invoke.
                    Thread thrd = new Thread(new ThreadStart(() => Print(InicialDate, FinalDate, true)));
                    thrd.Start();
                    dateWin.Destroy();
                    dateWin.Dispose();
                };

                dateWin.ShowAll();
            }
        }

        /// <summary>
        /// Reloads the current customer in the newly selected mode. The provider call follows the
        /// combo, and LoadInfo then switches the grid and currentViewMode. With no customer loaded
        /// nothing happens, and currentViewMode keeps the old mode until the next load.
        /// </summary>
        private void CmbVisualisationMode_Changed(object sender, EventArgs e)
        {
            try
            {
                if(ClientInfo != null)
                {
                    List<CheckingAccountCustomersBE> ClientCCList;

                    if(cmbVisualisationMode.Active == 0)
                    {
                         ClientCCList = _cAProvider.GetAllFromCustomer(ClientInfo.KeyId);
                    }
                    else
                    {
                         ClientCCList = _cAProvider.GetAllDetailedFromCustomer(ClientInfo.KeyId);
                    }

                    LoadInfo(ClientCCList);
                    // ShowAll makes a newly built grid visible.
                    this.ShowAll();
                }
            }
            catch (Exception ex)
            {
                // Any failure during the reload shows a generic translated error and is logged.
                // The previous grid stays on screen.
                MessageDG.ShowError(this, Language.Translate(10415), Language.Translate(20513));
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Lists the customers that have an account and opens the picker bound to
        /// EntryClientNumber. On OK, OnSerchClientOkClick reads that entry.
        /// </summary>
        protected void OnSearchClientButtonClicked(XDctrButtonWT sender)
        {
            List<Entity> CurrentCustomerList = new List<Entity>();

            try
            {
                // A failing query is logged and leaves the empty list, so the picker still opens,
                // with no entries.
                CurrentCustomerList = _cAProvider.GetAllCustomerWithCA();
            } catch (Exception ex)
            {
                Log.Write(ex);
            }

            // The else branch runs only when both GlobalCustomer and the provider's result are
            // null.
            if (GlobalVars.GlobalCustomer != null || CurrentCustomerList != null)
            {

                CustomerSelectUI CustomerSelectWindow = new CustomerSelectUI(EntryClientNumber, this, CurrentCustomerList);
                CustomerSelectWindow.OnOKClickEvent += new CustomerSelectUI.OKEventHandler(OnSerchClientOkClick);
                CustomerSelectWindow.ShowAll();
            }
            else
            {
                MessageDG.ShowInfo(this, Language.Translate(10415), Language.Translate(2055));
            }
        }

        protected void OnSerchClientOkClick(object sender, EventArgs args)
        {
            // Searches with whatever text the entry holds when OK fires. An unknown key clears the
            // name label.
            ClientInfo = SerchClientCA(EntryClientNumber.Text);
            if (ClientInfo != null)
            {
                lbClientName.Text = ClientInfo.Name;

                if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Name"))
                {
                    lbClientName.Text = new string('*', lbClientName.Text.Length);
                }
            }
            else
            {
                lbClientName.Text = "";
            }
        }

        /// <summary>
        /// A new movement needs a loaded customer. The dialog reports back through
        /// ApplyButtonClicked.
        /// </summary>
        protected void OnNewMovimentClicked(XDctrButtonWT sender)
        {
            if (ClientInfo != null)
            {
                ncam = new NewCheckingAccountMovementUI(this, ClientInfo);
                ncam.ApplyButtonClicked += new NewCheckingAccountMovementUI.ClickedEventHandler(OnNcamApplyButtonClicked);
                ncam.ShowAll();
            }
            else
            {
                MessageDG.ShowExclamation(this, Language.Translate(10415), Language.Translate(10422));
            }
        }

        protected void OnNcamApplyButtonClicked(object sender, EventArgs e, CheckingAccountCustomersBE NewLine)
        {
            // Persists the movement first, then rebuilds the grid and totals, and finally stores
            // the new balance on the customer.
            _cAProvider.Save(NewLine, true);
            // The Id shown is read back as max(id) after the save. It matches the saved row only
            // if no other insert happens in between.
            NewLine.Id = Convert.ToInt32(Db.CurrentDatabase.GetDataRow("select max(id) as NewID from CheckingAccountCustomers;")["NewID"]);
            // DocList is appended and then rebuilt as a whole, so RebuildExtractList re-sorts it
            // by date and recomputes every running balance, the new line included.
            DocList.Add(NewLine);
            LoadInfo(DocList);
            // LoadInfo has already updated the labels. This call recomputes the same totals from
            // the rebuilt DocList just before _Total is read.
            UpdateLabelsValues();
            // _Total is in the displayed currency, so it is converted to the base currency before
            // being saved as the entity balance. A positive value means credits exceed debits.
            ClientInfo.Balance = GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(_Total);
            new RalnoRa.Data.EntityProvider().UpdateEntityBalance(ClientInfo);
            DataOperationsManager.OnUpdate(ClientInfo);
        }

        protected void OnExitButtonClicked(XDctrButtonWT sender)
        {
            // The window is destroyed and disposed, so it cannot be shown again after Exit.
            this.Destroy();
            this.Dispose();
        }

        protected void OnEntryClientNumberKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Only the two key values tested here start a search, and only when the entry has
            // text. Any other key skips straight to refreshing the label.
            if ((int)args.Event.Key == 65421 || (int)args.Event.Key == 65293)
            {
                if ((o as Entry).Text.Length > 0)
                {
                    ClientInfo = SerchClientCA((o as Entry).Text);
                }            
            }

            // This runs on every key release, so the label follows ClientInfo, which may still be
            // the customer found before the current edit.
            if (ClientInfo != null)
            {
                lbClientName.Text = ClientInfo.Name;

                if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Name"))
                {
                    lbClientName.Text = new string('*', lbClientName.Text.Length);
                }
            }
            else
            {
                lbClientName.Text = "";
            }
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling each single quote. On
        /// MySQL, backslashes are doubled as well, because there they also act as escapes. A null
        /// value is returned unchanged. Example: a'b becomes a''b.
        /// </summary>
        static string EscapeSqlValue(string value)
        {
            if (value == null)
                return value;

            if (IniFile.DbType == DbTypes.MYSQL)
                value = value.Replace("\\", "\\\\");

            return value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the SQL for the report's movement table for ClientInfo between the two dates.
        /// Mode 0 lists each movement with a document identifier; mode 1 lists credits plus the
        /// document lines behind each movement. Placeholders are swapped for MySQL or SQLite date
        /// and concatenation syntax, and the dates are inlined as yyyy-MM-dd and compared through
        /// date().
        /// </summary>
        string GetCuponSqlQuery(DateTime InicialDate, DateTime FinalDate)
        {
            string ret = "";

            if (currentViewMode == 0)
            {
                // STARTDATE and ENDDATE are constant columns, so every returned row carries the
                // period.
                ret = "SELECT <<DATEFORMAT>> AS DATE, " +
                                                    "       CheckingAccountCustomers.DocNumber as NUMBER, " +
                                                    "       CheckingAccountCustomers.Description AS DESCRIPTION, " +
                                                    "       <<CONCAT>>, " +
                                                    "       CheckingAccountCustomers.Type AS TYPE, " +
                                                    "       CheckingAccountCustomers.Total AS TOTAL, " +
                                                    "       '" + InicialDate.ToString("yyyy-MM-dd") + "' AS STARTDATE, " +
                                                    "       '" + FinalDate.ToString("yyyy-MM-dd") + "' AS ENDDATE " +
                                                    "  FROM CheckingAccountCustomers " +
                                                    "  LEFT JOIN XConfigDocumentstypes ON XConfigDocumentstypes.Id = CheckingAccountCustomers.DocumentTypeId" +
                                                    " WHERE CheckingAccountCustomers.CustomerKeyId = '" + EscapeSqlValue(ClientInfo.KeyId) + "'" +
                                                    "       AND " +
                                                    "       date(CheckingAccountCustomers.RegisterDate) >= date('" + InicialDate.ToString("yyyy-MM-dd") + "')" +
                                                    "       AND" +
                                                    "       date(CheckingAccountCustomers.RegisterDate) <= date('" + FinalDate.ToString("yyyy-MM-dd") + "')" +
                                                    "ORDER BY CheckingAccountCustomers.Id;";

                // The else branch uses strftime and the || operator, which is SQLite syntax.
                if (IniFile.DbType == DbTypes.MYSQL)
                {
                    ret = ret.Replace("<<CONCAT>>", "Concat(ifnull(XConfigDocumentsTypes.KeyId,''), ' ', CheckingAccountCustomers.SerieId, '/', CheckingAccountCustomers.DocNumber) as DocumentIdentifier");
                    ret = ret.Replace("<<DATEFORMAT>>", "date_format(CheckingAccountCustomers.RegisterDate,'%Y-%m-%d')");
                }
                else
                {
                    ret = ret.Replace("<<CONCAT>>", "ifnull(XConfigDocumentsTypes.KeyId,'') || ' ' || CheckingAccountCustomers.SerieId || '/' || CheckingAccountCustomers.DocNumber as DocumentIdentiFier");
                    ret = ret.Replace("<<DATEFORMAT>>", "strftime('%Y-%m-%d',CheckingAccountCustomers.RegisterDate)");
                }
            }
            else
            {
             // The first SELECT turns each credit into one line with quantity and price 1 and an
             // identifier of serie/number. The second joins every movement to DocumentsBodys by
             // document type, serie and number and keeps rows whose CreationDate is not null.
             // UNION ALL keeps duplicates, and the combined result is ordered by Id.
             ret = @"Select
						CC.Id,
						CC.Type AS Type,
						<<DATEFORMAT1>> AS DATE,
						<<CONCAT>> AS ITEMKEYID,
						CC.Description AS ITEMDESCRIPTION,
						(1) AS QUANTITY,
						(1) AS RETAILPRICE,
						cc.Total AS TOTAL
					FROM CheckingAccountCustomers AS CC
					WHERE 
						CC.Type = 'C'
						AND 
						CC.CustomerKeyId = '" + EscapeSqlValue(ClientInfo.KeyId) + @"'
						AND
						date(RegisterDate) >= date('" + InicialDate.ToString("yyyy-MM-dd") + @"')
						AND
						date(RegisterDate) <= date('" + FinalDate.ToString("yyyy-MM-dd") + @"')
					UNION ALL
					SELECT 
						CC.Id,
						CC.Type AS Type,
						<<DATEFORMAT2>> AS DATE,
						db.ItemKeyId AS ITEMKEYID,
						db.ItemDescription AS ITEMDESCRIPTION,
						db.Quantity AS QUANTITY,
						db.RetailPrice AS RETAILPRICE,
						db.TotalAmount AS TOTAL
					FROM CheckingAccountCustomers AS CC
					LEFT JOIN DocumentsBodys AS db 
						   ON db.DocumentTypeId = CC.DocumentTypeId
						  AND db.SerieId = CC.SerieId
						  AND db.Number = CC.DocNumber
					WHERE
						CustomerKeyId = '" + EscapeSqlValue(ClientInfo.KeyId) + @"'
						AND
						CreationDate IS NOT NULL
						AND
						date(RegisterDate) >= date('" + InicialDate.ToString("yyyy-MM-dd") + @"')
						AND
						date(RegisterDate) <= date('" + FinalDate.ToString("yyyy-MM-dd") + @"')
					ORDER BY Id;";

                // DATEFORMAT2 dates document lines by their CreationDate, while the WHERE filters
                // of both parts use RegisterDate.
                if (IniFile.DbType == DbTypes.MYSQL)
                {
                    ret = ret.Replace("<<DATEFORMAT1>>", "date_format(CC.RegisterDate,'%Y-%m-%d')");
                    ret = ret.Replace("<<DATEFORMAT2>>", "date_format(DATE(db.CreationDate),'%Y-%m-%d')");
                    ret = ret.Replace("<<CONCAT>>", "CONCAT(CC.SerieId, '/', CC.DocNumber)");
                }
                else
                {
                    ret = ret.Replace("<<DATEFORMAT1>>", "strftime('%Y-%m-%d',CC.RegisterDate)");
                    ret = ret.Replace("<<DATEFORMAT2>>", "strftime('%Y-%m-%d',DATE(db.CreationDate))");
                    ret = ret.Replace("<<CONCAT>>", "(CC.SerieId || '/' || CC.DocNumber)");
                }
            }
            return ret;
        }

        /// <summary>
        /// Produces one statement per customer: either the loaded customer alone or each key in the
        /// start-to-end range. For each customer it reloads the movements for the period, queries
        /// the movement table and the period credit and debit sums, and then either saves a PDF
        /// under Reports or opens the print dialog.
        /// </summary>
        void Print(DateTime InicialDate, DateTime FinalDate, bool isInThread)
        {
            string[] clientsToPrint;
            bool isPrintingMultipleCustomers = false;

            try
            {
                // A range is used only when the end key compares strictly greater than the start
                // key under the comparer. An equal, smaller or blank end key prints ClientInfo
                // alone.
                if (!string.IsNullOrWhiteSpace(EntryFinalClientNumber.Text))
                {
                    var comparer = new AlphanumComparatorFast();

                    if (comparer.Compare(EntryFinalClientNumber.Text, EntryClientNumber.Text) > 0)
                    {
                        var _clients = _cAProvider.GetAllCustomerWithCA();

                        isPrintingMultipleCustomers = true;

                        // Keys from start to end inclusive are kept, in the order the provider
                        // returned the customers.
                        clientsToPrint = _clients.
                            Where(o => comparer.Compare(o.KeyId, EntryClientNumber.Text) >= 0 && comparer.Compare(o.KeyId, EntryFinalClientNumber.Text) <= 0).
                            Select(o => o.KeyId).
                            ToArray();
                    }
                    else
                    {
                        clientsToPrint = new string[] { ClientInfo.KeyId };
                    }
                }
                else
                {
                    clientsToPrint = new string[] { ClientInfo.KeyId };
                }
            }
            catch (Exception)
            {
                // Any failure while building the range falls back to the single loaded customer.
                clientsToPrint = new string[] { ClientInfo.KeyId };
            }


            for (int i = 0; i < clientsToPrint.Length; i++)
            {
                // Progress text goes through Application.Invoke because this loop may run on the
                // worker thread started by OnPrintButtonClicked. The label exists only if the
                // waiting window was shown.
                if (spinWinLabel != null)
                {
                    var lbText = Language.Translate(43977, new string[] { clientsToPrint[i], (i + 1).ToString(), clientsToPrint.Length.ToString() });

                    Application.Invoke((a, b) =>
                    {
                        spinWinLabel.Text = lbText;
                    });
                }

                string filename;

                // The out argument overwrites the field ClientInfo. GetCuponSqlQuery below reads
                // ClientInfo, so this assignment must come first for the query to target this
                // iteration's customer. A customer with no movements yields null and is skipped.
                List<CheckingAccountCustomersBE> ClientCCList = GetCustomerCCList(clientsToPrint[i], currentViewMode, out ClientInfo, InicialDate, FinalDate);

                if (ClientCCList != null && ClientInfo != null && ClientCCList.Count > 0)
                {
                    string sqlquery = GetCuponSqlQuery(InicialDate, FinalDate);
                    DataTable tableCupon = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(sqlquery);

                    // Every row receives the license company fields from SolroMex, the same values
                    // passed in ReportVars.
                    foreach (var _client in ClientCCList)
                    {
                        _client.LicenseCompanyName = SolroMex.ClientComercialName;
                        _client.LicenseAdress = SolroMex.ClientAddress;
                        _client.LicensePostalCode = SolroMex.ClientPostalCode;
                        _client.LicenseCity = SolroMex.ClientCity;
                        _client.LicenseCountry = SolroMex.ClientCountry;
                        _client.LicenseVat = SolroMex.ClientVat;
                    }

                    // Hidden and range prints save files named by customer key and today's date,
                    // deleting any existing file with that name first. A single visible print uses
                    // the fixed name CC_MANUAL.
                    if (isProcessHidden || isPrintingMultipleCustomers)
                    {
                        if (!Directory.Exists("Reports"))
                        {
                            Directory.CreateDirectory("Reports");
                            File.SetAttributes("Reports", FileAttributes.Directory);
                        }

                        filename = "Reports" + System.IO.Path.DirectorySeparatorChar + "Extrato-Cliente-N-" + ClientInfo.KeyId + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".pdf";

                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                    }
                    else
                    {
                        filename = "CC_MANUAL";
                    }

                    string reportPath;

                    // The report template follows currentViewMode, like the query built above.
                    if (currentViewMode == 0)
                    {
                        reportPath = Constant.PathReportA4("EXTRATO.xdr") + "EXTRATO.xdr";
                    }
                    else
                    {
                        reportPath = Constant.PathReportA4("EXTRATO_DETAILED.xdr") + "EXTRATO_DETAILED.xdr";
                    }

                    var ccReport = new ReportBE
                    {
                        Id = 0,
                        Name = filename,
                        Parameters = "SQL",
                        ReportURI = reportPath,
                        TerminalId = IniFile.Terminal,
                        Visible = true
                    };


                    decimal TotalCredit;
                    decimal TotalDebit;
                    decimal Balance;

                    TotalCredit = 0.00M;
                    TotalDebit = 0.00M;
                    Balance = 0.00M;

                    // Each Total is rounded to 2 decimals before summing, and ifnull turns an
                    // empty match into 0.00. Credits and debits are queried separately over the
                    // same period and customer.
                    DataTable sumTotalCredit = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(" SELECT ifnull( sum( Round(Total,2) ),0.00)" +
                                                                                         "    FROM CheckingAccountCustomers " +
                                                                                         "   WHERE Type = 'C' " +
                                                                                         "         AND " +
                                                                                         "         CustomerKeyId = '" + EscapeSqlValue(ClientInfo.KeyId) + "' " +
                                                                                         "         AND " +
                                                                                         "         DATE(RegisterDate) >= DATE('" + InicialDate.ToString("yyyy-MM-dd") + "')" +
                                                                                         "         AND " +
                                                                                         "         DATE(RegisterDate) <= DATE('" + FinalDate.ToString("yyyy-MM-dd") + "')");

                    DataTable sumTotalDebit = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(" SELECT ifnull(sum( Round(Total,2) ),0.00) " +
                                                                                              "    FROM CheckingAccountCustomers " +
                                                                                              "   WHERE Type = 'D' " +
                                                                                              "         AND " +
                                                                                              "         CustomerKeyId = '" + EscapeSqlValue(ClientInfo.KeyId) + "' " +
                                                                                              "         AND " +
                                                                                              "         DATE(RegisterDate) >= DATE('" + InicialDate.ToString("yyyy-MM-dd") + "') " +
                                                                                              "         AND " +
                                                                                              "         DATE(Registerdate) <= DATE('" + FinalDate.ToString("yyyy-MM-dd") + "')");
                    // StringToDecimal reads the first cell. A null table or a table with no rows
                    // leaves the sum at 0.
                    if (sumTotalCredit != null)
                        if (sumTotalCredit.Rows.Count > 0)
                        {
                            TotalCredit = StringUtils.StringToDecimal(sumTotalCredit.Rows[0][0]);
                        }
                    if (sumTotalDebit != null)
                        if (sumTotalDebit.Rows.Count > 0)
                        {
                            TotalDebit = StringUtils.StringToDecimal(sumTotalDebit.Rows[0][0]);
                        }

                    // The report balance is the stored entity balance, not a figure derived from
                    // the period sums.
                    Balance = ClientInfo.Balance;

                    var repEstracto = new ReportPrintUI.DinamicReport
                    {
                        DokName = "Extracto",
                        A4Rep = ccReport,
                        ReportVars = new Dictionary<string, string>()
                        {
                            { "KEYID1", ClientInfo.KeyId},
                            { "ReportStartDate", InicialDate.ToString("yyyy-MM-dd") },
                            { "ReportEndDate", FinalDate.ToString("yyyy-MM-dd") },
                            { "TotalCredit",  TotalCredit.ToString() },
                            { "TotalDebit",  TotalDebit.ToString() },
                            { "Balance",  Balance.ToString() },
                            { "LicenseCompanyName", SolroMex.ClientComercialName},
                            { "LicenseAdress", SolroMex.ClientAddress},
                            { "LicensePostalCode", SolroMex.ClientPostalCode},
                            { "LicenseCity", SolroMex.ClientCity},
                            { "LicenseCountry", SolroMex.ClientCountry},
                            { "LicenseVat", SolroMex.ClientVat},
                            { "Name", ClientInfo.Name},
                            { "Address",ClientInfo.Address},
                            { "PostalCode",ClientInfo.PostalCode},
                            { "City", ClientInfo.City },
                            { "Country", ClientInfo.Country },
                            { "ViewMode", currentViewMode.ToString() },
                        },
                        DataTable2 = Collections.ToDataTable(ClientCCList),
                        DataTable = tableCupon,
                        GenericObj = ClientInfo
                    };

                    // The numeric columns are dropped and their String counterparts are renamed to
                    // the numeric names, so the report finds preformatted text under MovementDebt
                    // and the other names. The removal must come first, because DataTable rejects
                    // renaming a column to a name another column still holds.
                    repEstracto.DataTable2.Columns.Remove("MovementDebt");
                    repEstracto.DataTable2.Columns.Remove("MovementCredit");
                    repEstracto.DataTable2.Columns.Remove("BalanceDebt");
                    repEstracto.DataTable2.Columns.Remove("BalanceCredit");
                    repEstracto.DataTable2.Columns.Remove("TotalMovementDebt");
                    repEstracto.DataTable2.Columns.Remove("TotalMovementCredit");
                    repEstracto.DataTable2.Columns.Remove("TotalBalanceCredit");
                    repEstracto.DataTable2.Columns.Remove("TotalBalanceDebt");

                    repEstracto.DataTable2.Columns["MovementDebtString"].ColumnName = "MovementDebt";
                    repEstracto.DataTable2.Columns["MovementCreditString"].ColumnName = "MovementCredit";
                    repEstracto.DataTable2.Columns["BalanceDebtString"].ColumnName = "BalanceDebt";
                    repEstracto.DataTable2.Columns["BalanceCreditString"].ColumnName = "BalanceCredit";
                    repEstracto.DataTable2.Columns["TotalMovementDebtString"].ColumnName = "TotalMovementDebt";
                    repEstracto.DataTable2.Columns["TotalMovementCreditString"].ColumnName = "TotalMovementCredit";
                    repEstracto.DataTable2.Columns["TotalBalanceCreditString"].ColumnName = "TotalBalanceCredit";
                    repEstracto.DataTable2.Columns["TotalBalanceDebtString"].ColumnName = "TotalBalanceDebt";

                    //Print
                    if (isPrintingMultipleCustomers == true)
                    {
                        // Para nao atropelar os objetos a serem gerados
                        Thread.Sleep(1000);
                    }

                    // On the worker thread, the save or the dialog is posted to the GTK main
                    // thread; otherwise it runs directly. The PDF call's second argument is true
                    // only for a single customer.
                    if (isInThread)
                    {
                        Application.Invoke(delegate
                        {
                            if (isProcessHidden || isPrintingMultipleCustomers)
                            {
                                ReportPrintUI.SavePDFAs(filename, repEstracto, !isPrintingMultipleCustomers, false, true);
                            }
                            else
                            {
                                var repPrintDialog = new ReportPrintUI(this, repEstracto, true, true, true);
                                repPrintDialog.ShowAll();
                            }
                        });
                    }
                    else
                    {
                        if (isProcessHidden || isPrintingMultipleCustomers)
                        {
                            ReportPrintUI.SavePDFAs(filename, repEstracto, !isPrintingMultipleCustomers, false, true);
                        }
                        else
                        {
                            var repPrintDialog = new ReportPrintUI(this, repEstracto, true, true, true);
                            repPrintDialog.ShowAll();
                        }
                    }
                }
            }

            //Close waiting window
            if (spinWin != null)
            {
                // The waiting window is closed on the main thread once every customer has been
                // handled.
                Application.Invoke(delegate
                {
                    spinWin.Destroy();
                    spinWin.Dispose();
                });
            }
        }

        /// <summary>
        /// Creates the modal waiting window, a spinner animation above a centred label, and stores
        /// the window and label in fields that Print uses for progress and closing. Each call
        /// builds a new window and replaces the stored references.
        /// </summary>
        private void ShowSopinWindow()
        {
            spinWin = new Window(Gtk.WindowType.Toplevel);
            spinWin.SetSizeRequest(300, 200);
            spinWin.Decorated = false;
            spinWin.TransientFor = this;
            spinWin.TypeHint = Gdk.WindowTypeHint.Dialog;
            spinWin.WindowPosition = WindowPosition.CenterAlways;
            spinWin.Modal = true;
            var ffix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(ffix, 300, 200);
            spinWin.Add(ffix);
            var spinner = new Gtk.Image();
            spinner.SetSizeRequest(300, 100);
            ffix.Put(spinner, 0, 0);
            spinner.PixbufAnimation = new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif");
            spinWinLabel = new Label();
            spinWinLabel.Justify = Justification.Center;
            SkinUtilsUI.Font.SetLabelFont(spinWinLabel);
            spinWinLabel.SetSizeRequest(300, 100);
            ffix.Put(spinWinLabel, 0, 100);
            spinWin.ShowAll();
        }

        /// <summary>
        /// Loads the account for one customer key in the current mode, fills the grid and totals,
        /// and returns the matching entity, or null when nothing is found.
        /// </summary>
        Entity SerchClientCA(string ClientNumber, bool showMessages = true)
        {
            List<CheckingAccountCustomersBE> ClientCCList;
            if(currentViewMode == 0)
            {
                // The provider receives the trimmed key, but the entity lookups below compare the
                // key exactly as passed.
                ClientCCList = _cAProvider.GetAllFromCustomer(ClientNumber.Trim());
            }
            else
            {
                ClientCCList = _cAProvider.GetAllDetailedFromCustomer(ClientNumber.Trim());
            }

            if (ClientCCList != null)
            {
                if (ClientCCList.Count > 0)
                {
                    // LoadInfo rebuilds the balances, fills the grid and labels, and sets the name
                    // label from the first row.
                    LoadInfo(ClientCCList);
                    // SingleOrDefault returns null for an unknown key and throws if two entities
                    // share the key.
                    return GlobalVars.GlobalListEntity.SingleOrDefault(x => x.KeyId == ClientNumber);
                }
                else
                {
                    // An empty list clears the grid and totals but still returns the entity, so a
                    // customer without movements can be selected and given a first movement.
                    DocList = ClientCCList;
                    UpdateLabelsValues();
                    LoadVisualList();
                    return GlobalVars.GlobalListEntity.SingleOrDefault(x => x.KeyId == ClientNumber);
                }
            }
            else
            {
                // Only a null provider result shows the not-found message, and showMessages set to
                // false suppresses it.
                if(showMessages)
                    MessageDG.ShowExclamation(this, "Cliente", Language.Translate(10423));
            }
            return null;
        }

        /// <summary>
        /// Loads one customer's rows for the period. customer is set only when rows exist;
        /// otherwise both customer and the return value are null.
        /// </summary>
        static List<CheckingAccountCustomersBE> GetCustomerCCList(string ClientNumber, int viewMode, out Entity customer, DateTime initialDate, DateTime finalDate)
        {
            List<CheckingAccountCustomersBE> ClientCCList = GetCustomerCCList(ClientNumber.Trim(), viewMode, initialDate, finalDate);
            if (ClientCCList != null && ClientCCList.Count > 0)
            {
                customer = GlobalVars.GlobalListEntity.SingleOrDefault(x => x.KeyId == ClientNumber);
            }
            else
            {
                customer = null;
            }
            return ClientCCList;
        }

        /// <summary>
        /// Static loader: viewMode 1 uses the detailed provider call, and any other value the
        /// summary call. A new provider is created on each call, so it works without a window
        /// instance. A null or empty result becomes null; otherwise RebuildExtractList rebuilds the
        /// rows and cuts them to the period.
        /// </summary>
        static List<CheckingAccountCustomersBE> GetCustomerCCList(string ClientNumber, int viewMode = 0, DateTime initialDate = default(DateTime), DateTime finalDate = default(DateTime))
        {
            List<CheckingAccountCustomersBE> ClientCCList = new List<CheckingAccountCustomersBE>();

            if (viewMode == 1)
            {
                ClientCCList = new CheckingAccountCustomerProvider().GetAllDetailedFromCustomer(ClientNumber.Trim());
            }
            else
            {
                ClientCCList = new CheckingAccountCustomerProvider().GetAllFromCustomer(ClientNumber.Trim());
            }


            if (ClientCCList != null && ClientCCList.Count > 0)
            {
                ClientCCList = RebuildExtractList(ClientCCList, initialDate, finalDate);
            }
            else
            {
                ClientCCList = null;
            }
            return ClientCCList;
        }

        /// <summary>
        /// Sorts the movements, computes running balances, period totals and an optional
        /// carried-forward row, then cuts the list to the period when both dates are given. Rows
        /// are changed in place, and a new list is returned.
        /// </summary>
        static List<CheckingAccountCustomersBE> RebuildExtractList(List<CheckingAccountCustomersBE> clientCCList, DateTime inicialDate = default(DateTime), DateTime finalDate = default(DateTime))
        {
            if (clientCCList.Count <= 0) // Lista vazia
            {
                return new List<CheckingAccountCustomersBE>();
            }

            decimal balanceDebt = 0.0M;
            decimal balanceCredit = 0.0M;
            decimal totalMovementCredit = 0.0M;
            decimal totalMovementDebt = 0.0M;

            // These sort keys fix the order in which balances accumulate. Rows with the same date
            // fall back to document number, then serie, then document type.
            clientCCList = clientCCList
                .OrderBy(o => o.RegisterDate)
                .ThenBy(o => o.DocNumber)
                .ThenBy(o => o.SerieId)
                .ThenBy(o => o.DocumentTypeId)
                .ToList();

            // balanceDebt and balanceCredit start at 0 and always move by opposite amounts, so
            // each is the negative of the other. Example: a debit of 100 gives debt 100 and row
            // BalanceDebt 100; a credit of 30 gives debt 70 and BalanceDebt 70; a further credit
            // of 100 gives debt -30 and credit 30, so that row gets BalanceCredit 30. Rows of any
            // other Type only add the current balances.
            foreach (CheckingAccountCustomersBE cc in clientCCList)
            {
                if (cc.Type.Equals("C")) //Credito
                {
                    // Movements before inicialDate or after finalDate still move the running
                    // balance, but are left out of the period totals. A default date leaves that
                    // end of the period open.
                    if ((finalDate == default(DateTime) || cc.RegisterDate <= finalDate) && cc.RegisterDate >= inicialDate)
                    {
                        totalMovementCredit += cc.Total;
                    }

                    // The movement amount is stored rounded to 4 decimals, with midpoints rounded
                    // away from zero. The balances use the unrounded Total.
                    cc.MovementCredit = Math.Round(cc.Total, 4, MidpointRounding.AwayFromZero);
                    balanceDebt -= cc.Total;
                    balanceCredit += cc.Total;
                    // Only the positive side is written for each row. The checks below reset a
                    // negative value on either side to zero, including a value the row already
                    // held.
                    if (balanceDebt > 0.0M)
                    {
                        cc.BalanceDebt = balanceDebt;
                    }
                    else
                    {
                        cc.BalanceCredit = balanceCredit;
                    }
                    if (cc.BalanceCredit < 0)
                    {
                        cc.BalanceCredit = 0.0M;
                    }
                    if (cc.BalanceDebt < 0)
                    {
                        cc.BalanceDebt = 0.0M;
                    }
                }
                else if (cc.Type.Equals("D")) //Debito
                {
                    if ((finalDate == default(DateTime) || cc.RegisterDate <= finalDate) && cc.RegisterDate >= inicialDate)
                    {
                        totalMovementDebt += cc.Total;
                    }

                    cc.MovementDebt = Math.Round(cc.Total, 4, MidpointRounding.AwayFromZero);
                    balanceDebt += cc.Total;
                    balanceCredit -= cc.Total;
                    if (balanceDebt > 0.0M)
                    {
                        cc.BalanceDebt = balanceDebt;
                    }
                    else
                    {
                        cc.BalanceCredit = balanceCredit;
                    }
                    if (cc.BalanceCredit < 0)
                    {
                        cc.BalanceCredit = 0.0M;
                    }
                    if (cc.BalanceDebt < 0)
                    {
                        cc.BalanceDebt = 0.0M;
                    }
                }

                // These add to the row's existing TotalBalance values rather than replacing them.
                cc.TotalBalanceCredit += balanceCredit;
                cc.TotalBalanceDebt += balanceDebt;
            }

            //Calcular Acumulado
            CheckingAccountCustomersBE accumulated = null;
            if (clientCCList != null)
            {
                // Carried-forward row: over the rows dated before inicialDate, the balances come
                // from the last such row and the movement and total fields are summed. With a
                // default inicialDate no row qualifies, and the seed object is returned unchanged.
                accumulated = clientCCList.Where(x => x.RegisterDate < inicialDate)
                                            .Aggregate(new CheckingAccountCustomersBE(),
                                            (CheckingAccountCustomersBE accumulator, CheckingAccountCustomersBE it) => new CheckingAccountCustomersBE
                                            {
                                                BalanceCredit = it.BalanceCredit,
                                                BalanceDebt = it.BalanceDebt,

                                                TotalBalanceCredit = accumulator.TotalBalanceCredit + it.TotalBalanceCredit,
                                                TotalBalanceDebt = accumulator.TotalBalanceDebt + it.TotalBalanceDebt,
                                                //Creditos
                                                MovementCredit = accumulator.MovementCredit + it.MovementCredit,
                                                MovementDebt = accumulator.MovementDebt + it.MovementDebt,

                                                TotalMovementCredit = accumulator.TotalMovementCredit + it.TotalMovementCredit,
                                                TotalMovementDebt = accumulator.TotalMovementDebt + it.TotalMovementDebt
                                            });
            }

            // The period cut applies only when both dates are set. LoadInfo passes neither, so the
            // grid shows the full history.
            if (inicialDate > default(DateTime) && finalDate > default(DateTime))
            {
                clientCCList = clientCCList.Where(x => x.RegisterDate >= inicialDate
                        && x.RegisterDate <= finalDate).ToList();
            }

            //Mostrar Acumulado na primeira linha
            if (accumulated != null && (accumulated.BalanceCredit > 0.0M || accumulated.BalanceDebt > 0.0M))
            {
                // The carried-forward row is added only when its balance is positive. It gets a
                // translated description and is placed first, ahead of the period rows.
                accumulated.Description = Language.Translate(34302);

                clientCCList.Insert(0, accumulated);
            }

            if (clientCCList.Count > 0)
            {
                // The last row receives the period movement totals from the loop. If the
                // carried-forward row is the only row left, it receives them.
                clientCCList[clientCCList.Count - 1].TotalMovementDebt = totalMovementDebt;
                clientCCList[clientCCList.Count - 1].TotalMovementCredit = totalMovementCredit;

                // Negative running totals on the last row are shown as zero.
                if (clientCCList[clientCCList.Count - 1].TotalBalanceDebt < 0M)
                    clientCCList[clientCCList.Count - 1].TotalBalanceDebt = 0;

                if (clientCCList[clientCCList.Count - 1].TotalBalanceCredit < 0M)
                    clientCCList[clientCCList.Count - 1].TotalBalanceCredit = 0;
            }

            return clientCCList;
        }

        /// <summary>
        /// Replaces DocList with the rebuilt full history and sets the name label from the first
        /// row, masked when names are sensitive, then refreshes the grid and totals. An empty input
        /// clears DocList instead.
        /// </summary>
        void LoadInfo(List<CheckingAccountCustomersBE> ClientCCList)
        {
            if (ClientCCList.Count > 0)
            {
                DocList = RebuildExtractList(ClientCCList);

                // After the rebuild, index 0 holds the earliest movement, and its CustomerName
                // fills the label.
                lbClientName.Text = DocList[0].CustomerName;
                if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Name"))
                {
                    lbClientName.Text = new string('*', lbClientName.Text.Length);
                }
            }
            else
            {
                DocList = new List<CheckingAccountCustomersBE>();
            }
            LoadVisualList();
            UpdateLabelsValues();
        }

        /// <summary>
        /// Rebuilds the grid only when the combo mode differs from currentViewMode: the tab content
        /// is removed and a new grid with that mode's columns replaces it, with RowActivated
        /// attached again. Otherwise the existing grid simply receives the new DocList.
        /// </summary>
        void LoadVisualList()
        {
            if (currentViewMode != cmbVisualisationMode.Active)
            {
                currentViewMode = cmbVisualisationMode.Active;

                CurrentAcountNB.RemoveTabContent(0);

                if (currentViewMode == 0)
                {
                    ClientMovimentList = new DataGridList<CheckingAccountCustomersBE>(DocList, _listColumns);
                    ClientMovimentList.SetSortableAndReordenable(true, true);
                    ClientMovimentList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
                    ClientMovimentList.RowActivated += ClientMovimentList_RowActivated;
                    CurrentAcountNB.Tabs[0].TabContent = ClientMovimentList;
                    CurrentAcountNB.CurrentTab = 0;
                }
                else
                {
                    ClientMovimentList = new DataGridList<CheckingAccountCustomersBE>(DocList, _listColumns2);
                    ClientMovimentList.SetSortableAndReordenable(true, true);
                    ClientMovimentList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
                    ClientMovimentList.RowActivated += ClientMovimentList_RowActivated;
                    CurrentAcountNB.Tabs[0].TabContent = ClientMovimentList;
                    CurrentAcountNB.CurrentTab = 0;
                }
            }
            else
            {
                ClientMovimentList.ModifyList(DocList);
            }
        }

        /// <summary>
        /// Recomputes the totals from DocList. Rows of Type C add to credit and every other row
        /// adds to debit; each value is converted with its CurrencyRate and rounded to 2 decimals
        /// first. Example, if the conversion leaves values unchanged: a credit of 50.005 rounds to
        /// 50.01, and against a debit of 20 gives a total of 30.01.
        /// </summary>
        void UpdateLabelsValues()
        {
            _TotalCredit = 0.00M;
            _TotalDebit = 0.00M;
            _Total = 0.00M;

            for (int i = 0; i < DocList.Count; i++)
            {
                if (DocList[i].Type == "C")
                {
                    _TotalCredit += Math.Round(Function.GetActualConvertionValue(DocList[i].Total, DocList[i].CurrencyRate), 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    _TotalDebit += Math.Round(Function.GetActualConvertionValue(DocList[i].Total, DocList[i].CurrencyRate), 2, MidpointRounding.AwayFromZero);
                }
            }

            _Total = _TotalCredit - _TotalDebit;

            // SymbolPosition 1 puts the currency symbol after the amount; any other value puts it
            // before.
            if (GlobalVars.GlobalActualCurrency.SymbolPosition == 1)
            {
                lbTotalCredit.Text = Language.Translate(10424) + "\n" + _TotalCredit.ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                lbTotalDebit.Text = Language.Translate(10425) + "\n" + _TotalDebit.ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                lbTotal.Text = Language.Translate(10752) + "\n" + _Total.ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
                entrySaldo.Text = _Total.ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
            }
            else
            {
                lbTotalCredit.Text = Language.Translate(10424) + "\n" + GlobalVars.GlobalActualCurrency.Symbol + _TotalCredit.ToString("0.00");
                lbTotalDebit.Text = Language.Translate(10425) + "\n" + GlobalVars.GlobalActualCurrency.Symbol + _TotalDebit.ToString("0.00");
                lbTotal.Text = Language.Translate(10752) + "\n" + GlobalVars.GlobalActualCurrency.Symbol + _Total.ToString("0.00");
                entrySaldo.Text = GlobalVars.GlobalActualCurrency.Symbol + _Total.ToString("0.00");
            }

            // When Balance is marked sensitive, the labels are replaced by asterisks of the same
            // length and the balance entry is hidden.
            if (RalnoRa.Framework.SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Balance"))
            {
                lbTotalCredit.Text = new string('*', lbTotalCredit.Text.Length);
                lbTotalDebit.Text = new string('*', lbTotalDebit.Text.Length);
                lbTotal.Text = new string('*', lbTotal.Text.Length);
                entrySaldo.Visibility = false;
            }

            // The colour follows the sign of _Total: one colour for a credit balance, black for
            // zero, and another for a debit balance.
            if (_Total > 0.00M)
            {
                lbTotal.ModifyFg(StateType.Normal, new Gdk.Color(10, 10, 250));
                entrySaldo.ModifyText(StateType.Insensitive, new Gdk.Color(10, 10, 250));
            }
            else
            {
                if (_Total == 0.00M)
                {
                    lbTotal.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
                    entrySaldo.ModifyText(StateType.Insensitive, new Gdk.Color(0, 0, 0));
                }
                else
                {
                    lbTotal.ModifyFg(StateType.Normal, new Gdk.Color(250, 10, 10));
                    entrySaldo.ModifyText(StateType.Insensitive, new Gdk.Color(250, 10, 10));
                }
            }
        }

        /// <summary>
        /// Prints the selected movement together with the customer's VAT number and the current
        /// employee's name. Printing failures are logged, not shown.
        /// </summary>
        void PrinteSelectedDoc()
        {
            try
            {
                CheckingAccountCustomersBE myItem = ClientMovimentList.GetSelectedDocument();
                string customerTaxId = string.Empty, user = string.Empty;
                try
                {
                    // Single throws unless exactly one match exists. The inner catch then keeps
                    // whatever was found before the failure and leaves the rest empty, and
                    // printing goes ahead.
                    customerTaxId = GlobalVars.GlobalListEntity.Single(x => x.KeyId == myItem.CustomerKeyId).Vat;
                    user = GlobalVars.GlobalListEmployee.Single(z => z.Id == GlobalVars.GlobalEmployeeNumber).Name;
                }
                catch (Exception) { }
                XCPrintSystem.PrintCheckingAccount(IniFile.Terminal, myItem, customerTaxId, user);
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Looks up the customer by key in the global list and delegates to the Entity overload. An
        /// unknown key throws with a translated message.
        /// </summary>
        public static void PrintExtract(DateTime InicialDate, DateTime FinalDate, string customerKeyId, bool isInThread, bool openFile, string pdfFilePath = "", bool processHidden = true)
        {
            Entity customer = GlobalVars.GlobalListEntity.SingleOrDefault(x => x.KeyId == customerKeyId);
            if (customer == null)
            {
                throw new Exception(Language.Translate(42430));
            }
            PrintExtract(InicialDate, FinalDate, customer, isInThread, openFile, pdfFilePath, processHidden);
        }

        /// <summary>
        /// Prints a statement without a window, always in summary mode and with period rows only.
        /// The PDF is saved to pdfFilePath or to the default name under Reports, or a print dialog
        /// opens when processHidden is false. Throws when the customer has no movements at all or
        /// none in the period.
        /// </summary>
        public static void PrintExtract(DateTime InicialDate, DateTime FinalDate, Entity customer, bool isInThread, bool openFile, string pdfFilePath = "", bool processHidden = true)
        {
            string KeyId = customer.KeyId;
            int viewMode = 0;

            List<CheckingAccountCustomersBE> ClientCCList = GetCustomerCCList(KeyId, viewMode, InicialDate, FinalDate);
            if (ClientCCList != null)
            {
                // Filters a list that was already cut to the period. This drops the
                // carried-forward row, whose RegisterDate is default.
                ClientCCList = ClientCCList.Where(x => x.RegisterDate >= InicialDate && x.RegisterDate <= FinalDate).ToList();
            }

            // A null list, meaning no movements at all, gets the first message; a list left empty
            // by the period filter gets the second.
            if (ClientCCList == null)
            {
                throw new Exception(Language.Translate(43978) + " " + customer.KeyId);
            }
            if (ClientCCList.Count <= 0)
            {
                throw new Exception(Language.Translate(43979, new string[] { (customer.KeyId) }));
            }
            //Get sql query to print the table
            string sqlquery = "";

            // Same movement query as mode 0 of GetCuponSqlQuery, but built for the customer passed
            // in rather than ClientInfo.
            if (IniFile.DbType == DbTypes.MYSQL)
                sqlquery = "SELECT date_format(CheckingAccountCustomers.RegisterDate,'%Y-%m-%d') AS DATE, " +
                                                   "       CheckingAccountCustomers.DocNumber as NUMBER, " +
                                                   "       CheckingAccountCustomers.Description AS DESCRIPTION, " +
                                                   "       Concat(ifnull(XConfigDocumentsTypes.KeyId,''), ' ', CheckingAccountCustomers.SerieId, '/', CheckingAccountCustomers.DocNumber) as DocumentIdentifier, " +
                                                   "       CheckingAccountCustomers.Type AS TYPE, " +
                                                   "       CheckingAccountCustomers.Total AS TOTAL, " +
                                                   "       '" + InicialDate.ToString("yyyy-MM-dd") + "' AS STARTDATE, " +
                                                   "       '" + FinalDate.ToString("yyyy-MM-dd") + "' AS ENDDATE " +
                                                   "  FROM CheckingAccountCustomers " +
                                                   "  LEFT JOIN XConfigDocumentstypes ON XConfigDocumentstypes.Id = CheckingAccountCustomers.DocumentTypeId " +
                                                   " WHERE CheckingAccountCustomers.CustomerKeyId = '" + EscapeSqlValue(customer.KeyId) + "'" +
                                                   "       AND " +
                                                   "       date(CheckingAccountCustomers.RegisterDate) >= date('" + InicialDate.ToString("yyyy-MM-dd") + "')" +
                                                   "       AND" +
                                                   "       date(CheckingAccountCustomers.RegisterDate) <= date('" + FinalDate.ToString("yyyy-MM-dd") + "')" +
                                                   "ORDER BY CheckingAccountCustomers.Id;";
            else
            {

                sqlquery = "SELECT strftime('%Y-%m-%d',CheckingAccountCustomers.RegisterDate) AS DATE, " +
                                                   "       CheckingAccountCustomers.DocNumber as NUMBER, " +
                                                   "       CheckingAccountCustomers.Description AS DESCRIPTION, " +
                                                   "       ifnull(XConfigDocumentsTypes.KeyId,'') || ' ' || CheckingAccountCustomers.SerieId || '/' || CheckingAccountCustomers.DocNumber as DocumentIdentiFier, " +
                                                   "       CheckingAccountCustomers.Type AS TYPE, " +
                                                   "       CheckingAccountCustomers.Total AS TOTAL, " +
                                                   "       '" + InicialDate.ToString("yyyy-MM-dd") + "' AS STARTDATE, " +
                                                   "       '" + FinalDate.ToString("yyyy-MM-dd") + "' AS ENDDATE " +
                                                   "  FROM CheckingAccountCustomers " +
                                                   "  LEFT JOIN XConfigDocumentstypes ON XConfigDocumentstypes.Id = CheckingAccountCustomers.DocumentTypeId " +
                                                   " WHERE CheckingAccountCustomers.CustomerKeyId = '" + EscapeSqlValue(customer.KeyId) + "'" +
                                                   "       AND " +
                                                   "       date(CheckingAccountCustomers.RegisterDate) >= date('" + InicialDate.ToString("yyyy-MM-dd") + "')" +
                                                   "       AND" +
                                                   "       date(CheckingAccountCustomers.RegisterDate) <= date('" + FinalDate.ToString("yyyy-MM-dd") + "')" +
                                                   "ORDER BY CheckingAccountCustomers.Id;";
            }

            DataTable tableCupon = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(sqlquery);

            // configure license data
            foreach (var _client in ClientCCList)
            {
                _client.LicenseCompanyName = SolroMex.ClientComercialName;
                _client.LicenseAdress = SolroMex.ClientAddress;
                _client.LicensePostalCode = SolroMex.ClientPostalCode;
                _client.LicenseCity = SolroMex.ClientCity;
                _client.LicenseCountry = SolroMex.ClientCountry;
                _client.LicenseVat = SolroMex.ClientVat;
            }

            // Reports is created relative to the current working directory.
            if (!Directory.Exists("Reports"))
            {
                Directory.CreateDirectory("Reports");
                File.SetAttributes("Reports", FileAttributes.Directory);
            }

            string filename;

            if (string.IsNullOrEmpty(pdfFilePath))
            {
                filename = "Reports" + System.IO.Path.DirectorySeparatorChar + "Extrato-Cliente-N-" + customer.KeyId + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".pdf";
            }
            else
            {
                filename = pdfFilePath;
            }

            // Any existing file with the target name is deleted before the report is produced.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            var ccReport = new ReportBE
            {
                Id = 0,
                Name = filename,
                Parameters = "SQL",
                ReportURI = Constant.PathReportA4("EXTRATO.xdr") + "EXTRATO.xdr",
                TerminalId = IniFile.Terminal,
                Visible = true
            };

            decimal TotalCredit;
            decimal TotalDebit;
            decimal Balance;

            TotalCredit = 0.00M;
            TotalDebit = 0.00M;
            Balance = 0.00M;

            DataTable sumTotalCredit = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(" SELECT ifnull( sum( Round(Total,2) ),0.00)" +
                                                                                     "    FROM CheckingAccountCustomers " +
                                                                                     "   WHERE Type = 'C' " +
                                                                                     "         AND " +
                                                                                     "         CustomerKeyId = '" + EscapeSqlValue(customer.KeyId) + "' " +
                                                                                     "         AND " +
                                                                                     "         DATE(RegisterDate) >= DATE('" + InicialDate.ToString("yyyy-MM-dd") + "')" +
                                                                                     "         AND " +
                                                                                     "         DATE(RegisterDate) <= DATE('" + FinalDate.ToString("yyyy-MM-dd") + "')");

            DataTable sumTotalDebit = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(" SELECT ifnull(sum( Round(Total,2) ),0.00) " +
                                                                                      "    FROM CheckingAccountCustomers " +
                                                                                      "   WHERE Type = 'D' " +
                                                                                      "         AND " +
                                                                                      "         CustomerKeyId = '" + EscapeSqlValue(customer.KeyId) + "' " +
                                                                                      "         AND " +
                                                                                      "         DATE(RegisterDate) >= DATE('" + InicialDate.ToString("yyyy-MM-dd") + "') " +
                                                                                      "         AND " +
                                                                                      "         DATE(Registerdate) <= DATE('" + FinalDate.ToString("yyyy-MM-dd") + "')");
            if (sumTotalCredit != null)
                if (sumTotalCredit.Rows.Count > 0)
                {
                    TotalCredit = StringUtils.StringToDecimal(sumTotalCredit.Rows[0][0]);
                }
            if (sumTotalDebit != null)
                if (sumTotalDebit.Rows.Count > 0)
                {
                    TotalDebit = StringUtils.StringToDecimal(sumTotalDebit.Rows[0][0]);
                }

            // As in Print, the balance is the stored entity balance.
            Balance = customer.Balance;

            // Unlike Print, this sets ActionDate and DokName, and DataTable2 keeps the columns
            // exactly as ToDataTable produced them, without renaming.
            var repEstracto = new ReportPrintUI.DinamicReport
            {

                ActionDate = InicialDate.ToString("yyyy-MM-dd") + " / " + FinalDate.ToString("yyyy-MM-dd"),
                DokName = "Extrato-Cliente-N-" + customer.KeyId,
                A4Rep = ccReport,

                ReportVars = new Dictionary<string, string>()
                {
                    { "KEYID1", customer.KeyId},
                    { "ReportStartDate", InicialDate.ToString("yyyy-MM-dd") },
                    { "ReportEndDate", FinalDate.ToString("yyyy-MM-dd") },
                    { "TotalCredit",  TotalCredit.ToString() },
                    { "TotalDebit",  TotalDebit.ToString() },
                    { "Balance",  Balance.ToString() },
                    { "LicenseCompanyName", SolroMex.ClientComercialName},
                    { "LicenseAdress", SolroMex.ClientAddress},
                    { "LicensePostalCode", SolroMex.ClientPostalCode},
                    { "LicenseCity", SolroMex.ClientCity},
                    { "LicenseCountry", SolroMex.ClientCountry},
                    { "LicenseVat", SolroMex.ClientVat},
                    { "Name", customer.Name},
                    { "Address",customer.Address},
                    { "PostalCode",customer.PostalCode},
                    { "City", customer.City },
                    { "Country", customer.Country }
                },
                DataTable2 = Collections.ToDataTable(ClientCCList),
                DataTable = tableCupon,
                GenericObj = customer
            };

            //Print
            if (isInThread)
            {
                // With isInThread, the report work is posted to the GTK main thread. The print
                // dialog is created with no parent window.
                Application.Invoke(delegate
                {
                    if (processHidden)
                    {
                        ReportPrintUI.SavePDFAs(filename, repEstracto, openFile, true, isInThread);
                    }
                    else
                    {
                        var repPrintDialog = new ReportPrintUI(null, repEstracto, true, true, true);
                        repPrintDialog.ShowAll();
                    }
                });
            }
            else
            {
                if (processHidden)
                {
                    ReportPrintUI.SavePDFAs(filename, repEstracto, openFile, true, isInThread);
                }
                else
                {
                    var repPrintDialog = new ReportPrintUI(null, repEstracto, true, true, true);
                    repPrintDialog.ShowAll();
                }
            }
        }
    }
}
