/*
 * Shows a modal, undecorated dialog that asks for a customer VAT number, resolves it to a customer
 * entity and applies it to the current sale. When the terminal is not keyboard-only, focusing the
 * entry opens a numeric keypad whose result auto-clicks OK or exit; otherwise the typed text is
 * validated when OK is pressed. HandleClicked looks up stored client entities with that VAT and
 * asks the user to pick one when several match. If none match, it builds a new entity, optionally
 * filled from an online VAT lookup. The chosen entity goes out through OnEntitySelect, and the
 * closing paths raise the static RequestVat event with IsClosedVatScreen set.
 */
using System;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class FiscalNumberRequestUI : Window
	{
		
		/// <summary>
		/// Raised once from HandleClicked with the resolved or newly built customer; any exception
		/// thrown by a subscriber is swallowed there.
		/// </summary>
		public event GetEntitySelectHandler OnEntitySelect;

		public delegate void GetEntitySelectHandler(RalnoRa.Entities.Entity entity);

		Entry nifEntry;

		XDctrButtonWT btOk;

		XDctrButtonWT btSair;

		/// <summary>
		/// Set by HandleClicked; a null value after the lookup means no stored client matched and a
		/// new entity must be built.
		/// </summary>
		RalnoRa.Entities.Entity currentCustomer;

		/// <summary>
		/// Static, so subscribers hear every instance of this dialog; it is always raised with a
		/// null sender.
		/// </summary>
		public static event EventHandler<OnVatChangedArgs> RequestVat;

		public FiscalNumberRequestUI(Window parent)
			: base(WindowType.Toplevel)
		{
			
			// Gerar formulario
			this.Decorated = false;
			
			this.WindowPosition = WindowPosition.CenterAlways;
			
			this.TransientFor = parent;
			
			this.Modal = true;
			
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			
			// Controls sit at fixed coordinates inside a 400 by 190 area, all scaled through
			// ViewUtils so the layout follows the screen size.
			Fixed fixes = new Fixed();
			
			fixes.HeightRequest = ViewUtils.scaleHeight(190);
			fixes.WidthRequest = ViewUtils.scale(400);
			
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixes, ViewUtils.scale(400), ViewUtils.scaleHeight(190));
			
			this.Add(fixes);

			nifEntry = new Gtk.Entry();
			nifEntry.WidthRequest = ViewUtils.scale(380);
			nifEntry.HeightRequest = ViewUtils.scaleHeight(80);
			nifEntry.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(28).ToString()));
			fixes.Put(nifEntry, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

            if (!IniFile.TerminalConfiguration.KeyboardOnly)
            {
                // The lambda reads btOk and btSair only when focus arrives, after the constructor
                // has assigned them further down.
                nifEntry.FocusInEvent += new FocusInEventHandler((o, args) =>
                {
                    // The keypad validates through ValidateCustomerFromVat itself, which is why
                    // HandleClicked re-validates only in keyboard-only mode.
                    var tecladoNumerico = new XDctrNumericKeyboardWT(this, Language.Translate(4262), true) { DialogValidation = EntityValidator.ValidateCustomerFromVat };
                    var NIFCliente = tecladoNumerico.RunString();
                    // A No result counts as cancel, so the text is cleared and the empty branch
                    // below closes the dialog.
                    if (tecladoNumerico.DialogResult == RalnoRa.Framework.MessageResult.No)
                    {
                        NIFCliente = string.Empty;
                    }
                    this.nifEntry.Text = NIFCliente ?? "";
                    // Either way the dialog ends after a single keypad entry: empty input exits
                    // through btSair, anything else submits through btOk.
                    if (string.IsNullOrEmpty(nifEntry.Text))
                    {
                        this.Focus = this.btSair;
                        this.btSair.GrabFocus();
                        this.btSair.Click();
                    }
                    else
                    {
                        this.Focus = this.btOk;
                        this.btOk.GrabFocus();
                        this.btOk.Click();
                    }
                    return;
                });
            }

			btOk = new XDctrButtonWT(ButtonType.Ok);
			btOk.CanFocus = true;
			btOk.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(50));
			btOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.HandleClicked);
			btOk.KeyPressEvent += new KeyPressEventHandler(this.HandleKeyPressEvent);
			// Also wiring the window lets Return and Escape work wherever focus is, not only on
			// the OK button.
			this.KeyPressEvent += new KeyPressEventHandler(this.HandleKeyPressEvent);
			fixes.Put(btOk, ViewUtils.scale(260), ViewUtils.scaleHeight(100));

			btSair = new XDctrButtonWT(ButtonType.Undo); 
			btSair.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(50));
			btSair.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.HandleClickedSair);
			fixes.Put(btSair, ViewUtils.scale(120), ViewUtils.scaleHeight(100));
			
			this.ShowAll();
		}

		/// <summary>
		/// ConnectBefore runs this before GTK's default key handling, and setting RetVal to true
		/// stops Return and Escape from being processed further.
		/// </summary>
		[GLib.ConnectBefore]
        private void HandleKeyPressEvent(object o, KeyPressEventArgs args)
        {
			ExitFormInfo_VatSecondScreen();

            if (args.Event.Key == Gdk.Key.Return)
            {
                args.RetVal = true;
                HandleClicked(o);
            }

            if (args.Event.Key == Gdk.Key.Escape)
            {
                args.RetVal = true;
                HandleClickedSair(o);
            }
		}
		protected void HandleClickedSair(object sender)
        {
			ExitFormInfo_VatSecondScreen();
			this.Destroy();
			this.Dispose();
		}

		protected void HandleClicked(object sender)
		{
			string customerVat = this.nifEntry.Text.Trim();

			// An empty VAT keeps the dialog open after the warning.
			if (string.IsNullOrEmpty(customerVat))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(31332));
				return;
			}

			var response = new RalnoRa.Entities.FunctionResponse(true);

			if (IniFile.TerminalConfiguration.KeyboardOnly)
			{
				// The validator takes the VAT by ref and may rewrite it before the lookup below.
				response = EntityValidator.ValidateCustomerFromVat(ref customerVat);
			}

			if (!response.Success)
            {
                // On failure, messages appear only when the error list has entries, and the dialog
                // stays open for another try.
                if (response.ErrorList?.Count > 0)
                {
					response.ShowErrorMessage(true);
				}
				ExitFormInfo_VatSecondScreen();
				return;
			}

			// Reached only when the validator has emptied the VAT, which is then replaced with the
			// fixed value "999999990".
			if (IniFile.TerminalConfiguration.KeyboardOnly && string.IsNullOrEmpty(customerVat))
			{
				customerVat = "999999990";
			}

			
			// Entities whose type map is null or empty are treated as clients alongside those that
			// carry the Client type.
			var cli = GlobalVars.GlobalListEntity.Where(c => c.Vat == customerVat && (c.Types == null || c.Types.Count == 0 ||  c.Types.ContainsKey(EntityType.Client))).ToList();

			if (cli != null)
			{
				// With several matches, cancelling the picker returns early and leaves the dialog
				// open.
				if (cli.Count > 1)
				{
					QuickListSearchUI<RalnoRa.Entities.Entity> quickSearch = new QuickListSearchUI<RalnoRa.Entities.Entity>(this, cli, QuickSearchTypes.Customers);
					this.currentCustomer = quickSearch.GetSelectedItem();
					if (this.currentCustomer == null)
					{
						return;
					}
				}
				else if (cli.Count == 1)
				{
					this.currentCustomer = cli[0];
				}
				else
				{
					this.currentCustomer = null;
				}
				
				
			}
			else
			{
				this.currentCustomer = null;
			}

			if (this.currentCustomer == null)
            {
                #region SEARCH ONLINE

                string name = "";
                string address = "";
                string codigoPostal = "";
                string state = "";

                if (IniFile.TerminalConfiguration.OnlineVat)
                {
                    try
                    {
                        // The lookup is always made against country "PT", matching the Country set
                        // on the new entity below.
                        VATCheck condicaoPagamento = new VATCheck("PT", customerVat);
                        bool NIFisValid = condicaoPagamento.getData();
                        Console.WriteLine("Got client? "+NIFisValid.ToString());
                        if (NIFisValid)
                        {
                            
                            name = condicaoPagamento.Name;
                            
                            // For an address like "A St\n1000-001 Town", address becomes "A St",
                            // codigoPostal "1000-001" and state "Town " with a trailing space.
                            string[] addressSplited = condicaoPagamento.Address.Split('\n');
                            address = addressSplited[0];
                            string[] cpSplited = (addressSplited[addressSplited.Length - 1]).Split(' ');
                            codigoPostal = cpSplited[0];

                            string cpAddress = "";
                            for (int i = 1; i < cpSplited.Length; i++)
                            {
                                cpAddress += cpSplited[i] + " ";
                            }
                            state = cpAddress;
                        }

                    }
                    catch (Exception e)
                    {
                        // Any failure in the lookup or the split is only logged, and the customer
                        // is built with whatever fields stayed empty.
                        Log.Write(e);
                    }

                }

                #endregion
                // KeyId "0" marks this entity as not stored, the same value the check below uses
                // to tell stored customers apart.
                this.currentCustomer = new RalnoRa.Entities.Entity();
                this.currentCustomer.Address = address;
                this.currentCustomer.Name = name;
                this.currentCustomer.Balance = 0;
                this.currentCustomer.BankCardNumber = "";
                this.currentCustomer.BankIBAN = "";
                this.currentCustomer.BankIdentifierCode = "";
                this.currentCustomer.BankName = "";
                this.currentCustomer.City = "";
                this.currentCustomer.ContactEmail = "";
                this.currentCustomer.ContactName = "";
                this.currentCustomer.ContactPhone = "";
                this.currentCustomer.Country = "PT";
                this.currentCustomer.DateOfBirth = new DateTime();
                this.currentCustomer.PostalCode = codigoPostal;
                this.currentCustomer.State = state;
                this.currentCustomer.Discount = 0;
                this.currentCustomer.Vat = customerVat;
                this.currentCustomer.KeyId = "0";
                this.currentCustomer.DefaultPaymentType = 1;
                this.currentCustomer.DefaultPaymentMode = 1;


                // If the sale already holds a stored customer whose VAT is empty or "999999990",
                // only its VAT is replaced so that customer is kept; otherwise the new entity
                // becomes the sale's customer.
                if (GlobalVars.GlobalCustomer != null && !GlobalVars.GlobalCustomer.KeyId.Equals("0") && ("999999990".Equals(GlobalVars.GlobalCustomer.Vat) || string.IsNullOrEmpty(GlobalVars.GlobalCustomer.Vat))) {
                    GlobalVars.GlobalCustomer.Vat = customerVat;
				}
				else
				{
					MainWindow.SetCustomer(this.currentCustomer);
                    // Without a name, the label shows translated text followed by the VAT.
                    if (this.currentCustomer.Name == "")
                        MainWindow.SetCustomerLabel(Language.Translate(30470) + " " + this.currentCustomer.Vat);
                    else
                        MainWindow.SetCustomerLabel(this.currentCustomer.Name);
                }
				
			}
			else
			{

				// A stored match becomes the global customer before the main window and the
				// salesman check use it.
				GlobalVars.GlobalCustomer = this.currentCustomer;

				MainWindow.SetCustomer(this.currentCustomer);

				Function.VerifyDefaultCustomerSalesMan(this);

			}

			try
			{
				// Handler exceptions are ignored so the dialog still closes.
				this.OnEntitySelect?.Invoke(this.currentCustomer);
			}
			catch
            {

            }

			ExitFormInfo_VatSecondScreen();
			this.Destroy();
			this.Dispose();
		}

        /// <summary>
        /// Tells RequestVat subscribers the VAT screen has closed; it is public so other code can
        /// raise the same signal.
        /// </summary>
        public void ExitFormInfo_VatSecondScreen()
        {
			OnVatChangedArgs onVatChangedArgs = new OnVatChangedArgs();
			onVatChangedArgs.IsClosedVatScreen = true;
			RequestVat?.Invoke(null, onVatChangedArgs);
		}
	}

}
