/*
 * Splits a table's bill into several payments. The constructor resolves the cashier account and
 * builds a grid with one row per share, and non-fiscal advance rows come first and are read-only.
 * Editing a share re-spreads the remainder over later rows and refreshes the total, delivered and
 * missing fields. On confirmation the shares must add up to the total. DivByValue then bills each
 * share through discounted or per-tax-rate lines, while DivByQuantity slices every table line by
 * the share's fraction and saves all documents in one transaction. Widgets of one row are found
 * across the column boxes by the numeric suffix of their Name.
 */
using Gdk;
using Gtk;
using System;
using System.Linq;
using System.Web.Services.Protocols;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Linq.Expressions;
using RalnoRa.Business;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Framework;
using RalnoRa.Data.Providers;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.CashierSession;
using System.Globalization;
using RalnoRa.BusinessAccountFlow.Utils;
using static RalnoRa.Utils.Localization;
using Widget = Gtk.Widget;

namespace XRest
{
	public class DivAccountUI : Gtk.Window
	{
		/// <summary>
		/// Table lines of the board, loaded once by DivEquals in quantity mode and kept for the
		/// dialog's lifetime. DivByQuantity slices them and, after a partial close, writes their
		/// reduced quantities back.
		/// </summary>
		private List<DocumentBodyBE> _documentBodiesList;
		/// <summary>
		/// One entry per tax rate. Their Total values add up to totalHolder, and DivByValue indexes
		/// this list in step with the header bodies it builds from it.
		/// </summary>
		private List<DocumentBodyTotalByTaxWithTaxBE> listTotalsByTax;
		/// <summary>
		/// Foreground colour given to the read-only amount fields so their text stays black while
		/// they are insensitive.
		/// </summary>
		private Gdk.Color texColor = new Gdk.Color ((byte)0, (byte)0, (byte)0);
		/// <summary>
		/// Customers chosen in this dialog, keyed by VAT number. A later choice with the same VAT
		/// replaces the earlier one, and billing looks customers up by the text of a row's VAT
		/// entry.
		/// </summary>
		private Dictionary<string, Entity> entitiesDictionary = new Dictionary<string, Entity>();
		/// <summary>
		/// Sum of the per-tax totals, without service tax. Share splits and discount percentages
		/// are computed against it.
		/// </summary>
		private decimal totalHolder;
		/// <summary>
		/// Service tax added on top of totalHolder. Only DivEquals sets it, in quantity mode under
		/// the service-tax settings, so otherwise it stays zero.
		/// </summary>
		private decimal serviceTaxValue;
		private int BoardNumber;
		private int EmployeeNumber;
		/// <summary>
		/// Number of editable share rows, not counting advance rows. OnBtDivClicked replaces it,
		/// and RemoveMissingEntries lowers it by one for each row removed after a partial close.
		/// </summary>
		private int nDiv;
		/// <summary>
		/// Chooses the billing path on confirmation and whether advance rows are editable.
		/// </summary>
		private DivAccountOption _option;
		private readonly RalnoRa.Data.SaleZoneAreaObjectProvider _szaoProvider = new SaleZoneAreaObjectProvider ();
		private readonly RalnoRa.Data.TerminalProvider _terminalProvider = new TerminalProvider();
		/// <summary>
		/// These row widgets only hold the last row created. Rows are found again later by Name,
		/// not through these fields.
		/// </summary>
		private Entry entryValor;
		private ComboBox combo;
		private Entry entryKeyId;
		private Entry entryVat;
		private XDctrButtonWT btAdd;
		private XDctrButtonWT btSearch;
		private ScrolledWindow sw;
		private Viewport vp;
		private HBox hbox;
		private VBox vboxVal;
		private VBox vboxKey;
		private VBox vboxTipo;
		private VBox vboxCli;
		private VBox vboxCliVat;
		private VBox vboxSearch;
		private VBox vboxAdd;
		private VBox _mainVBox;
		private HBox _hButtonBox;
		private XDctrButtonWT btPagar;
		private XDctrButtonWT btDiv;
		private XDctrButtonWT btCancelar;
		private HBox _entrysHbox;
		private VBox _tableBox;
		private Fixed _mainFixed;
		private Entry entryTotal;
		private Entry entryEntregue;
		private Entry entryFalta;
		private Label labelFalta;
		private Label labelEntregue;
		private Label labelTotal;
		/// <summary>
		/// Payment type descriptions in the same order as paymentTypes, so a row combo's Active
		/// index picks the matching PaymentTypeBE directly.
		/// </summary>
		private string[] paymentMethodList;
		private List<PaymentTypeBE> paymentTypes;
        /// <summary>
        /// Online cashier accounts behind the destination combo. A placeholder with Id 0 sits at
        /// index 0, so combo index and list index match.
        /// </summary>
        private List<BusinessAccount> _onlineCashierAccounts;
        /// <summary>
        /// Set only in offline mode, from the terminal's configured default account.
        /// </summary>
        private BusinessAccount _offlineDefaultAccount;
        private ComboBoxXD _destinationCashierComboBox;
        /// <summary>
        /// Advance lines shown as the first, read-only rows. Their count and sum are cached below
        /// because row numbering and the remainders to split depend on them.
        /// </summary>
        private List<DocumentBodyBE> _nonFiscalAdvanceList;
        private decimal _totalNonFiscalAdvance = 0;
        private int _nonFiscalAdvanceCount = 0;


		/// <summary>
		/// Builds the dialog for a board and employee. The per-tax totals give the bill total,
		/// nClientes the number of editable shares and option the billing path. In offline mode it
		/// stops early, after a message and Dispose, when the terminal has no usable default
		/// account, and then the window gets no content.
		/// </summary>
		public DivAccountUI (Gtk.Window parent, int boardNumber, int employeeNumber, List<DocumentBodyTotalByTaxWithTaxBE> totalsByTax, int nClientes, DivAccountOption option, List<DocumentBodyBE> nonFiscalAdvanceList) : base (Gtk.WindowType.Toplevel)
		{
			Modal = true;
			Parent = parent;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			Decorated = false;
			WindowPosition = WindowPosition.Center;
			listTotalsByTax = totalsByTax;
			BoardNumber = boardNumber;
			EmployeeNumber = employeeNumber;
			nDiv = nClientes;
			_option = option;
			Modal = false;
			SetSizeRequest(ViewUtils.scale(650), ViewUtils.scaleHeight(580));

			_nonFiscalAdvanceList = nonFiscalAdvanceList;
			// A null advance list leaves count and sum at zero. With advances of 10 and 15 the sum
			// is 25 and the count 2, so editable rows start at index 2.
			if(nonFiscalAdvanceList != null){
				_totalNonFiscalAdvance = nonFiscalAdvanceList.Sum(o => o.Total);
				_nonFiscalAdvanceCount = nonFiscalAdvanceList.Count;
			}

			var businessAccountProvider = new BusinessAccountProvider();
			// A null result from GetAll is replaced by an empty list, so the filter below still
			// runs.
			var allCashierAccounts = businessAccountProvider.GetAll() ?? new List<BusinessAccount>();
			// The translated placeholder sits at index 0. OnBtPagarClicked refuses that index when
			// online, so the user must pick a real cashier account.
			_onlineCashierAccounts = new List<BusinessAccount> {
				new BusinessAccount() { Id = 0, Name = Language.Translate(10493) }
			};
			_onlineCashierAccounts.AddRange(allCashierAccounts.FindAll(b => b.IsOnlineCashier()));

			// Offline billing needs the terminal's default account. A missing id, or an id that no
			// longer loads, shows a message and leaves the constructor before any widget is built.
			if (GlobalVars.IsOffline)
			{
				int? offlineDefaultAccountId = new TerminalProvider().Get(IniFile.Terminal).OfflineDefaultAccountId;
				if (offlineDefaultAccountId == null)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(63), Language.Translate(46293) + ".");
					this.Dispose();
					return;
				}

				BusinessAccount offlineAccount = businessAccountProvider.Get(Convert.ToInt32(offlineDefaultAccountId));
				if (offlineAccount == null)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(65), Language.Translate(46282) + ".");
					this.Dispose();
					return;
				}

				_offlineDefaultAccount = offlineAccount;
			}

			_mainVBox = new VBox () { BorderWidth = 10 };
			_mainVBox.SetSizeRequest (ViewUtils.scale (650), ViewUtils.scaleHeight (580));
			_tableBox = new VBox ();
			_hButtonBox = new HBox ();
			_mainFixed = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (_mainFixed, ViewUtils.scale(650), ViewUtils.scaleHeight(580));
			btDiv = new XDctrButtonWT (ButtonType.CustomDiv);
			btDiv.HeightRequest = ViewUtils.scaleHeight(45);
			btCancelar = new XDctrButtonWT (ButtonType.Cancel);
			btCancelar.HeightRequest = ViewUtils.scaleHeight(45);
			btPagar = new XDctrButtonWT (ButtonType.OK);
			btPagar.HeightRequest = ViewUtils.scaleHeight(45);
			_hButtonBox.PackStart (btDiv, false, false, 2);
			// Invisible expanding spacer that pushes the cancel and OK buttons to the right, away
			// from the split button.
			EventBox evb = new EventBox () { VisibleWindow = false };
			evb.WidthRequest = ViewUtils.scale (50);
			_hButtonBox.PackStart (evb, true, true, 2);
			_hButtonBox.PackStart (btCancelar, false, false, 2);
			_hButtonBox.PackStart (btPagar, false, false, 2);
			// Shared font for the three read-only amount fields.
			var font = Pango.FontDescription.FromString("Sans 17");
			entryTotal = new Entry () { Xalign = 1 };
			entryTotal.ModifyFont (font);
			entryTotal.WidthRequest = ViewUtils.scale (250);
			entryEntregue = new Entry () { Xalign = 1 };
			entryEntregue.ModifyFont (font);
			entryEntregue.WidthRequest = ViewUtils.scale (250);
			labelFalta = new Label () { Xalign = 0 };
			labelFalta.WidthRequest = ViewUtils.scale (200);
			SkinUtilsUI.Font.SetLabelFont(labelFalta, true, SkinUtilsUI.Font.FontSize.H1);
			entryFalta = new Entry () { Xalign = 1 };
			entryFalta.ModifyFont (font);
			entryFalta.WidthRequest = ViewUtils.scale (250);
			labelEntregue = new Label () { Xalign = 0 };
			labelEntregue.WidthRequest = ViewUtils.scale (200);
			SkinUtilsUI.Font.SetLabelFont(labelEntregue, true, SkinUtilsUI.Font.FontSize.H1);
			labelTotal = new Label () { Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(labelTotal, true, SkinUtilsUI.Font.FontSize.H1);
			labelTotal.Text = Language.Translate (10752);
			labelTotal.WidthRequest = ViewUtils.scale (200);

            HSeparator hsep = new HSeparator();
            HBox hboxAux = new HBox();
            hboxAux.PackStart(hsep, true, true, 4);
            Label labelPaymentMode = new Label(Language.Translate(41148));
            SkinUtilsUI.Font.SetLabelFont(labelPaymentMode, true, SkinUtilsUI.Font.FontSize.H1);
            labelPaymentMode.WidthRequest = ViewUtils.scale(300);
            labelPaymentMode.Xalign = 0;
            // The combo is filled before ManageComboBoxConfiguration runs, because that method may
            // change its Active index and lock it.
            _destinationCashierComboBox = new ComboBoxXD(ConstructDestinationCashierComboboxContent());
            _destinationCashierComboBox.HasEntry = false;
            _destinationCashierComboBox.WidthRequest = ViewUtils.scale(250);
            _destinationCashierComboBox.Active = 0;
            ManageComboBoxConfiguration();
            HBox hboxRrefPayMode = new HBox();
            hboxRrefPayMode.PackStart(labelPaymentMode, true, true, 3);
            hboxRrefPayMode.PackEnd(_destinationCashierComboBox, false, false, 3);
            VBox vbot = new VBox(false, 25);
            vbot.PackStart(hboxAux, false, false, 0);
            vbot.PackStart(hboxRrefPayMode, false, false, 0);

            entryFalta.ModifyFg (StateType.Insensitive, texColor);
			entryTotal.ModifyFg (StateType.Insensitive, texColor);
			entryEntregue.ModifyFg (StateType.Insensitive, texColor);

			// Bill total before service tax. For tax totals of 60 and 40 it is 100.
			totalHolder = listTotalsByTax.Sum (o => o.Total);
			// The amounts are read-only. Only RefreshValEntrys, DivEquals and RemoveMissingEntries
			// write them.
			entryTotal.Sensitive = false;
			entryFalta.Sensitive = false;
			entryEntregue.Sensitive = false;
			
			Title = Language.Translate (4349);
			labelEntregue.Text = Language.Translate (4350);
			labelFalta.Text = Language.Translate (4351);

			// Keeps only active payment types, minus one excluded mechanism, ordered by SortOrder.
			// Without a global list the row combos get no items.
			if (GlobalVars.GlobalListPaymentType != null)
				paymentTypes = GlobalVars.GlobalListPaymentType.Where (p => (!p.Inactive && !p.PaymentMechanism.Equals (PaymentMechanism.nUReferencesInRemittance.ToString()))).OrderBy (p => p.SortOrder).ToList ();
			else
				paymentTypes = new List<PaymentTypeBE> ();

			paymentMethodList = paymentTypes.Select (x => x.Description).ToArray();

			btPagar.Clicked += OnBtPagarClicked;
			btDiv.Clicked += OnBtDivClicked;
			btCancelar.Clicked += OnBtCancelarClicked;

			// CreateTable must come first, because DivEquals writes into the value entries it
			// creates.
			CreateTable ();
			// With nClientes 0 this only loads table lines in quantity mode and writes no values.
			DivEquals (nClientes);

			// Layout from the top: share grid, then the total, delivered and missing rows, then
			// the cashier selector, then the buttons.
			_mainVBox.PackStart (_tableBox, true, true, 3);
			_entrysHbox = new HBox ();
			_entrysHbox.PackStart (labelTotal, true, true, 3);
			_entrysHbox.PackEnd (entryTotal, false, false, 3);
			_mainVBox.PackStart (_entrysHbox, false, false, 3);
			_entrysHbox = new HBox ();
			_entrysHbox.PackStart (labelEntregue, true, true, 3);
			_entrysHbox.PackEnd (entryEntregue, false, false, 3);
			_mainVBox.PackStart (_entrysHbox, false, false, 3);
			_entrysHbox = new HBox ();
			_entrysHbox.PackStart (labelFalta, true, true, 3);
			_entrysHbox.PackEnd (entryFalta, false, false, 3);
			_mainVBox.PackStart (_entrysHbox, false, false, 3);
            _mainVBox.PackStart(vbot, false, false, 25);
            _mainVBox.PackStart (_hButtonBox, false, false, 3);
            _mainFixed.Put (_mainVBox, 0, 0);
			Add (_mainFixed);
			ShowAll();

			// With no share count given, the number prompt opens at once after the window is
			// shown.
			if (nClientes == 0)
				OnBtDivClicked (btDiv);
		}
        /// <summary>
        /// Online, the combo lists every online cashier account with the placeholder first.
        /// Offline, it holds only the default account, so index 0 is a real account there.
        /// </summary>
        private string[] ConstructDestinationCashierComboboxContent()
        {
            if (!GlobalVars.IsOffline)
            {
                return _onlineCashierAccounts.Select(c => c.Name).ToArray();
            }

            return new string[] { _offlineDefaultAccount.Name };
        }

        /// <summary>
        /// Looks up the default business account for the current user and terminal and, when one
        /// exists, locks the combo. An offline default keeps the current index. An online default
        /// selects its position; FindIndex gives -1 when that account is not among the online ones,
        /// which leaves no selection and is refused by OnBtPagarClicked.
        /// </summary>
        private void ManageComboBoxConfiguration()
        {
            var configuration = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = _terminalProvider.Get(IniFile.Terminal)
            };
            var bsGetter = new DefaultBusinessAccountGetter(new RalnoRa.Data.BusinessAccountProvider());
            var defaultCashierAccount = bsGetter.GetDefaultBusinessAccount(configuration);
            if(defaultCashierAccount != null && defaultCashierAccount.Offline)
            {
                _destinationCashierComboBox.Sensitive = false;
                return;
            }
            if(defaultCashierAccount != null)
            {
                _destinationCashierComboBox.Active = _onlineCashierAccounts.FindIndex(x => x.Id == defaultCashierAccount.Id);
                _destinationCashierComboBox.Sensitive = false;
            }
        }

        /// <summary>
        /// Offline, returns the fixed default account. Online, maps the combo index into
        /// _onlineCashierAccounts: ElementAtOrDefault yields null for -1 or an index past the end,
        /// and index 0 yields the Id 0 placeholder.
        /// </summary>
        private BusinessAccount GetSelectedCashierAccount()
        {
            if (GlobalVars.IsOffline)
            {
                return _offlineDefaultAccount;
            }

            return _onlineCashierAccounts.ElementAtOrDefault(_destinationCashierComboBox.Active);
        }

		/// <summary>
		/// Changed handler of the editable share entries. It sums every entry up to and including
		/// the edited one and spreads what is left of the total evenly over every later row. It
		/// then sets delivered to the sum of all rows and missing to total minus delivered. Writing
		/// a later row raises that row's own Changed event, so the handler also runs for it.
		/// Example: total 100, three rows, no advances; typing 40 in row 0 gives rows 1 and 2 30.00
		/// each, delivered 100.00 and missing 0.00.
		/// </summary>
		protected void RefreshValEntrys(object sender, EventArgs args){
			
			Entry entry = sender as Entry;

			// Blank text is left alone, so clearing a row does not redistribute.
			if (entry == null || string.IsNullOrWhiteSpace (entry.Text))
				return;

			// A typed period becomes the culture's currency decimal separator, so ContainsNumber
			// and the decimal parse accept it.
			entry.Text = entry.Text.Replace (".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
			
			if (ContainsNumber (entry.Text)) {
				decimal sum = 0;
				// The header label is skipped because only Entry children count. Blank rows add
				// nothing, and the loop stops after the edited row.
				foreach (var boxItem in vboxVal) {
					if (boxItem is Entry) {
						if(((Entry)boxItem).Text != ""){
							sum += StringUtils.StringToDecimal(((Entry)boxItem).Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
						}
						
						if (((Entry)boxItem).Name == entry.Name) {
							break;
						}
					}
				}
				
				// Strips the eight-character entryVal prefix, so entryVal3 gives row index 3.
				int indexCurrentEntryChange = Convert.ToInt32(entry.Name.Remove (0, 8)); 
				
				foreach (var boxItem in vboxVal) {
					if (boxItem is Entry ) {
						
						// Rows after the edited one share the remainder equally.
						// numberEntriesToDivde counts them over advance and editable rows, and
						// when none are left the row gets 0.00. Example: total 90, five rows, no
						// advances, row 0 holding 30 and row 1 edited to 20: 40 left over 3 rows
						// gives 13.33 each.
						if(Convert.ToInt32(((Entry)boxItem).Name.Remove (0, 8)) > indexCurrentEntryChange){
							
							decimal valuePanding = StringUtils.StringToDecimal(entryTotal.Text) - sum;
							int numberEntriesToDivde = nDiv + _nonFiscalAdvanceCount - (indexCurrentEntryChange + 1);
							if(numberEntriesToDivde <= 0) {
								((Entry)boxItem).Text = 0.ToString("N2");
							} else {
								((Entry)boxItem).Text = Math.Round((valuePanding / numberEntriesToDivde), 2).ToString("0.00");
							}
						}
					}
				}
				
				// Second pass over every row, advance rows included, for the delivered amount.
				decimal val = 0;
				
				foreach (var boxItem in vboxVal) {
					if (boxItem is Entry) {
						if (((Entry)boxItem).Text != ""){
							val += StringUtils.StringToDecimal(((Entry)boxItem).Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
						}
					}
				}
				
				entryEntregue.Text = "";
				entryEntregue.Text = val.ToString ("0.00");
				
				decimal falta = StringUtils.StringToDecimal(entryTotal.Text) - StringUtils.StringToDecimal(entryEntregue.Text);
				
				// A difference of exactly one cent, left by rounding the equal shares, is added to
				// the row named entryVal(nDiv-1), and missing shows zero. Example: rows of 33.33,
				// 33.34 and 33.34 against a total of 100 leave -0.01, so that row is lowered by
				// one cent.
				if ((falta == 0.01m) || (falta == -0.01m)) {
					FindEntryAdd(vboxVal, "entryVal" + (nDiv - 1).ToString(), falta);
					entryFalta.Text = "0.00";
				}else{
					entryFalta.Text = (StringUtils.StringToDecimal(entryTotal.Text) - StringUtils.StringToDecimal(entryEntregue.Text)).ToString ("0.00");
				}
				
				return;
			}
			
			// Text that is not a plain number loses its last character. That assignment raises
			// Changed again, so trimming repeats until the text is numeric or empty; 12a becomes
			// 12.
			if(entry.Text.Length>0){
				
				entry.Text = entry.Text.Substring(0,entry.Text.Length-1);
			}
		}

		/// <summary>
		/// Builds the share grid as seven column boxes. Each box starts with a header or empty
		/// label, so child i+1 of every column belongs to row i. Advance rows take indexes 0 to
		/// count-1 and are read-only with their fixed totals; editable rows follow, numbered count
		/// to count+nDiv-1. Each widget is named with its column prefix plus the row index, which
		/// the handlers parse back.
		/// </summary>
		private void CreateTable()
		{
			sw = new ScrolledWindow () { Name = "ScroolBarLarge" };
			sw.SetSizeRequest(ViewUtils.scale(500), ViewUtils.scaleHeight(320));
			vp = new Gtk.Viewport ();
			hbox = new HBox ();
			hbox.BorderWidth = 10;
			vboxVal = new VBox () { Homogeneous = false };
			vboxVal.PackStart (new Label (Language.Translate(10153)), false, false, 3);
			vboxKey = new VBox () { Homogeneous = false };
			vboxKey.PackStart (new Label (), false, false, 3);
			vboxTipo = new VBox () { Homogeneous = false };
			vboxTipo.PackStart (new Label (Language.Translate(10306)), false, false, 3);
			vboxCli = new VBox () { Homogeneous = false };
			vboxCli.PackStart (new Label (Language.Translate(4236)), false, false, 3);
			vboxCliVat = new VBox () { Homogeneous = false };
			vboxCliVat.PackStart (new Label (Language.Translate(2513)), false, false, 3);
			vboxSearch = new VBox () { Homogeneous = false };
			vboxSearch.PackStart (new Label (), false, false, 3);
			vboxAdd = new VBox () { Homogeneous = false };
			vboxAdd.PackStart (new Label (), false, false, 3);

			if(_nonFiscalAdvanceList != null && _nonFiscalAdvanceList.Count > 0){
				for (int i = 0; i < _nonFiscalAdvanceList.Count; i++) {
					entryValor = new Entry ();
					entryValor.Name = "entryVal" + i.ToString();
					entryValor.WidthRequest = ViewUtils.scale (50);
					entryValor.HeightRequest = 30;
					entryValor.Xalign = 1;
					// Insensitive advance rows are skipped by ClearValEntrys and by the row
					// counting in DivEquals. They get no Changed handler, so redistribution never
					// rewrites them.
					entryValor.Sensitive = false;
					entryValor.Text = _nonFiscalAdvanceList[i].Total.ToString("N2");
					entryValor.IsEditable = _option == DivAccountOption.ByValue;
					entryValor.TextInserted += (object a, TextInsertedArgs b) => {
						entryValor.Text = entryValor.Text.Replace (".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
					};
					vboxVal.PackStart (entryValor, false, false, 5);
					
					// The keypad button of an advance row is disabled and has no Clicked handler.
					XDctrButtonWT evBoxKey = new XDctrButtonWT ( ButtonType.CustomDiv );
					evBoxKey.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "keyboard.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30));
					evBoxKey.Name = "evBox" + i.ToString();
					evBoxKey.SetSizeRequest (ViewUtils.scale(35), 30);
					evBoxKey.Sensitive = false;
					vboxKey.PackStart (evBoxKey, false, false, 5);
					
					// Active 0 preselects the first payment type in sort order.
					combo = new ComboBox (paymentMethodList);
					combo.Name = "combo" + i.ToString();
					combo.Active = 0;
					combo.HeightRequest = 30;
					combo.WidthRequest = ViewUtils.scale (100);
					vboxTipo.PackStart (combo, false, false, 5);
					
					entryKeyId = new Entry ();
					entryKeyId.Name = "entryKeyId" + i.ToString();
					entryKeyId.WidthRequest = ViewUtils.scale (50);
					entryKeyId.HeightRequest = 30;
					// Key and VAT are read-only; only SelectCustomer and AddCustomer fill them.
					entryKeyId.Sensitive = false;
					vboxCli.PackStart (entryKeyId, false, true, 5);
					
					entryVat = new Entry ();
					entryVat.Name = "entryVat" + i.ToString();
					entryVat.WidthRequest = ViewUtils.scale (50);
					entryVat.HeightRequest = 30;
					entryVat.Sensitive = false;
					vboxCliVat.PackStart (entryVat, false, true, 5);
					
					btSearch = new XDctrButtonWT ();
					btSearch.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "keyboard.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30));
					btSearch.Name = "btSearch" + i.ToString();
					btSearch.SetSizeRequest (ViewUtils.scale(30), 30);
					btSearch.Clicked += SelectCustomer;
					vboxSearch.PackStart (btSearch, false, false, 5);
					
					btAdd = new XDctrButtonWT ();
					btAdd.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "white_add.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30));
					btAdd.Name = "btAdd" + i.ToString();
					btAdd.SetSizeRequest(ViewUtils.scale(30), 30);
					btAdd.Clicked += AddCustomer;
					vboxAdd.PackStart (btAdd, false, false, 5);
				}
			}
			
			// Editable rows continue the numbering after the advance rows.
			for (int i = _nonFiscalAdvanceCount; i < nDiv + _nonFiscalAdvanceCount; i++) {
				entryValor = new Entry ();
				entryValor.Name = "entryVal" + i.ToString();
				entryValor.WidthRequest = ViewUtils.scale (50);
				entryValor.HeightRequest = 30;
				entryValor.Xalign = 1;
				// Only these rows redistribute the remainder on edit.
				entryValor.Changed += RefreshValEntrys;
				vboxVal.PackStart (entryValor, false, false, 5);
				
				XDctrButtonWT evBoxKey = new XDctrButtonWT ( ButtonType.CustomDiv );
				evBoxKey.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "keyboard.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30));
				evBoxKey.Name = "evBox" + i.ToString();
				evBoxKey.SetSizeRequest (ViewUtils.scale(35), 30);
				// The Name evBox plus the row index lets OnEventBoxClicked find the value entry of
				// the same row.
				evBoxKey.Clicked += OnEventBoxClicked;
				vboxKey.PackStart (evBoxKey, false, false, 5);
				
				combo = new ComboBox (paymentMethodList);
				combo.Name = "combo" + i.ToString();
				combo.Active = 0;
				combo.HeightRequest = 30;
				combo.WidthRequest = ViewUtils.scale (100);
				vboxTipo.PackStart (combo, false, false, 5);
				
				entryKeyId = new Entry ();
				entryKeyId.Name = "entryKeyId" + i.ToString();
				entryKeyId.WidthRequest = ViewUtils.scale (50);
				entryKeyId.HeightRequest = 30;
				entryKeyId.Sensitive = false;
				vboxCli.PackStart (entryKeyId, false, true, 5);
				
				entryVat = new Entry ();
				entryVat.Name = "entryVat" + i.ToString();
				entryVat.WidthRequest = ViewUtils.scale (50);
				entryVat.HeightRequest = 30;
				entryVat.Sensitive = false;
				vboxCliVat.PackStart (entryVat, false, true, 5);
				
				btSearch = new XDctrButtonWT();
				btSearch.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "keyboard.png", ViewUtils.scale(28), ViewUtils.scaleHeight(30));
				btSearch.Name = "btSearch" + i.ToString();
				btSearch.SetSizeRequest (ViewUtils.scale(30), 30);
				btSearch.Clicked += SelectCustomer;
				vboxSearch.PackStart (btSearch, false, false, 5);
				
				btAdd = new XDctrButtonWT ();
				btAdd.Image = new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "white_add.png", ViewUtils.scale(28), ViewUtils.scaleHeight(30));
				btAdd.Name = "btAdd" + i.ToString();
				btAdd.SetSizeRequest (ViewUtils.scale(30), 30);
				btAdd.Clicked += AddCustomer;
				vboxAdd.PackStart (btAdd, false, false, 5);
			}
			
			// This is the on-screen column order. The value and data columns expand, while the
			// button columns keep their size.
			hbox.PackStart (vboxVal, true, true, 3);
			hbox.PackStart (vboxKey, false, false, 3);
			hbox.PackStart (vboxTipo, true, true, 3);
			hbox.PackStart (vboxCli, true, true, 3);
			hbox.PackStart (vboxCliVat, true, true, 3);
			hbox.PackStart (vboxSearch, false, false, 3);
			hbox.PackStart (vboxAdd, false, false, 3);
			vp.Add (hbox);
			sw.Add (vp);
			_tableBox.Add (sw);
			_tableBox.ShowAll ();
		}

		/// <summary>
		/// Asks for a new share count on a keypad and rebuilds the grid from scratch. Typed values
		/// and chosen customers on the old rows are dropped, while entitiesDictionary keeps its
		/// entries. The count is rounded to an integer; values below 1 are ignored and values above
		/// 100 only show a warning.
		/// </summary>
		protected void OnBtDivClicked (XDctrButtonWT sender)
		{
			try {
				EmployeeKeyboardWT i = new EmployeeKeyboardWT (Language.Translate (10313), this);
				int result = 0;
				i.OnOKClickedEvent += delegate(double Value) {
					
					// Convert.ToInt32 on a double rounds a .5 to the nearest even integer, so 2.5
					// gives 2 and 3.5 gives 4.
					result = Convert.ToInt32 (Value);
					if (result < 1)
						return;
					
					if(result > 100){
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(5063));
						return;
					}

					nDiv = result;
					// The old scrolled window is removed from the layout and destroyed before
					// CreateTable builds a new one into the same box.
					_tableBox.Remove (sw);
					sw.Destroy ();
					sw.Dispose ();
					CreateTable ();
					// Fills the new rows with equal shares for the new count.
					DivEquals (result);
				};
			} catch (Exception ex) {
				MessageDG.ShowInfo (null, "",  ex.Message);
			}
		}

		/// <summary>
		/// Fills the editable rows with equal shares of the amount left after advances, putting any
		/// rounding remainder on the last one. In quantity mode it first loads the board's lines
		/// once and rolls menu children's prices and totals up into the menu line. It then
		/// recomputes the share from those lines plus any service tax. A zero count only does the
		/// loading, and a count above nDiv writes nothing. Errors are logged and otherwise ignored.
		/// </summary>
		private void DivEquals(int result){
			try{
				if(_option == DivAccountOption.ByQuantity && _documentBodiesList == null){
					_documentBodiesList = new SalesDocumentProvider().GetAllTableDocuments("TmpDocumentsTables", BoardNumber, false);
					// BugFix #1359 - passando os custos dos filhos dos menus para o pai do menu, para não ficar lucros/custos a 0
					foreach(var menu in _documentBodiesList.Where(m => m.ItemType == (int) RalnoRa.Utils.ItemType.Menu && m.ChildrenMenu != null && m.ChildrenMenu.Count > 0)){
						menu.RetailPrice = menu.ChildrenMenu.Sum(x => x.RetailPrice);
						menu.NetPrice = menu.ChildrenMenu.Sum(x => x.NetPrice);
						menu.TotalAmount = menu.ChildrenMenu.Sum(x => x.TotalAmount);
						menu.TotalNetAmount = menu.ChildrenMenu.Sum(x => x.TotalNetAmount);
					}
				}

				if(result != 0){
					if(result > nDiv)
						return;

					decimal sumInput = 0;
					decimal nonFiscalAdvanceTotal = 0;
					if(_nonFiscalAdvanceList != null){
						nonFiscalAdvanceTotal = _nonFiscalAdvanceList.Sum(o => o.Total);
					}

					// Example: total 100, no service tax, advances 25 and three shares give (100 -
					// 25) / 3 = 25.00 each.
					decimal division = Math.Round((totalHolder + serviceTaxValue - nonFiscalAdvanceTotal) / result, 2);

					if(_option == DivAccountOption.ByQuantity){
						decimal sum = _documentBodiesList.Sum (x => x.TotalAmount);
						
						var szaObj = GlobalVars.GlobalListBoardsBD.FirstOrDefault (o => o.Id == GlobalVars.GlobalBoardNumber);
						// Service tax is computed only with the Brazil and service-tax settings
						// on. The board must also be unknown, or have its service tax neither
						// cancelled nor suspended.
						if(GlobalVars.GlobalIsBrazil && GlobalVars.GlobalCalculateServiceTax){
							if(szaObj == null || (szaObj != null && szaObj.ServiceTxCanceled == false && szaObj.ServiceTxSuspended == false)){
								// A forced percentage wins over the global one. A forced value
								// wins over computing one from the percentage.
								decimal serviceTxConfig = GlobalVars.ForcedServiceTax > 0 ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax > 0 ? GlobalVars.GlobalServiceTax : 0;
								serviceTaxValue = GlobalVars.ForcedServiceTaxValue > 0 ? GlobalVars.ForcedServiceTaxValue : 0;
							
								if (serviceTxConfig > 0 && serviceTaxValue == 0){
									// Computed as the percentage of the totals of lines whose item
									// has ServiceTxAuto set. For example, 80 of such lines at 10
									// percent gives 8.
									serviceTaxValue = _documentBodiesList.Where(body => GlobalVars.GlobalListItemBE.Find(item => item.KeyId == body.ItemKeyId).ServiceTxAuto).Sum(body => body.TotalAmount) * serviceTxConfig / 100;
								}
							}
						}
						// In quantity mode the share comes from the line totals plus service tax,
						// divided by nDiv and rounded half away from zero. Advances are not
						// subtracted here.
						division = Math.Round (((sum + serviceTaxValue) / nDiv), 2, MidpointRounding.AwayFromZero);
					}
					
					// Only editable rows are cleared; advance rows keep their values.
					ClearValEntrys();
					
					// Total includes service tax, and delivered starts at the advance sum. Each
					// share written below raises Changed, so RefreshValEntrys updates delivered
					// and missing.
					entryTotal.Text = (totalHolder + serviceTaxValue).ToString ("0.00");
					entryFalta.Text = entryTotal.Text;
					entryEntregue.Text = (sumInput + nonFiscalAdvanceTotal).ToString("0.00");

					int indexEntry = 0;

					// indexEntry counts only sensitive entries, so it is 1 for the first editable
					// row.
					foreach (var boxItem in vboxVal) {
						if (boxItem is Entry && ((Entry)boxItem).Sensitive) {
							indexEntry = indexEntry + 1;
							
							if(indexEntry <= result){
								
								// When the shares do not add up, the last row absorbs the
								// remainder. Example: 100 in three shares gives 33.33, 33.33 and
								// 33.33 + (100 - 99.99) = 33.34.
								if(division * result != totalHolder + serviceTaxValue - nonFiscalAdvanceTotal && indexEntry == result ){
									
									decimal newDiv = division + ((totalHolder + serviceTaxValue - nonFiscalAdvanceTotal)-(division*result));
									(boxItem as Entry).Text = newDiv.ToString("0.00");
									
									sumInput = sumInput + newDiv;
								}else{
									(boxItem as Entry).Text = division.ToString ("0.00");
									sumInput = sumInput + division;
								}
							}
						}
					}
				}
			} catch(Exception exec){
                Log.Write(exec);
			}
		}

		/// <summary>
		/// Leaves without billing and hands the board back according to the licensed program. One
		/// variant moves the table lines back and reloads the menu request. Another deletes the
		/// board's temporary-table lines for one fixed item key before resetting the start view.
		/// Any other program only resets the start view. The window is destroyed in every case.
		/// </summary>
		protected void OnBtCancelarClicked (XDctrButtonWT sender)
		{
			if(RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Gastro){
				new DocumentBodyProvider().MoveFromTablesToTmp(IniFile.Terminal);
				ItemsSelectionWT.GetInstance().ReloadAirMenuRequest(IniFile.Terminal, null);
			} else if(RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Hotels){
				Db.CurrentDatabase.ExecuteCommand("delete from tmpDocumentsTables where ItemKeyId='9002' and SaleZoneAreaObjectId="+BoardNumber.ToString()+";");
				ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(false);
			} else {
				ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest (false);
			}

			Destroy();
		}

		/// <summary>
		/// Confirms the split. Nothing may be missing, and a cashier account must be chosen. Every
		/// row must hold a positive amount after rounding to the currency's decimals, and the rows
		/// must add up exactly to the total. Advance rows take part in every check. Only then does
		/// the chosen option bill the shares, and an exception from any step is shown in a message
		/// box.
		/// </summary>
		protected void OnBtPagarClicked (XDctrButtonWT sender)
		{
			try {
				
				if (StringUtils.StringToDecimal(entryFalta.Text) != 0) {
					// Thrown instead of returned, so the catch below shows the message.
					throw new Exception (Language.Translate(10413));
				}

                // -1 means no selection. Online, index 0 is the placeholder, while offline index 0
                // is the real default account.
                if (_destinationCashierComboBox.Active == -1 || (!GlobalVars.IsOffline && _destinationCashierComboBox.Active == 0))
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46345));
                    return;
                }

				decimal valueInLabel = StringUtils.StringToDecimal(entryTotal.Text);

				List<Entry> listEntries = vboxVal.Children.Where(child => child is Entry).Cast<Entry>().ToList();
				decimal valueSumFromEntries = 0;

				foreach (var entry in listEntries) {
					if (string.IsNullOrWhiteSpace(entry.Text))
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(38954));
						return;
					}

					// Rounded to the currency's decimal places, half away from zero, so with two
					// places 10.005 counts as 10.01.
					decimal valueToCheck = Math.Round(StringUtils.StringToDecimal(entry.Text), GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
					if (valueToCheck <= 0)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(34289));
						return;
					}

					valueSumFromEntries += valueToCheck;
				}
				
				// Example: three rows of 33.33 add up to 99.99 and are refused against a total of
				// 100.00.
				if (valueSumFromEntries != valueInLabel) {
					MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(10413));
					return;
				}
				
				switch (_option) {
				case DivAccountOption.ByValue:
					DivByValue();
					break;
				case DivAccountOption.ByQuantity:
					DivByQuantity();
					break;
				}
			} catch (Exception ex) {
				MessageDG.ShowInfo(this, "", ex.Message);
			}
		}

		/// <summary>
		/// Bills each share as its own invoice through the main screen's billing routine. The first
		/// share bills the board's own lines with a discount that brings their total down to the
		/// share. Every later share is billed from lines of one fixed item, one line per tax rate,
		/// priced by that rate's part of the bill. If billing fails after some shares, the unpaid
		/// shares are rebuilt on the board so they can still be billed.
		/// </summary>
		private void DivByValue()
		{
			ItemProvider itemProvider = new ItemProvider ();
			// Kept so the catch block can put back the global discount percentage after the first
			// share changed it.
			var originalDiscountPercentage = GlobalVars.GlobalDiscountPercentage;
			SaleZoneAreaObjectBE currentSaleZoneAreaObject = null;
			int doneAccountSplits = 0;
			List<DocumentBodyBE> headerBodiesCopy = new List<DocumentBodyBE>();
			int personsPerDoc = 0;
			
			SalesDocumentProvider tmpSalesDocProvider = new SalesDocumentProvider();

			try {
                // Inicialização das configurações do doc
				XConfigMemoryHelper confHelper = new XConfigMemoryHelper();
				XConfigBE xconfig = confHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

                DocumentBodyBE headerBody = null;
				// When the item is missing it is created with the first tax, then marked as an
				// article with automatic service tax and saved.
				ItemBE itemBE = itemProvider.Get("9000");
				if (itemBE == null)
				{
					ItemProvider.CreateOrUpdateReservedItem(Db.CurrentDatabase, "9000", Language.Translate(4348), 0, GlobalVars.GlobalListTaxes[0]);
					itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == "9000");
					itemBE.ItemType = (int)RalnoRa.Utils.ItemType.Article;
					itemBE.ServiceTxAuto = true;
					itemProvider.Save(itemBE, false);
				}

                // Construcao da mesa "virtual/temp"
                foreach (var totalByTaxes in listTotalsByTax)
				{
					// The item takes the current rate on all five tax slots, so each header body
					// carries exactly one tax rate.
					itemBE.Tax1 = totalByTaxes.TaxId;
					itemBE.Tax2 = itemBE.Tax1;
					itemBE.Tax3 = itemBE.Tax1;
					itemBE.Tax4 = itemBE.Tax1;
					itemBE.Tax5 = itemBE.Tax1;

					// One header line per tax rate, priced at that rate's total, is kept in
					// headerBodiesCopy at the same index as its rate. None is inserted until a
					// later share needs it.
					headerBody = new DocumentBodyBE
					{
						Session = GlobalVars.Session,
						Shift = xconfig.Shift,
						SaleZoneAreaObjectId = BoardNumber,
						SerieId = 1,
						Number = xconfig.InvoiceCounter,
						OrderNumber = xconfig.OrderCounter,
						SessionDate = xconfig.SessionDate,
						CreationUserId = EmployeeNumber,
						CloseUserId = EmployeeNumber,
						SortNumber = 1,
						SortLevel = 1,
						EntityKeyId = "0",
						ItemKeyId = "9000",
						ItemGroupId = itemBE.GroupId,
						ItemDescription = itemBE.Description,
						ItemType = itemBE.ItemType,
						Quantity = 1,
						RetailPrice = totalByTaxes.Total,
						TaxId = totalByTaxes.TaxId,
						TaxValue = totalByTaxes.TaxValue,
						PaymentType = 1,
						Deleted = false,
						CreationDate = xconfig.SessionDate,
						Terminal = IniFile.Terminal,
						NumDocCX = IniFile.TerminalConfiguration.NumDocCX,
						CurrencyId = GlobalVars.GlobalActualCurrency.Id,
						CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
						Observation = string.Empty,
						Discount = "0",
						DiscountValue = 0,
						TotalDiscounts = 0,
						SortKey = StringUtils.GetUniqueId(false),
						IdShop = IniFile.TerminalConfiguration.IdShop,
						OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId
					};

					DocumentBodyBO.GetInstance().CalculateBody(headerBody, true);
					headerBodiesCopy.Add(headerBody);
				}

				currentSaleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(BoardNumber);
				UserBE user = GlobalVars.GlobalListEmployee.Single(l => l.Id == EmployeeNumber);
				var currentDocumentTypeObject = DocumentTypeSelector.SelectEntity(user, currentSaleZoneAreaObject);
				// All rows are checked against document limits before any share is billed, so a
				// failure here leaves the board untouched.
				ValidateInfo(currentDocumentTypeObject, xconfig);

				string invoiceObs = currentSaleZoneAreaObject.InvoiceObs;

				// The board starts with one share's persons plus the remainder, which the first
				// document takes. Later documents reset the count per document.
				if (currentSaleZoneAreaObject.NumberPersons > 0) {
					var personsDivision = CalculatePeoplePerDoc(currentSaleZoneAreaObject);
					personsPerDoc = personsDivision.personsPerDoc;
					int remainPeople = personsDivision.remainPeople;
					currentSaleZoneAreaObject.NumberPersons = personsPerDoc + remainPeople;

					DataOperationsManager.Save(_szaoProvider, currentSaleZoneAreaObject, false);
				}

                bool isFirstDocument = true;
                
				// Advance rows are part of this loop, so any row with a numeric, non-zero value
				// produces a document.
				foreach (Widget x in vboxVal) {
					if (x is Entry && (((Entry)x).Text != "")) {
						// Cuts the entryVal prefix to get the row index used to find the row's VAT
						// entry and combo.
						string entryId = (((Entry)x).Name).Substring(8, ((Entry)x).Name.Length - 8);
						StringUtils.TryGetDecimal (((Entry)x).Text, out decimal entryValue);
						if (ContainsNumber(((Entry)x).Text) && (entryValue != 0)) {
							Entry vatEntry = null;

							foreach (Widget z in vboxCliVat) {
								if (z is Entry && ((z.Name == "entryVat" + entryId)))
									vatEntry = (Entry)z;
							}

							// A customer chosen in the dialog is billed as a clone. Otherwise the
							// customer with key 0 is set, when it exists.
							if ((vatEntry.Text != "")&& (entitiesDictionary.ContainsKey(vatEntry.Text)))
								MainWindow.SetCustomer(entitiesDictionary[vatEntry.Text].Clone());
							else
							{
								var customerZero = new EntityProvider().Get("0");
								if (customerZero != null)
									MainWindow.SetCustomer(customerZero);
							}

							if (isFirstDocument)
							{
								// The first share bills the board's real lines, discounted so
								// their total equals the share. Example: total 100, no service tax
								// and share 40 give a discount of (100 - 40) / 100 * 100 = 60
								// percent.
								decimal discountUsed = ((totalHolder + serviceTaxValue - StringUtils.StringToDecimal(((Entry)x).Text)) / (totalHolder + serviceTaxValue)) * 100;

								// When a general discount is already applied, the undiscounted
								// total is worked out first. Example: 10 percent general discount,
								// total 100, share 40. The undiscounted total is 111.11, and the
								// needed discount is (111.11 - 40) / 111.11 * 100 = 64 percent. So
								// 54 more points are applied and the global percentage becomes 64.
								if (GlobalVars.GlobalDiscountPercentage > 0) // clients general discounts
								{
									decimal firstTotalValue = (totalHolder + serviceTaxValue) / (1 - GlobalVars.GlobalDiscountPercentage / 100);
									decimal secondTotalValue = (firstTotalValue - StringUtils.StringToDecimal(((Entry)x).Text)) / firstTotalValue * 100;
									discountUsed = secondTotalValue - GlobalVars.GlobalDiscountPercentage;
									GlobalVars.GlobalDiscountPercentage = secondTotalValue;
								}
								else
								{
									GlobalVars.GlobalDiscountPercentage = discountUsed;
								}

								// Any fixed discount value is dropped, so only the percentage
								// applies.
								GlobalVars.GlobalDiscountValue = 0;

								DocumentBodyBO.GetInstance().UpdateDiscounts(BoardNumber, discountUsed);

								isFirstDocument = false;
							}
							else
							{
								// Later shares insert every per-rate line, priced at the rate's
								// part of the share. Example: rates totalling 60 and 40, total 100
								// and share 30 give lines of 18 and 12.
								for (int i = 0; i < headerBodiesCopy.Count; i++)
								{
									headerBodiesCopy[i].Quantity = 1;
									decimal valueHolder = StringUtils.StringToDecimal(((Entry)x).Text);

                                    valueHolder = listTotalsByTax[i].Total * (valueHolder) / (totalHolder + serviceTaxValue);

									if (GlobalVars.GlobalCalculateServiceTax && RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Data.Generic.CountryCode.Brazil)
									{
										// With Brazilian service tax on, each tax line gets its
										// rate's share of the entered value net of the
										// service-tax percentage, replacing the proportional
										// amount.
										valueHolder = Math.Round(listTotalsByTax[i].Total * (StringUtils.StringToDecimal(((Entry)x).Text) / (1 + (GlobalVars.GlobalServiceTax / 100))) / totalHolder, 2, MidpointRounding.AwayFromZero);
									}

									headerBodiesCopy[i].RetailPrice = valueHolder;
									// Recalculated so tax and totals follow the new price. A line
									// with no tax gets a different translated description.
									DocumentBodyBO.GetInstance().CalculateBody(headerBodiesCopy[i], true);
									if (headerBodiesCopy[i].TaxValue == 0)
									{
										headerBodiesCopy[i].ItemDescription = Language.Translate(14192);
									}
									// A fresh Guid for each insert, since the same header objects
									// are inserted again for every later share.
									headerBodiesCopy[i].Guid = Guid.NewGuid();
									tmpSalesDocProvider.DocumentBodyInsert(headerBodiesCopy[i], "TmpDocumentsTables");
								}
							}

							ComboBox comboPaymentType = null;

							foreach(Widget z in vboxTipo) {
								if(z is ComboBox && (z.Name == "combo" + entryId)){
									comboPaymentType = (ComboBox) z;
								}
							}

							// With more than one share, the board's status is set to 1 directly in
							// the database before billing.
							if(nDiv > 1){
								Db.CurrentDatabase.ExecuteCommand("update xconfigsalezonesareaobjects set status = 1 where id = "+BoardNumber.ToString()+";");
							}

							// The combo index picks the payment type, since paymentMethodList and
							// paymentTypes share their order.
							var currentPaymentTypeObject = paymentTypes[comboPaymentType.Active];

							GlobalVars.GlobalSelectedDocumentTypeId = currentDocumentTypeObject.Id;
							
							decimal discountAssociatedValue = 0;
							decimal amountPaid = 0;
							decimal change = 0;

                            // InvoiceObs is cleared after each document, so it is saved again
                            // before every one.
                            currentSaleZoneAreaObject.InvoiceObs = invoiceObs;
                            DataOperationsManager.Save(_szaoProvider, currentSaleZoneAreaObject, false);

							var invoicingProperties = LR_Business.InvoiceGeneration.InvoicingHelper.GenerateBillingProperties(BoardNumber, EmployeeNumber, currentPaymentTypeObject, false, IniFile.Terminal, 1,
								null, false, false, true, discountAssociatedValue, amountPaid, change, GlobalVars.GlobalCustomer, ItemsSelectionWT.GetInstance().GetTotalValue(), GetSelectedCashierAccount(), null, this,
								 null, null, true, true);

                            invoicingProperties.ResetAllFlagsSetup.ResetBoardForceBoardZero = true;
                            invoicingProperties.ResetAllFlagsSetup.ReleaseBoardsLockForTerminalBeforeSettingNewLock = false;

                            bool invoiceAccountantOutcome = ItemsSelectionWT.GetInstance().FECHA_CONTA_N(invoicingProperties);

							// A failed billing leaves the loop through the catch, which rebuilds
							// the shares not yet billed.
							if (!invoiceAccountantOutcome)
							{
                                throw new LR_Business.InvoiceGeneration.InvoicingAnomalyException(Language.Translate(47021));
                            }

							doneAccountSplits++;

							// After each document the customer is cleared and the board is saved
							// as closed and empty. It keeps the per-document persons count, or
							// zero once doneAccountSplits reaches nDiv.
							MainWindow.SetCustomer("0", (DbUniversal)null);
							MainWindow.SetCustomerLabel ("");
							currentSaleZoneAreaObject.Status = Convert.ToInt32 (RalnoRa.Utils.BoardStatus.Closed);
							currentSaleZoneAreaObject.Total = new Decimal (00, 0, 0, false, 2);
							currentSaleZoneAreaObject.SubTotalReference = "";
							currentSaleZoneAreaObject.InvoiceObs = "";
							currentSaleZoneAreaObject.Discount = new Decimal (00, 0, 0, false, 2);
                            currentSaleZoneAreaObject.NumberPersons = nDiv == doneAccountSplits ? 0 : personsPerDoc;
                            currentSaleZoneAreaObject.SaleZoneAreaObjectId1 = 0;
                            currentSaleZoneAreaObject.SaleZoneAreaObjectId2 = 0;
                            currentSaleZoneAreaObject.FreeTable = false;
                            currentSaleZoneAreaObject.CustomerKeyId = "0";

							DataOperationsManager.Save(_szaoProvider, currentSaleZoneAreaObject, false);
						}
					}
				}

				// After all shares the main window moves to the terminal's default board.
				ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber (IniFile.TerminalConfiguration.DefaultObjectId, false, true);
                
				Destroy();
			}catch(Exception ex){
				Log.Write(ex);
				MessageDG.ShowInfo (this, "",  ex.Message);

				// Rebuilds only after a partial failure: at least one share billed and fewer than
				// nDiv done.
				if (doneAccountSplits > 0 && nDiv - doneAccountSplits > 0) {
				
					if (headerBodiesCopy != null && (headerBodiesCopy.Count > 0)) {
						// Values of the rows still to bill, in row order, skipping as many as were
						// billed. ElementAtOrDefault below gives 0 when fewer values exist.
						var unpaidShareValues = vboxVal.Children.OfType<Entry>().Where(e => e.Text != "" && ContainsNumber(e.Text) && StringUtils.StringToDecimal(e.Text) != 0).Select(e => StringUtils.StringToDecimal(e.Text)).Skip(doneAccountSplits).ToList();
						// The board's lines are deleted and replaced with one clone of each
						// per-rate line per unpaid share, priced as in the billing loop.
						DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", BoardNumber);
						for (int i = 0; i < (nDiv - doneAccountSplits); i++) {
							decimal shareValue = unpaidShareValues.ElementAtOrDefault(i);
							foreach (var doc in headerBodiesCopy) {
                                DocumentBodyBE docBe = doc.Clone(true);
                                decimal rateTotal = listTotalsByTax[headerBodiesCopy.IndexOf(doc)].Total;
                                docBe.RetailPrice = GlobalVars.GlobalCalculateServiceTax && RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Data.Generic.CountryCode.Brazil
                                    ? Math.Round(rateTotal * (shareValue / (1 + (GlobalVars.GlobalServiceTax / 100))) / totalHolder, 2, MidpointRounding.AwayFromZero)
                                    : rateTotal * shareValue / (totalHolder + serviceTaxValue);
                                DocumentBodyBO.GetInstance().CalculateBody(docBe, true);
                                tmpSalesDocProvider.DocumentBodyInsert(docBe, "TmpDocumentsTables");
							}
						}
					}

					if (currentSaleZoneAreaObject != null) {
						decimal total = 0;
						decimal discountTotal = 0;
						// The board total is recomputed from the rebuilt lines. The status is open
						// only when discounts remain, otherwise closed.
						total = DocumentBodyBO.GetInstance().GetTableTotalWithDiscounts(BoardNumber, out discountTotal);
						currentSaleZoneAreaObject.Total = total;
						currentSaleZoneAreaObject.Status = discountTotal > 0 ? Convert.ToInt32 (RalnoRa.Utils.BoardStatus.Open) : Convert.ToInt32 (RalnoRa.Utils.BoardStatus.Closed);
						// Persons left are personsPerDoc times the number of unpaid shares.
						if (personsPerDoc > 0) {
							currentSaleZoneAreaObject.NumberPersons = personsPerDoc * (nDiv - doneAccountSplits);
						}
					}
				}

				// Whatever happened, the general discount percentage is restored and the board's
				// discounts recalculated before saving.
				GlobalVars.GlobalDiscountPercentage = originalDiscountPercentage;
				DocumentBodyBO.GetInstance().UpdateDiscounts(BoardNumber);
				DataOperationsManager.Save(_szaoProvider, currentSaleZoneAreaObject, false);

				MainWindow.SetCustomer("0", (DbUniversal)null);
				MainWindow.SetCustomerLabel("");

				if (GlobalVars.GlobalEmployeeNumber > 0 && GlobalVars.GlobalBoardNumber > 0) {
					ItemsSelectionWT.GetInstance ().GetBoardRequests(BoardNumber, false, Db.CurrentDatabase);
				}

				// After a partial failure the dialog closes; otherwise it stays open.
				if (doneAccountSplits > 0 && nDiv - doneAccountSplits > 0){
					Destroy();
				}
			}
		}

		/// <summary>
		/// Opens the customer chooser and, when a customer is chosen, writes its key and VAT into
		/// the row of the pressed button. It also stores the customer by VAT for billing. The row
		/// comes from removing btAdd from the button's Name. Errors are only logged.
		/// </summary>
		protected void AddCustomer (XDctrButtonWT sender)
		{
			try{
				
				CustomerChooserUI customer = new CustomerChooserUI("Entity Selector", this, false, DialogFlags.DestroyWithParent);
			customer.Run();
				
				Entity selectedEntity = customer.Entity;
				
				if(selectedEntity != null)
				{
					int idBoard = Convert.ToInt32(((XDctrButtonWT)sender).Name.Replace("btAdd", ""));
					Entry keyIdEntry = GetEntry(vboxCli, "entryKeyId"+idBoard.ToString());
					Entry vatIdEntry = GetEntry(vboxCliVat, "entryVat"+idBoard.ToString());
					if (keyIdEntry != null)
					{
						if(!entitiesDictionary.ContainsKey(selectedEntity.Vat))
							entitiesDictionary.Add(selectedEntity.Vat, selectedEntity);
						else
							entitiesDictionary[selectedEntity.Vat] = selectedEntity;

						keyIdEntry.Text = selectedEntity.KeyId;
						vatIdEntry.Text = selectedEntity.Vat;
					}
				}
			}catch(Exception ex){
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Clears only sensitive value entries, so advance rows keep their fixed amounts. Each
		/// cleared entry raises Changed, and RefreshValEntrys ignores blank text.
		/// </summary>
		private void ClearValEntrys(){
			foreach (Widget x in vboxVal) {
				if (x is Entry && ((Entry)x).Sensitive) {
					((Entry)x).Text = "";
				}
			}
		}

		/// <summary>
		/// Finds the row's key and VAT entries from the button's Name, where btSearch is eight
		/// characters long, then shows the fiscal-number dialog. Its selection callback fills those
		/// entries and stores the customer by VAT, replacing any earlier one with the same VAT.
		/// </summary>
		protected void SelectCustomer(XDctrButtonWT sender)
		{
			try {
				string idBoard = ((Gtk.Widget)sender).Name.Substring(8, ((Gtk.Widget)sender).Name.Length - 8);
				
				Entry entryKeyIdFound = null;
				Entry entryVatFound = null;
				
				foreach (Widget x in vboxCli) {
					if (x is Entry && ((x.Name == "entryKeyId" + idBoard))) {
						entryKeyIdFound = (Entry)x;
						break;
					}
				}
				
				foreach (Widget x in vboxCliVat) {
					if (x is Entry && ((x.Name == "entryVat" + idBoard))) {
						entryVatFound = (Entry)x;
						break;
					}
				}
				
				// The dialog is shown without waiting, and the entries found above are captured by
				// the callback.
				FiscalNumberRequestUI fiscalNumber = new FiscalNumberRequestUI(this);
				fiscalNumber.ShowAll();

				fiscalNumber.OnEntitySelect += delegate(Entity customer) {
					entryKeyIdFound.Text = customer.KeyId;
					entryVatFound.Text = customer.Vat;
					
					if(!entitiesDictionary.ContainsKey(customer.Vat))
						entitiesDictionary.Add(customer.Vat, customer);
					else
						entitiesDictionary[customer.Vat] = customer;
				};

			} catch (Exception ex) {
				Log.Write(ex);
				MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
			}
		}

		/// <summary>
		/// evBox is five characters, so evBox4 targets entryVal4. The keypad value is written with
		/// two decimals, which raises Changed and redistributes like a typed edit.
		/// </summary>
		protected void OnEventBoxClicked(XDctrButtonWT sender)
		{
			var idEvb = sender.Name;
			EmployeeKeyboardWT entryKeyboard = new EmployeeKeyboardWT("", this);
			entryKeyboard.OnOKClickedEvent += (val) => { FindEntry(vboxVal, "entryVal" + idEvb.Substring(5, idEvb.Length - 5), val); };
		}

		/// <summary>
		/// Sets every value entry with that Name, formatted with two decimals in the current
		/// culture.
		/// </summary>
		private void FindEntry(VBox vbox, string name, double val){
			foreach(var child in vbox){
				if(child is Entry && ((Entry)child).Name == name){
					((Entry)child).Text = val.ToString("0.00");
				}
			}
		}
		
		/// <summary>
		/// Adds val to the entry's current value, so 33.34 plus -0.01 becomes 33.33.
		/// </summary>
		private void FindEntryAdd(VBox vbox, string name, decimal val){
			foreach(var child in vbox){
				if(child is Entry && ((Entry)child).Name == name){
					decimal oldValue = StringUtils.StringToDecimal(((Entry)child).Text);
					((Entry)child).Text = (val + oldValue).ToString("0.00");
				}
			}
		}

		/// <summary>
		/// Returns the first Entry with that Name, or null.
		/// </summary>
		public Entry GetEntry(VBox vbox, string name){
			foreach(var child in vbox){
				if(child is Entry && ((Entry)child).Name == name){
					return (Entry)child;
				}
			}
			return null;
		}

		/// <summary>
		/// True as soon as a letter or any whitespace appears; an empty string gives false.
		/// </summary>
		public bool ContainsLetter(string str){
			for(int i = 0; i < str.Length; i++){
				char ch = str[i];
				if (char.IsLetter(ch) || char.IsWhiteSpace(ch))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Accepts only digits and at most one currency decimal separator of the current culture;
		/// signs, group separators and a second separator fail. With a comma separator, 12,50
		/// passes, 1,2,3 fails at the second comma and -5 fails on the sign. An empty string
		/// passes. char.IsNumber also accepts other Unicode numeric characters.
		/// </summary>
		public bool ContainsNumber(string str){
			
			int separator = 0;
			
			for(int i = 0; i < str.Length; i++){
				
				char ch = str[i];
				
				if(ch == Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)){
					separator ++;
					if(separator > 1){
						return false;	
					}
				}
				
				if (!char.IsNumber(ch) && (ch != Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Bills each share as a set of fractions of the table's lines: a share worth a given part
		/// of the bill receives that part of every line's quantity. Payments are collected per
		/// share and one sales document is built per collected share. All documents are then
		/// validated and saved in one transaction on a cloned database context and printed. If
		/// fewer documents than nDiv are issued, the billed quantities come off the table and the
		/// issued rows leave the grid; otherwise the table is emptied and the dialog closes.
		/// </summary>
		private void DivByQuantity()
		{
			SaleZoneAreaObjectBE currentSaleZoneAreaObject = null;

			// There is nothing to slice without lines, which DivEquals loads in quantity mode.
			if (_documentBodiesList == null || _documentBodiesList.Count == 0)
			{
				Log.Write("Error loading table");
				return;
			}

			FillBodiesAttributesInfo(_documentBodiesList);

			// A separate context, so the whole save can be rolled back in the catch.
			DbUniversal context = Db.CurrentDatabase.Clone();

			try
			{
				#region --- "Context building"
				XConfigMemoryHelper confHelper = new XConfigMemoryHelper();
				XConfigBE xconfig = confHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

				currentSaleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(BoardNumber);
				UserBE user = GlobalVars.GlobalListEmployee.Single(l => l.Id == EmployeeNumber);
				var currentDocumentTypeObject = DocumentTypeSelector.SelectEntity(user, currentSaleZoneAreaObject);
			    int currentDocumentSerie = DocumentSeriesSelector.Select(currentDocumentTypeObject.Id, user, currentSaleZoneAreaObject);
				var personsDivision = CalculatePeoplePerDoc(currentSaleZoneAreaObject);
				int personsPerDoc = personsDivision.personsPerDoc;
				int remainPeople = personsDivision.remainPeople;
				Dictionary<int, PartialAccountData> processList = new Dictionary<int, PartialAccountData>();
				DocumentBodyBO bodyBO = new DocumentBodyBO();
				SalesDocumentProvider tmpSalesDocuments = new SalesDocumentProvider();
				// Quantities are sliced to three decimals.
				const int roundingDigits = 3;

				decimal roundServiceTax = DocumentBodyBO.GetInstance().CalculateServiceTax(_documentBodiesList);
				int processCounter = 0;
				// Every non-blank value entry, advance rows included. Their slices use up quantity
				// even though FillDocumentsPaymentInfo only issues documents for editable rows.
				var filledEntries = vboxVal.Children.Where(child => child is Entry entry && !string.IsNullOrWhiteSpace(entry.Text)).Cast<Entry>().ToList();
				// Remaining quantity per line. The last share takes whatever is left, so the
				// slices add up exactly to the line.
				var quantities = _documentBodiesList.Select(x => x.Quantity).ToList();
				foreach (var entry in filledEntries)
				{
					decimal valInLabel = Math.Round(StringUtils.StringToDecimal(entry.Text), GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
					if(valInLabel <= 0)
						throw new Exception(Language.Translate(46380));

					// The share's fraction of the whole bill. Example: 25 of 100 gives 0.25, so a
					// line of 4 units yields 1 unit.
					decimal factor = valInLabel / (_documentBodiesList.Sum(x => x.TotalAmount) + serviceTaxValue);
					// Each line gets an equal part of the share's service tax, not a part weighted
					// by its amount.
					decimal itemLocalServiceTax = roundServiceTax * factor / _documentBodiesList.Count;
					decimal localTotalPaid = valInLabel;

					processList.Add(processCounter, new PartialAccountData());
					Dictionary<Guid, Guid> originalGuidLinksToClonedOnes = new Dictionary<Guid, Guid>();
					List<(Guid, DocumentBodyBE)> itemsWithoutMatchingParent = new List<(Guid, DocumentBodyBE)>();
					for (int i = 0; i < _documentBodiesList.Count; i++)
					{
						decimal value = Math.Round(_documentBodiesList[i].Quantity * factor, roundingDigits, MidpointRounding.AwayFromZero);
						quantities[i] -= value;
						// Example: a quantity of 1 over three equal shares gives 0.333, 0.333, and
						// 0.333 + 0.001 = 0.334 for the last.
						if (processCounter == (filledEntries.Count - 1))
						{
							value += quantities[i];
						}

						// Lines with a zero slice are left out of this share.
						if (value == decimal.Zero)
							continue;

						var body = _documentBodiesList[i].Clone(true);
						// Clone Guids are mapped from the line Guids, so child lines can point at
						// their cloned parent.
						originalGuidLinksToClonedOnes.Add(_documentBodiesList[i].Guid, body.Guid);
						if (_documentBodiesList[i].ParentGuid != Guid.Empty)
						{
							if (originalGuidLinksToClonedOnes.TryGetValue(_documentBodiesList[i].ParentGuid, out Guid clonedParentGuid))
							{
								body.ParentGuid = clonedParentGuid;
							}
							else
							{
								// A child seen before its parent is remembered and relinked after
								// the loop, once every clone Guid of this share is known.
								itemsWithoutMatchingParent.Add(new(_documentBodiesList[i].ParentGuid, body));
							}
						}

						body.Quantity = value;
						body.ServiceTaxValue = itemLocalServiceTax;
						bodyBO.CalculateBody(body, false);
						// These item keys and attribute-type lines count toward the paid amount
						// but are not added as document details.
						var excludedItemKeys = new string[] { "9011", "9012", "9017" };
						var nonVariationAttributeTypes = new ItemType[] { ItemType.AttributeVariation, ItemType.ProductAttribute, ItemType.PdaSubServices };
						if (!excludedItemKeys.Contains(body.ItemKeyId) && !nonVariationAttributeTypes.Contains((ItemType)body.ItemType))
							processList[processCounter].Details.Add(body);

						// localTotalPaid ends as the share minus what its lines add up to.
						localTotalPaid -= (body.TotalAmount + body.ServiceTaxValue);
					}

					// Any amount left over goes into the service tax of the last line with a
					// non-zero total, when that line carries service tax. Otherwise it becomes the
					// share's RoundingValue. Example: share 33.33 with lines totalling 33.331 and
					// no service tax gives a rounding value of -0.001.
					if (localTotalPaid != decimal.Zero)
					{
						var finalBody = processList[processCounter].Details.LastOrDefault(x => x.TotalAmount != decimal.Zero);
						if (finalBody != null)
						{
							if (finalBody.ServiceTaxValue == decimal.Zero)
								processList[processCounter].RoundingValue = localTotalPaid;
							else
							{
								finalBody.ServiceTaxValue += localTotalPaid;
								bodyBO.CalculateBody(finalBody, false);
							}
						}
					}

					++processCounter;

					foreach (var fix in itemsWithoutMatchingParent)
					{
						if (originalGuidLinksToClonedOnes.TryGetValue(fix.Item1, out Guid cloneGuid))
						{
							fix.Item2.ParentGuid = cloneGuid;
						}
					}
				}

				// Any share whose lines, rounding included, come to zero or less aborts the whole
				// split before any payment is taken.
				foreach (var accountData in processList)
				{
					if (Math.Round(CalculateTotalAmount(accountData.Value.Details) + accountData.Value.RoundingValue, GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero) <= 0)
						throw new Exception(Language.Translate(46999, filledEntries[accountData.Key].Text));
				}

				// Only sensitive rows, that is the editable ones, get payments and documents. The
				// returned list may be shorter when a payment is cancelled.
				var partialAccountDataList = FillDocumentsPaymentInfo(currentDocumentTypeObject, processList,
					filledEntries.Where(x => x.Sensitive).Select(x => x.Name).ToList());

				List<SalesDocument> createdDocuments = new List<SalesDocument>();
				List<SalesDocumentManager> salesDocumentManagers = new List<SalesDocumentManager>();
				var documentHeaderProvider = new DocumentHeaderProvider(context);

				partialAccountDataList.ForEach(data =>
				{
					salesDocumentManagers.Add(CreateSalesDocumentManager(context, xconfig, currentDocumentTypeObject.Id, currentDocumentSerie, BoardNumber, EmployeeNumber, data));
				});

				// Cashier sessions are authorized and opened before the transaction. A refusal
				// shows its message and returns without saving anything.
				var responseCashierAuthorization = AuthorizeAndInititateCashierAccountSessions(salesDocumentManagers, context);
				if(responseCashierAuthorization != null && !responseCashierAuthorization.Success){
					MessageDG.ShowExclamation(this, Language.Translate(63), responseCashierAuthorization.GetErrorMessage() ?? Language.Translate(10161));
					return;
				}
				
				#endregion "Context building"

				// From here every document is saved in one transaction. Any throw lands in the
				// catch, which rolls it back.
				context.StartTransaction();
				bool fullyCreatePartialBoards = true;
				foreach (var mgr in salesDocumentManagers)
				{
					var currentDocument = (SalesDocument)mgr.CurrentDocument;
					currentDocument.PaymentDetails.ForEach(p => 
					{
						// Every payment is booked to the cashier account chosen in the dialog, and
						// check mechanisms also get a bank detail.
						p.BusinessAccountId = GetSelectedCashierAccount().Id;
						if (p.PaymentMechanism == PaymentMechanism.ChecksInRemittance.ToString() || p.PaymentMechanism == PaymentMechanism.CheckOrBillInOnlineRemittance.ToString())
						{
							p.PaymentBankDetail = GetPaymentBankDetail(p, currentDocument, context);
						}
					});

					if (!mgr.Validate(false))
					{
						throw new Exception(Language.Translate(43516));
					}

					// Last and average cost prices are refreshed on the details before the
					// document is saved.
					UpdateLastAverageCostPrice(context, currentDocument.Details);
					
					if (mgr.Save())
					{
						createdDocuments.Add(currentDocument);
						// The first saved document gets personsPerDoc plus the remainder; every
						// later one gets personsPerDoc.
						if (personsPerDoc > 0)
						{
							if (fullyCreatePartialBoards)
							{
								documentHeaderProvider.UpdateNumberOfPeopleForDocGuid(currentDocument.Guid, personsPerDoc + remainPeople);
								fullyCreatePartialBoards = false;
							}
							else
							{
								documentHeaderProvider.UpdateNumberOfPeopleForDocGuid(currentDocument.Guid, personsPerDoc);
							}
						}
					}
					else
					{
						throw new Exception(Language.Translate(43516));
					}
				}

				context.CommitTransaction();

				// The drawer opens when a created document's payment type is the first type found
				// that is cash or requires change.
				var paymentTypeThatReceivesDrawerOpening = paymentTypes
					.Find(x => x.PaymentMechanism == PaymentMechanism.NU.ToString() || x.RequiresExchange);
				if (paymentTypeThatReceivesDrawerOpening != null && createdDocuments.Find(y => y.PaymentType != null && y.PaymentType.Id == paymentTypeThatReceivesDrawerOpening.Id) != null)
				{
					new Drawer(GlobalVars.GlobalEmployeeNumber);
				}

				// Atualização da mesa origem com os documentos de saída (binários)
				if (partialAccountDataList.Count != this.nDiv)
				{
					// Partial close: each issued detail is matched to its table line by item key
					// and sort key. Its quantity is subtracted, and the line is recalculated and
					// written back.
					for (int i = 0; i < partialAccountDataList.Count; ++i)
					{
						foreach (var item in partialAccountDataList[i].Details)
						{
							var tableItem = _documentBodiesList.Find(x => x.ItemKeyId == item.ItemKeyId && x.SortKey == item.SortKey);
							if (tableItem != null)
							{
								tableItem.Quantity -= item.Quantity;
								DocumentBodyBO.GetInstance().CalculateBody(tableItem, false);
							}
						}
					}

					foreach (var doc in _documentBodiesList)
					{
						tmpSalesDocuments.DocumentBodyUpdate(doc, "TmpDocumentsTables");
					}

					// Atualiza o número de pessoas na mesa mãe, se tiver algum número de pessoas e esta não tiver sido fechada
					if (personsPerDoc > 0)
					{
						// Persons left on the board are personsPerDoc times the rows not yet
						// billed.
						currentSaleZoneAreaObject.NumberPersons = personsPerDoc * (nDiv - partialAccountDataList.Count);
						DataOperationsManager.Save(_szaoProvider, currentSaleZoneAreaObject, false);
					}
				}

				decimal exchange = 0;
				foreach (var item in createdDocuments)
				{
					var tempPrv = new SalesDocumentProvider();
					var docHeaderProv = new DocumentHeaderProvider();
					var docHeader = docHeaderProv.Get(item.Guid, "DocumentsHeaders");
					// When a payment type is set, the header gets the first payment's type and the
					// full payment list for printing.
					if (item.PaymentDetails != null && item.PaymentDetails.Count > 0 && item.PaymentDetails[0].PaymentTypeId > 0)
					{
						docHeader.PaymentTypeEntity = item.PaymentDetails[0].PaymentType();
						docHeader.InvoicePaymentDetailsList = item.PaymentDetails;
					}
					var docBodies = tempPrv.GetAllDocumentBodyOf(item.Guid, "DocumentsBodys");
					// Received amounts are the non-change payments. exchange keeps the change of
					// the last document, for the reset below.
					decimal receivedValue = item.PaymentDetails.Where(x => !x.IsChange).Sum(x => x.Total);
					decimal exchangedValue = item.PaymentDetails.Where(x => x.IsChange).Sum(x => x.Total);
					exchange = exchangedValue;

					// Printing happens only after the user agrees, unless the terminal prints
					// online or the customer uses electronic invoicing.
					if (VerifyPrintingAbility(item.Entity))
					{
						if (currentSaleZoneAreaObject.PrintOrderOnCloseAccount || IniFile.TerminalConfiguration.TerminalMisc.PrintOrderOnCloseAccount)
						{
							XCPrintSystem.PrintKitchenOrder(docBodies.OrderBy(x => x.SortKey).ThenBy(x => x.Id).ToList());
						}
						// FCONTA_FLAG is raised only around the print call.
						MainWindow.FCONTA_FLAG = true;
						ItemsSelectionWT.GetInstance().FCONTA_PRINT(docHeader, docBodies, receivedValue, Math.Abs(exchangedValue),
																	"DocumentsBodys", "", "DocumentsHeaders", item.SeriesEntity, item.TypeEntity,
																	currentSaleZoneAreaObject, user, item.Entity);
						MainWindow.FCONTA_FLAG = false;
						// A 200 millisecond pause between printed documents.
						System.Threading.Thread.Sleep(200);
					}
				}

				// When every share was issued, the table is emptied, the main screen reset and the
				// dialog closed.
				if (partialAccountDataList.Count == this.nDiv)
				{
                  DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", BoardNumber);
                    ItemsSelectionWT.GetInstance().ResetAndPrepareForNewOperation(Db.CurrentDatabase, false, BoardNumber,
                            currentSaleZoneAreaObject, xconfig, user
									,new ResetAndPrepareForNewOperationParameters() {
									SerieDiscount = null,
									DocumentHeader = null,
									CurrentDocumentCounter = null,
									OldDisplayValue = null,
									Exchange = exchange
									});
                    ItemsSelectionWT.GetInstance().ResetGlobalVariables(Db.CurrentDatabase, false);
                    Destroy();
				}
				else
				{
					// AccountIndex is the row index. Adding 1 skips the header label and gives the
					// child index that RemoveMissingEntries works on.
					var processedIndexes = partialAccountDataList.Select(x => x.AccountIndex + 1).ToList();
					RemoveMissingEntries(processedIndexes);

                    // State is: table partially closed - Escolher outro processo (tec direita na visão do operador)
					ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(BoardNumber, false, true);
				}
			}
			catch (Exception ex)
            {
                // Rolls back the transaction on the cloned context, clears the print flag, logs
                // the error and shows it.
                context.RollbackTransaction();
                MainWindow.FCONTA_FLAG = false;
                Log.Write(ex);
				MessageDG.ShowInfo(this, "", ex.Message);
			}
		}

        /// <summary>
        /// Builds one cost-price request per detail and lets DocumentBodyManager work them out in
        /// the given context. It then copies the last and average cost price back from the request
        /// with the same Guid.
        /// </summary>
        private static void UpdateLastAverageCostPrice(DbUniversal context, System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail> details)
        {
			var updateList = new List<CostPriceUpdate>();
			foreach (var detail in details)
			{
				var update = new CostPriceUpdate
				{
					BodyGuid = detail.Guid,
					ItemKeyId = detail.ItemKeyId,
					WarehouseId = detail.OriginWarehouse,
					Quantity = detail.Quantity,
					ItemType = (ItemType)detail.Item.ItemType,
					Components = detail.Components,
					LastCostPrice = detail.LastCostPrice,
					AverageCostPrice = detail.AverageCostPrice
				};
				updateList.Add(update);
			}

            DocumentBodyManager.UpdateLastAverageCostPrice(context, updateList, false);

			foreach (var detail in details)
			{
				var result = updateList.Find(c => c.BodyGuid == detail.Guid);
				if (!result.Equals(default(CostPriceUpdate)))
				{
					detail.LastCostPrice = result.LastCostPrice;
					detail.AverageCostPrice = result.AverageCostPrice;
				}
			}
        }

        /// <summary>
        /// Gathers the customer and payment for each editable row in order, pairing each row with
        /// its slice in processList. The index starts at processList.Count minus the row count,
        /// which skips the advance rows' slices. A cancelled or failed payment stops the loop, so
        /// only rows before it are returned and billed. Each returned share records its customer,
        /// row index, payment mode and payments.
        /// </summary>
        private List<PartialAccountData> FillDocumentsPaymentInfo(XConfigDocumentsTypesBE currentDocumentTypeObject, Dictionary<int, PartialAccountData> processList, List<string> entryNames)
		{
			List<PartialAccountData> dataToIssueDocuments = new List<PartialAccountData>();
			int counter = processList.Count - entryNames.Count;
			foreach (var entryName in entryNames)
			{
				PartialAccountData accountData = processList[counter];
				bool hasSucceeded = true;
				Entry entryVat = null;
				Entry entryKeyId = null;
				int paymentModeId = 0;

				string entryId = (entryName).Substring(8, entryName.Length - 8);

				foreach (var z in vboxCliVat)
				{
					if (z is Entry && (z.Name == "entryVat" + entryId))
						entryVat = (Entry)z;
				}

				foreach (var z in vboxCli)
				{
					if (z is Entry && (z.Name == "entryKeyId" + entryId))
						entryKeyId = (Entry)z;
				}

				Entity tempCustomer = null;
				// Customer lookup order: first the row's key in the global entity dictionary,
				// unless it is blank or 0; then a customer chosen by VAT in this dialog.
				if ((!string.IsNullOrEmpty(entryKeyId.Text)) && (entryKeyId.Text != "0") && (GlobalVars.GlobalDictionaryEntities.ContainsKey(entryKeyId.Text.Trim())))
				{
					tempCustomer = GlobalVars.GlobalDictionaryEntities[entryKeyId.Text.Trim()];
				}
				else if (entryVat.Text != "" && (entitiesDictionary.ContainsKey(entryVat.Text)))
				{
					tempCustomer = entitiesDictionary[entryVat.Text];
				}

				// When the terminal demands a VAT number and the customer is missing, has a blank
				// VAT or has the value 999999990, a keypad asks for one. Cancelling it stops the
				// whole loop.
				if (IniFile.TerminalConfiguration.RequestVatOnAccount)
				{
					if ((tempCustomer == null) || (tempCustomer.Vat == "999999990" || string.IsNullOrWhiteSpace(tempCustomer.Vat)))
					{
						XDctrNumericKeyboardWT entryVatKeyboard = new XDctrNumericKeyboardWT(this, Language.Translate(4262), true, String.Empty)
						{
							DialogValidation = EntityValidator.ValidateCustomerFromVat
						};

						string enteredVat = entryVatKeyboard.RunString();
						if (entryVatKeyboard.DialogResult == MessageResult.Cancel)
						{
							break;
						}
						else
						{
							// When UseCustomerFromVat accepts the entered VAT, the global customer
							// becomes this share's customer.
							if (!string.IsNullOrWhiteSpace(enteredVat) && (Function.UseCustomerFromVat(enteredVat)))
								tempCustomer = GlobalVars.GlobalCustomer;
						}
					}
				}

				// Fallbacks: the entity with key 0 from the global list, otherwise a new entity
				// with key 0.
				if (tempCustomer == null && GlobalVars.GlobalListEntity != null)
				{
					if (GlobalVars.GlobalListEntity.Exists(x => x.KeyId.Equals("0")))
						tempCustomer = GlobalVars.GlobalListEntity.Find(x => x.KeyId.Equals("0"));
				}

				if (tempCustomer == null)
				{
					tempCustomer = new Entity() { KeyId = "0", Name = "Consumidor Final", Vat = "999999990" };
				}
				
				// A non-customer entity gets a single entity type with id 0 and a translated
				// description.
				if(tempCustomer.IsCustomer == false){
					tempCustomer.Types = new Dictionary<int, EntityTypes>();
					tempCustomer.Types.Add(0, new EntityTypes() { Id = 0, Description = Language.Translate(4235) });
				}


				ComboBox comboPaymentType = null;

				foreach (var z in vboxTipo)
				{
					if (z is ComboBox && (z.Name == "combo" + entryId))
					{
						comboPaymentType = (ComboBox)z;
					}
				}

				var payments = new List<InvoicePaymentDetailsBE>();
				var currentPaymentTypeObject = paymentTypes[comboPaymentType.Active];
				// Amount due for the share: its lines with service tax, plus the rounding value.
				var currentAmountToPay = CalculateTotalAmount(accountData.Details) + accountData.RoundingValue;
				// Mobile payment runs only when the document type's cashier flow is
				// PublishingBilling, and a failure marks the share as failed.
				if (currentPaymentTypeObject.PaymentMechanism == PaymentMechanism.MW.ToString() && ValidateConditionsToExecuteMBWayPayment(currentDocumentTypeObject))
				{
					if (!PaymentModeMBwayUI.PaymentModeMBwayUIShow(tempCustomer.MobilePhone1, currentAmountToPay, GlobalVars.GlobalActualCurrency.KeyId, DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss")))
					{
						hasSucceeded = false;
					}
					else
					{
						payments.Add(new InvoicePaymentDetailsBE(0, 0, 0, GlobalVars.GlobalActualCurrency.Id, GlobalVars.GlobalActualCurrency.EuroConvertionRate, currentPaymentTypeObject.Id, currentAmountToPay, currentPaymentTypeObject.PaymentMechanism, false, currentPaymentTypeObject.SendToCheckingAccount, 0));
					}
				}
				else
				{
					// With a cash machine configured, cash is paid there. Money in becomes a
					// payment line and money out a negative change line.
					if (CashMachine.HasConfiguredMachine && currentPaymentTypeObject.PaymentMechanism == PaymentMechanism.NU.ToString())
					{
						decimal delivered = 0;
						decimal exchange = 0;
						bool failedCashMachineTransaction = false;

						EventHandler<CashMachineResponse> cashMachineResponseHandler = (object sender, CashMachineResponse response) =>
						{
							delivered = response.MoneyIn;
							exchange = response.MoneyOut;
						};

						var cashMachineTransactionManager = new CashMachineTransactionManager();
						cashMachineTransactionManager.TransactionSuccess += cashMachineResponseHandler;
						// Transact starts the payment. WaitForCompletion blocks until it ends, and
						// false means it failed.
						cashMachineTransactionManager.Transact(currentDocumentTypeObject.CashierFlow, currentAmountToPay);

						if (!cashMachineTransactionManager.WaitForCompletion())
						{
							failedCashMachineTransaction = true;
						}

						cashMachineTransactionManager.TransactionSuccess -= cashMachineResponseHandler;
						WidgetUtil.EnsureActiveWindowIsNotWaitingDialog();

						if (failedCashMachineTransaction)
						{
							hasSucceeded = false;
						}

						if (delivered > 0)
						{
                            payments.Add(new InvoicePaymentDetailsBE(0, 0, 0, GlobalVars.GlobalActualCurrency.Id, GlobalVars.GlobalActualCurrency.EuroConvertionRate, currentPaymentTypeObject.Id, delivered, "NU", false, currentPaymentTypeObject.SendToCheckingAccount, 0));
						}

						if (exchange > 0)
						{
                            payments.Add(new InvoicePaymentDetailsBE(0, 0, 0, GlobalVars.GlobalActualCurrency.Id, GlobalVars.GlobalActualCurrency.EuroConvertionRate, currentPaymentTypeObject.Id, -1 * exchange, "NU", true, currentPaymentTypeObject.SendToCheckingAccount, 0));
						}
					}
					else if (currentPaymentTypeObject.RequiresExchange)
					{
						bool requestCanceled = false;
						decimal exchangedValue = 0;
						decimal receivedValue = 0;
						decimal tipValue = 0;

						// The change dialog returns the received amount, change, tip and whether
						// it was cancelled. Change is stored as a negative line and the tip on the
						// first payment line.
						ChangeDG cep = new ChangeDG(this, currentPaymentTypeObject, currentAmountToPay, 0, true);
						cep.Run(out exchangedValue, out receivedValue, out requestCanceled, out tipValue);

						if (requestCanceled)
						{
							hasSucceeded = false;
						}
						else
						{
							payments.Add(new InvoicePaymentDetailsBE(0, 0, 0, GlobalVars.GlobalActualCurrency.Id, GlobalVars.GlobalActualCurrency.EuroConvertionRate, currentPaymentTypeObject.Id, receivedValue, string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism) ? "NU" : currentPaymentTypeObject.PaymentMechanism, false, currentPaymentTypeObject.SendToCheckingAccount, 0));
							if (exchangedValue > 0)
							{
								payments.Add(new InvoicePaymentDetailsBE(0, 0, 0, GlobalVars.GlobalActualCurrency.Id, GlobalVars.GlobalActualCurrency.EuroConvertionRate, currentPaymentTypeObject.Id, -1 * exchangedValue, string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism) ? "NU" : currentPaymentTypeObject.PaymentMechanism, true, currentPaymentTypeObject.SendToCheckingAccount, 0));
							}

							if (tipValue > 0)
							{
								payments[0].TipValue = tipValue;
							}
						}
					}
					else if (currentPaymentTypeObject.SendToCheckingAccount)
					{
						// A checking-account payment needs a real customer. With key 0 or none,
						// the chooser opens, and choosing nothing or key 0 fails the share.
						if (tempCustomer == null || (tempCustomer.KeyId.Equals("0")))
						{
							CustomerChooserUI customer = new CustomerChooserUI("", this, true, DialogFlags.Modal);
							customer.Run();

							if (customer.Entity == null || customer.Entity.KeyId.Equals("0"))
							{
								hasSucceeded = false;
							}
							else
							{
								tempCustomer = customer.Entity;
							}
						}

						if(hasSucceeded)
						{
							PaymentModeDG paymentUI = new PaymentModeDG(this);
							int paymentModeCode = paymentUI.Run();
							// Only the result code -3 from the payment-mode dialog counts as
							// accepted.
							if (paymentModeCode == -3)
							{
								paymentModeId = paymentUI.PaymentModeId;
								// The checking-account amount is the share's full total, service
								// tax and rounding included.
								payments.Add(new InvoicePaymentDetailsBE(0, 0, 0, GlobalVars.GlobalActualCurrency.Id, GlobalVars.GlobalActualCurrency.EuroConvertionRate, currentPaymentTypeObject.Id, currentAmountToPay, string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism) ? "NU" : currentPaymentTypeObject.PaymentMechanism, false, currentPaymentTypeObject.SendToCheckingAccount, 0));
							}
							else
							{
								hasSucceeded = false;
							}
						}
					}
					else
					{
                        // Any other payment type goes through the Purchase call below, and the
                        // payment is kept only when it returns true.
                        InvoicePaymentDetailsBE payment = new InvoicePaymentDetailsBE(0, 0, 0, GlobalVars.GlobalActualCurrency.Id, GlobalVars.GlobalActualCurrency.EuroConvertionRate, currentPaymentTypeObject.Id, currentAmountToPay, string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism) ? "NU" : currentPaymentTypeObject.PaymentMechanism, false, currentPaymentTypeObject.SendToCheckingAccount, 0);
                        var listPayment = new List<InvoicePaymentDetailsBE>(1) { payment };
						if (!TPAIngenicoOP.Purchase(true, currentPaymentTypeObject.SendToCheckingAccount, listPayment))
						{
							hasSucceeded = false;
						}

						if (hasSucceeded)
						{
							payments.Add(payment);
						}
					}
				}
				#region perform operations
				// A failed share ends the loop, so it and every later row are left unbilled.
				if (!hasSucceeded)
					break;
				else
				{
					accountData.Entity = tempCustomer;
					// AccountIndex is the row index, used afterwards to remove the row from the
					// grid.
					accountData.AccountIndex = counter;
					accountData.PaymentModeId = paymentModeId;
					accountData.PaymentDetails = payments;
					dataToIssueDocuments.Add(accountData);
				}
				#endregion perform operations
				counter++;
			}

			return dataToIssueDocuments;
		}

        /// <summary>
        /// With the attributes module active, loads the stored attributes of each line whose item
        /// has attributes and attaches them when there are any. Lines of unknown items are skipped.
        /// </summary>
        private static void FillBodiesAttributesInfo(List<DocumentBodyBE> bodies)
        {
            if (RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Attributes))
            {
                foreach (var body in bodies)
                {
                    RalnoRa.Entities.ItemBE currItem = null;
                    if (GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out currItem) && currItem.AttributeInfo.HasAttributes)
                    {
                        System.Collections.Generic.List<RalnoRa.Entities.ItemAttributeElement> attrs = new SalesDocumentProvider().GetDetailAttributes(body.Guid);
                        if (attrs != null && attrs.Count > 0)
                        {
                            body.AttributesInfo = new RalnoRa.Entities.ItemDocAttributeInfo
                            {
                                Attributes = new SalesDocumentProvider().GetDetailAttributes(body.Guid)
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: 7 persons over 3 shares give 2 per document and 1 left over, so the first
        /// document records 3. nDiv must not be zero, or the division throws.
        /// </summary>
        private (int personsPerDoc, int remainPeople) CalculatePeoplePerDoc(SaleZoneAreaObjectBE currentSaleZoneAreaObject)
        {
            int personsPerDoc = currentSaleZoneAreaObject.NumberPersons / nDiv;
            int remainPeople = currentSaleZoneAreaObject.NumberPersons % nDiv;
            return (personsPerDoc, remainPeople);
        }

        /// <summary>
        /// The bank detail uses the default business account for this payment type and document
        /// type, falling back to the payment's own account. It is deferred to the document's
        /// creation date.
        /// </summary>
        private PaymentBankDetail GetPaymentBankDetail(InvoicePaymentDetailsBE invoicePaymentDetail, SalesDocument currentDocument, DbUniversal context)
        {
            var configuration = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = new TerminalProvider(context).Get(IniFile.Terminal),
                CashierPayment = (invoicePaymentDetail.PaymentType(), currentDocument.TypeEntity),
                DocumentsType = currentDocument.TypeEntity
            };
            var bsGetter = new DefaultBusinessAccountGetter(new BusinessAccountProvider(context));
            var defaultBusinessAccount = bsGetter.GetDefaultBusinessAccount(configuration);
            int accountId = defaultBusinessAccount?.Id ?? invoicePaymentDetail.BusinessAccountId;
            return new PaymentBankDetail()
            {
                BusinessAccountId = accountId,
                DeferredDate = currentDocument.CreateDate
            };
        }

		/// <summary>
		/// Totals plus service tax of the given lines; an empty list gives 0.
		/// </summary>
		private decimal CalculateTotalAmount(List<DocumentBodyBE> documentBodies)
        {
			return documentBodies.Sum(x => (x.TotalAmount + x.ServiceTaxValue));
        }

        /// <summary>
        /// Anything but No or Cancel counts as yes.
        /// </summary>
        private static bool VerifyPrintingAbility(Entity entity)
        {
            if (IniFile.TerminalConfiguration.PrintOnline || entity.ElectronicInvoice)
            {
                return true;
            }
            else
            {
                var response = MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, Language.Translate(14459));
                return !(response == MessageDG.MessageResponse.No || response == MessageDG.MessageResponse.Cancel);
            }
        }

        /// <summary>
        /// Removes the issued rows from every column. listIndex holds child indexes, with the
        /// header label at 0. The walk goes from the last child down to 1, so removing a row never
        /// shifts one not yet visited. Each removed amount comes off both total and delivered, and
        /// nDiv drops by one. Example: with total 100 and delivered 100, removing a 40 row leaves
        /// 60, 60 and missing 0.00.
        /// </summary>
        private void RemoveMissingEntries(List<int> listIndex)
        {
            for (int i = vboxVal.Children.Length - 1; i > 0; i--)
            {
                if (listIndex.Contains(i) && vboxVal.Children.Length > i)
                {
                    decimal divVal = StringUtils.StringToDecimal(((Entry)vboxVal.Children[i]).Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
                    vboxVal.Remove(vboxVal.Children[i]);
                    if (vboxKey.Children.Length > i)
                    {
                        vboxKey.Remove(vboxKey.Children[i]);
                    }
                    if (vboxTipo.Children.Length > i)
                    {
                        vboxTipo.Remove(vboxTipo.Children[i]);
                    }
                    if (vboxCli.Children.Length > i)
                    {
                        vboxCli.Remove(vboxCli.Children[i]);
                    }
                    if (vboxCliVat.Children.Length > i)
                    {
                        vboxCliVat.Remove(vboxCliVat.Children[i]);
                    }
                    if (vboxSearch.Children.Length > i)
                    {
                        vboxSearch.Remove(vboxSearch.Children[i]);
                    }
                    if (vboxAdd.Children.Length > i)
                    {
                        vboxAdd.Remove(vboxAdd.Children[i]);
                    }
                    decimal val;
                    val = new decimal();
                    val = StringUtils.StringToDecimal (entryTotal.Text.Replace (".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)) - divVal;
                    // Total and delivered are rewritten in N2 format, then parsed again for the
                    // missing field.
                    entryTotal.Text = val.ToString ("N2");
                    val = StringUtils.StringToDecimal (entryEntregue.Text.Replace (".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)) - divVal;
                    entryEntregue.Text = val.ToString ("N2");
                    entryFalta.Text = (StringUtils.StringToDecimal (entryTotal.Text) - StringUtils.StringToDecimal (entryEntregue.Text)).ToString ("0.00");
                    entryTotal.Sensitive = false;
                    entryEntregue.Sensitive = false;
                    entryFalta.Sensitive = false;
                    nDiv--;
                }
            }
        }

		/// <summary>
		/// Checks each filled value row, advance rows included, against the document rules before
		/// DivByValue bills anything, and only Portugal applies checks. A share above the document
		/// type's limit, in the current currency, is checked against the replacement document type
		/// when one is set.
		/// </summary>
		private void ValidateInfo(XConfigDocumentsTypesBE currentDocumentTypeObject, XConfigBE xconfig)
		{
			foreach (Widget x in vboxVal)
			{
				Entry entryVal = x as Entry;
				if (entryVal != null && !string.IsNullOrEmpty(entryVal.Text))
				{
					StringUtils.TryGetDecimal(((Entry)x).Text, out decimal entryValue);
					var tempCustomer = GetOrCreateCustomer(x.Name);

					if (RalnoRa.Utils.SolroMex.ClientCountryCode == (int)RalnoRa.Data.Generic.CountryCode.Portugal)
					{
						XConfigDocumentsTypesBE validationDocument = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(currentDocumentTypeObject.LimitValue), 2) < Math.Round((decimal)entryValue, 2) && currentDocumentTypeObject.ReplacementDocumentTypeId > 0 ? Function.GetDocumentTypeById(currentDocumentTypeObject.ReplacementDocumentTypeId) : currentDocumentTypeObject;
						ValidateDocumentLimitsAndCustomerCompliance(entryValue, validationDocument, tempCustomer);
					}
				}
			}
		}

        /// <summary>
        /// Throws on the first rule broken. The rules are: the VAT must be valid for the client
        /// country, and the share must not exceed the document limit. Above the full-data limit the
        /// customer needs full data. Otherwise, above the VAT-number limit, the VAT must be neither
        /// blank nor 999999990. Example: with a full-data limit of 5000 and a VAT limit of 1000, a
        /// share of 1200 reaches the VAT check and a share of 6000 the full-data check.
        /// </summary>
        private void ValidateDocumentLimitsAndCustomerCompliance(decimal valueInLabel, XConfigDocumentsTypesBE currentDocument, Entity tempCustomer)
        {
            if (!RalnoRa.Utils.FunctionValidation.ValidateVat(tempCustomer.Vat, RalnoRa.Utils.Localization.GetCountryCode(RalnoRa.Utils.SolroMex.ClientCountryCode)))
            {
                throw new Exception(Language.Translate(34167));
            }
            if (Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(currentDocument.LimitValue), 2) < Math.Round(valueInLabel, 2))
            {
                if (currentDocument.InvoiceType == "FS")
                    throw new Exception("O valor da Fatura Simplificada é superior ao definido no Artigo 40 do CIVA como admissível para emissão deste documento, com este conjunto de artigos e valores.\nTerá que emitir uma Fatura.");
                else
                    throw new Exception("O valor do documento ultrapassa o limite definido nas configurações de documentos.\nNão é possível concluir a operação.");
            }
            if ((Math.Round(currentDocument.FullInfoLimit, 2) < Math.Round(valueInLabel, 2)))
            {
                if (!RalnoRa.Business.EntityValidator.CustomerMeetsFullFiscalDataRequirements(tempCustomer))
                {
                    throw new Exception("O tipo de documento atual obriga a especificar todos os dados do cliente quando o valor for superior a " + currentDocument.FullInfoLimit.ToString("0.00") + " .");
                }
            }
            else
            {
                if (Math.Round(currentDocument.NifLimit, 2) < Math.Round(valueInLabel, 2))
                {
                    if (tempCustomer.Vat == "999999990" || tempCustomer.Vat == "")
                    {
                        throw new Exception("O tipo de documento atual obriga a especificar um NIF quando o valor for \nsuperior a " + currentDocument.NifLimit.ToString("0.00") + " .");
                    }
                }
            }
        }

        /// <summary>
        /// Maps a value entry name to its row's key and VAT entries, so entryVal3 maps to
        /// entryKeyId3 and entryVat3. A blank key is set to 0 in the entry itself. A loaded entity
        /// takes the row's VAT when one is typed; without a loaded entity, a new one carries only
        /// the VAT text.
        /// </summary>
        private Entity GetOrCreateCustomer(string entryName)
        {
            Entry entryId = GetEntry(vboxCli, entryName.Replace("Val", "KeyId"));
            Entry entryVat = GetEntry(vboxCliVat, entryName.Replace("Val", "Vat"));

            if (entryId != null)
            {
                if (string.IsNullOrEmpty(entryId.Text))
                {
                    entryId.Text = "0";
                }

                Entity currentEntity = new EntityProvider().Get(entryId.Text);

                if (currentEntity != null)
                {
                    if (!String.IsNullOrWhiteSpace(entryVat.Text))
                    {
                        currentEntity.Vat = entryVat.Text;
                    }

                    return currentEntity;
                }
            }

            return (new Entity() { Vat = entryVat?.Text });
        }

        /// <summary>
        /// Builds an unsaved POS sales document for one share, with tax-included prices, the table,
        /// session date, salesman, closing user, and the share's customer as account and entity.
        /// Each detail whose item is known is added, except descriptive text and attribute
        /// variations. Each keeps the line's Guid and ParentGuid, so parent links hold, along with
        /// quantity, price, service tax, sort data, discount and cost prices. A share without
        /// details throws.
        /// </summary>
        private SalesDocumentManager CreateSalesDocumentManager(DbUniversal context,
            XConfigBE xConfigBE, int currentDocumentType, int currentDocumentSerie, int tableId, int employeeId, PartialAccountData accountData)
        {
			var documentManager = new SalesDocumentManager(context, EDocumentType.documents);
			var detailManager = new SalesDocumentDetailManager(documentManager, true, context) { ValidateSalesBelowCostPrice = false };
            documentManager.UsePosMode = true;
            documentManager.Init(currentDocumentType, currentDocumentSerie);
            documentManager.CurrentDocument.HasTaxIncludedPrices = true;
            documentManager.CurrentDocument.Table = tableId;
            documentManager.DefaultWarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
            documentManager.CurrentDocument.CreateDate = Function.GetSessionDateTime(xConfigBE);
            documentManager.SetSalesmanId(employeeId);
            documentManager.SetCloseUserId(employeeId);

            var tempCust = new Account()
            {
                KeyId = accountData.Entity.KeyId,
                Name = accountData.Entity.Name
            };
            documentManager.SetAccount(tempCust);
            documentManager.SetEntity(accountData.Entity);

			decimal totalServiceTax = 0;

			if (accountData.Details != null && accountData.Details.Count > 0)
			{
				ItemBE currentItemBe = null;
                foreach (var body in accountData.Details)
				{
					if (body.ItemType != (int)ItemType.DescriptiveText 
						&& body.ItemType != (int)ItemType.AttributeVariation 
						&& GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out currentItemBe))
					{
						detailManager.Init();
						var attributeElements = (body.AttributesInfo != null ? body.AttributesInfo.Attributes : null);
						var itemFlags = ItemDetailAdditionFlags.HasTaxIncludedPrices
							| ItemDetailAdditionFlags.ExecuteCollections
							| ItemDetailAdditionFlags.AllowTimeUpdate
							| ItemDetailAdditionFlags.UseNewAdditionRequestObserver
							| ItemDetailAdditionFlags.AllowMerge;

						var response = detailManager.SetItem(currentItemBe, attributeElements, itemFlags);
						
						if (!response.Success)
						{
							throw new DocumentValidationException(response.GetErrorMessage());
						}

						detailManager.CurrentDetail.Guid = body.Guid;
						detailManager.CurrentDetail.ParentGuid = body.ParentGuid;

						if (currentItemBe.ItemType == (int)ItemType.MixedOrder && (body.Components != null))
						{
							detailManager.CurrentDetail.Components = body.Components;
						}

						detailManager.SetQuantity(body.Quantity, true, true);

						if (documentManager.CurrentDocument.HasTaxIncludedPrices)
						{
							detailManager.SetPrice(body.RetailPrice);
						}
						else
						{
							detailManager.SetPrice(body.NetPrice);
						}

						detailManager.CurrentDetail.SystemEntryDate = body.CreationDate;
                        detailManager.CurrentDetail.ServiceTaxValue = body.ServiceTaxValue;
                        detailManager.CurrentDetail.ServiceTaxUserId = body.ServiceTaxUserId;
                        detailManager.CurrentDetail.TaxPointDate = body.CreationDate;
						detailManager.CurrentDetail.SortLevel = body.SortLevel;
						detailManager.CurrentDetail.SortKey = body.SortKey;
						detailManager.CurrentDetail.DiscountPercent = new DiscountPercentage { Percentage1 = StringUtils.StringToDecimal(body.Discount) };
						detailManager.CurrentDetail.LastCostPrice = body.LastCostPrice;
						detailManager.CurrentDetail.AverageCostPrice = body.AverageCostPrice;
						detailManager.SetUserId(body.CreationUserId);
						detailManager.SetCloseUserId(employeeId);
						detailManager.Commit(false, true, false);
						// Service tax is summed only over lines actually added, then set on the
						// document.
						totalServiceTax += body.ServiceTaxValue;
					}
				}

				documentManager.CurrentDocument.TotalServiceTax = totalServiceTax;

				documentManager.CurrentDocument.RoundValue = accountData.RoundingValue;

				documentManager.Calculate();

				// The header discount is the sum of the lines' header discount amounts, set after
				// Calculate.
				documentManager.SetHeaderDiscountAmount(accountData.Details.Sum(x => x.HeaderDiscountAmount));

				if (accountData.PaymentDetails != null)
					documentManager.CurrentDocument.PaymentDetails = accountData.PaymentDetails;

				if (accountData.PaymentModeId > 0 && GlobalVars.GlobalListPaymentMode.Exists(x => x.Id == accountData.PaymentModeId))
				{
					documentManager.SetPaymentMode(GlobalVars.GlobalListPaymentMode.Find(x => x.Id == accountData.PaymentModeId));
				}

				// A simplified invoice whose net total reaches the type's limit switches to the
				// replacement type. The creation date is saved before SetType and put back after
				// it.
				if (documentManager.IsSale && Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(documentManager.CurrentDocument.TypeEntity.LimitValue), 2) <= documentManager.CurrentDocument.TotalNetAmount && documentManager.CurrentDocument.TypeEntity.InvoiceType == "FS" && documentManager.CurrentDocument.TypeEntity.ReplacementDocumentTypeId > 0)
				{
					var savedDate = documentManager.CurrentDocument.CreateDate;
					documentManager.SetType(documentManager.CurrentDocument.TypeEntity.ReplacementDocumentTypeId);
					documentManager.CurrentDocument.CreateDate = savedDate;
				}

				return documentManager;
			}
			else
			{
				throw new Exception(Language.Translate(2012));
			}
        }

        /// <summary>
        /// Authorizes and opens cashier sessions for each document with the chosen cashier account,
        /// and returns the first failure. Only the first document uses the interactive password
        /// requester; later ones get a dummy one.
        /// </summary>
        private FunctionResponse AuthorizeAndInititateCashierAccountSessions(List<SalesDocumentManager> salesDocumentManagers, DbUniversal dbContext)
        {
            var helper = new RalnoRa.BusinessAccountFlow.Utils.CashierSalesDocumentHelper(dbContext)
            {
                CashierOpeningRequester = new CashierOpeningRequester(),
                BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester()
            };
            for (int i = 0; i < salesDocumentManagers.Count; i++)
            {
                var salesDocument = (SalesDocument)salesDocumentManagers[i].CurrentDocument;
                if (i == 1)
                {
                    helper.BusinessAccountPasswordRequester = new DummyBusinessAccountPasswordRequester();
                }
                var response = helper.AuthorizeAndInitiateCashiersFrom(salesDocument, GetSelectedCashierAccount(), SystemSettings.CurrentUser);
                if (!response.Success)
                {
                    return response;
                }
            }
            return new FunctionResponse(true);
        }

        /// <summary>
        /// True only when the document type's cashier flow is PublishingBilling.
        /// </summary>
        private bool ValidateConditionsToExecuteMBWayPayment(XConfigDocumentsTypesBE currentDocumentType)
        {
            if (currentDocumentType.CashierFlow == (int)CashierFlow.NeverOpenCashier)
                return false;
            if (currentDocumentType.CashierFlow != (int)CashierFlow.PublishingBilling)
                return false;
            return true;
        }

        /// <summary>
        /// One share of a quantity split: its sliced lines, rounding remainder, customer, row
        /// index, payment mode and payments.
        /// </summary>
        private class PartialAccountData
        {
            public List<DocumentBodyBE> Details { get; set; } = new List<DocumentBodyBE>();
            public Entity Entity { get; set; }
            public int AccountIndex { get; set; }
            public int PaymentModeId { get; set; }
            public decimal RoundingValue { get; set; }
            public List<InvoicePaymentDetailsBE> PaymentDetails { get; set; } = new List<InvoicePaymentDetailsBE>();
        }
    }
}
