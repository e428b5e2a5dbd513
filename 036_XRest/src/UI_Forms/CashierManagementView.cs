/*
 * Shows a window of cashier sessions bound to a CashierManagementViewModel, with a filter row
 * above the grid and buttons for printing, opening and closing sessions and editing declared
 * values. Widgets are bound by property and command names, so the view model does the querying,
 * and this class reacts to the request events it raises. Print and movement-list requests pass a
 * permission check first. Open, close and edit requests run a dialog and then ask the view model
 * to rebuild the grid. A filter change swaps the parameter widgets held in one container, then
 * re-raises every binding so the new widgets get their values.
 */
using System;
using System.Linq;
using Gtk;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Dialog;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Forms {
	public class CashierManagementView : XDBindableWindow<CashierManagementViewModel> {
		/// <summary>
		/// Holds the parameter row for the current filter. CreateFilterParameters removes its child
		/// before adding another, so it holds at most one row, and none for the All filter.
		/// </summary>
		private readonly BinContainer _customFieldsByFilterParameter = new();

		/// <summary>
		/// One ledger provider is kept for the whole window and reused by every print request.
		/// </summary>
		private readonly BusinessAccountLedgerProvider _businessAccountLedgerProvider = new();

		/// <summary>
		/// DataContext is set before MyBuild because the bindings made there and the closing
		/// RaiseAll read it. Handlers are attached only after the widgets exist.
		/// </summary>
		public CashierManagementView(CashierManagementViewModel viewModel) {
			DataContext = viewModel;
			MyBuild();

			DataContext.ShowMovementListRequest += OnShowMovementListRequest;
			DataContext.AlterFilterRequest += OnAlterFilterRequest;

			DataContext.PrintCashierSessionRequest += OnPrintCashierSessionRequest;
			DataContext.EditDeclaredValuesInSessionRequest += OnEditDeclaredValuesInSessionRequest;
			DataContext.CloseSessionRequest += OnCloseSessionRequest;
			DataContext.OpenSessionRequest += OnOpenSessionRequest;
		}

		private void MyBuild() {
			const int width = 800;
			const int height = 690;
			const int defaultFieldsWidth = 20;
			const int gridTableHeight = 78;

			WindowProperties properties = new() {
				Width = width, Height = height,
				Title = Language.Translate(46950).ToUpper()
			};
			BuildWindow(properties);

			SetOrientation(new BoxSettings(ContentOrientation.Vertical));
			PushNewBox(new BoxSettings(ContentOrientation.Horizontal));
			{
				// Selecting a filter fires AlterFilterCommand through the Changed binding. The
				// view rebuilds its fields only when the view model raises AlterFilterRequest.
				ComboBoxSettings filterSettings = new("FilterCollection", "FilterSelected", "Value") {
					Width = defaultFieldsWidth,
					ExtraBindings = new BindableData[] {
						new BindableEvent("Changed", "AlterFilterCommand")
					}
				};
				AppendWidget(filterSettings, false, false);
				AppendWidget(new NativeWidgetSettings(_customFieldsByFilterParameter), null, true);
				// Builds the date-range row up front, as for the Today filter, so the window opens
				// with parameter fields already in place.
				CreateFilterParameters(SessionFilterParameters.Today);
			}
			PopBox();
			{
				// Double-clicking a row runs ListMovementsCommand, and each selection change runs
				// ChangeItemSelectedInGrid.
				GridViewSettings gridViewSettings = new("CashierSessionCollection", "SelectedCashierSession", "CashierSessionColumns") {
					Height = gridTableHeight,
					ExtraBindings = new BindableData[] {
						new BindableEvent("RowDoubleClicked", "ListMovementsCommand"),
						new BindableEvent("SelectedItemChanged", "ChangeItemSelectedInGrid")
					}
				};
				AppendWidget(gridViewSettings, true, true);

				bool isSensitive = true;
				// Print, close and edit have Sensitive bound to view-model flags. The open-session
				// button has no such binding.
				ButtonSettings[] otherButtons = new ButtonSettings[4];
				otherButtons[0] = new ButtonSettings(ButtonType.Reports,  "PrintSessionCommand", 46951) {
					ExtraBindings = new BindableData[] {new BindableProperty("Sensitive", "CanPrintSession") }
				};

				otherButtons[1] = new ButtonSettings(ButtonType.Open, "OpenSessionCommand", 47317);
				otherButtons[2] = new ButtonSettings(ButtonType.Open, "CloseSessionCommand", 47187) {
					ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanCloseSession") }
				};
				otherButtons[3] = new ButtonSettings(ButtonType.Open, "EditDeclaredValuesInSessionCommand", 46952) {
					ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanEditDeclaredValuesInSession") }
				};
				SetWindowButtons(isSensitive, null, otherButtons);
			}

			// Pushes the current view-model values into all the widgets just created, before the
			// window is shown.
			DataContext.RaiseAll();
			ShowAll();
		}

		private void OnShowMovementListRequest(object sender, CashierSessionEventArgs e) {
			if (!VerifyAccountPermission(e.Session)) {
				return;
			}

			new CashierManagementMovementsView(new CashierManagementMovementsViewModel(e.Session));
		}

		private void OnPrintCashierSessionRequest(object sender, CashierSessionEventArgs e) {
			if (!VerifyAccountPermission(e.Session)) {
				return;
			}

			var session = e.Session;
			BusinessAccountLedgerBE movement;
			decimal totalValue;
			decimal totalValueDeclared = 0;
			// A session with an EndDate is closed. Its opening movement is looked up by date
			// range, its total is sales plus movements (with the terminal's
			// HideCashierOpeningValue flag), and its declared total comes from the session Guid.
			// An open session uses the running totals, and its declared value stays 0.
			if (session.EndDate != null) {
				var terminal = new TerminalProvider().Get(IniFile.Terminal);
				movement = _businessAccountLedgerProvider.GetOpeningMovementByDateAccount(session.StartDate, session.EndDate.Value, session.CashierAccountId);
				totalValue =
					_businessAccountLedgerProvider.GetTotalSalesFromCashierAccountSession(e.Session) +
					_businessAccountLedgerProvider.GetTotalMovementsFromCashierAccountSession(e.Session, terminal.TerminalMisc.HideCashierOpeningValue);
				totalValueDeclared = new CashierAccountSessionDeclarationProvider().GetTotalDeclaredInSession(session.Guid);
			} else {
				movement = _businessAccountLedgerProvider.GetOpenCashierMovement(session.CashierAccountId);
				totalValue = _businessAccountLedgerProvider.GetTotalInOpenCashierAccountSession(session.CashierAccountId, session.StartDate);
			}

			// Combines the session day with the clock time of creation. An ApplicationSessionDate
			// at midnight plus a CreationDate time of 08:30 gives that day at 08:30. When no
			// movement is found, the current time is used.
			var creationDate = movement?.ApplicationSessionDate.AddTicks(movement.CreationDate.TimeOfDay.Ticks) ?? DateTime.Now;

			// A positive total prints as a credit and zero or less as a debit. The amount is
			// always the absolute value, so -150 becomes a debit of 150.
			XCPrintSystem.PrintFunctionCAIXAFECHO(new BusinessAccountLedgerBE {
					BusinessAccountId = session.CashierAccountId,
					Terminal = IniFile.Terminal,
					CreationUserId = SystemSettings.CurrentUser.Id,
					BalanceType = totalValue > 0 ? BalanceTypes.Credit : BalanceTypes.Debit,
					Amount = Math.Abs(totalValue),
				},
				totalValueDeclared, creationDate.ToString("yyyy-MM-dd HH:mm"), session, Language.Translate(46982));
		}

		/// <summary>
		/// Returns false after showing a warning, and callers then abort the action.
		/// </summary>
		private bool VerifyAccountPermission(CashierAccountSession cashierSession) {
			// FirstOrDefault yields null when no global account has the session's
			// CashierAccountId.
			var account = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == cashierSession.CashierAccountId);
			var authorizer = new BusinessAccountAuthorizer(new BusinessAccountPasswordUIRequester());
			bool hasPermission = authorizer.AuthorizeUserToAccessAccount(SystemSettings.CurrentUser, account);
			if (!hasPermission) {
				MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46986));
			}

			return hasPermission;
		}

		/// <summary>
		/// The closing dialog gets the session and no account here, but gets the account and no
		/// session when closing a session. Either way the grid is rebuilt once Run returns.
		/// </summary>
		private void OnEditDeclaredValuesInSessionRequest(object sender, CashierSessionEventArgs e) {
			var ui = new CashierClosingUI(this, Language.Translate(10168), null, e.Session, true);
			ui.ShowAll();
			ui.Run();
			DataContext.RebuildItensInGrid();
		}

		private void OnCloseSessionRequest(object sender, CashierSessionEventArgs e) {
			// The account is loaded fresh from the provider by the session's account id, not taken
			// from the global list.
			var businessAccount = new BusinessAccountProvider().Get(e.Session.CashierAccountId);
			var ui = new CashierClosingUI(this, Language.Translate(10168), businessAccount, null, true);
			ui.ShowAll();
			ui.Run();
			DataContext.RebuildItensInGrid();
		}

		private void OnOpenSessionRequest(object sender, EventArgs e) {
			var ui = new CashierOpeningUI(this, Language.Translate(10155), 0);
			ui.ShowAll();
			ui.Run();
			DataContext.RebuildItensInGrid();
		}

		private void OnAlterFilterRequest(object sender, AlterFilterEventArgs e) {
			CreateFilterParameters(e.FilterType);
		}

		/// <summary>
		/// Rebuilds the filter-specific widgets for the given filter type.
		/// </summary>
		private void CreateFilterParameters(SessionFilterParameters filter) {
			_customFieldsByFilterParameter.Remove(_customFieldsByFilterParameter.Child);

			if (filter == SessionFilterParameters.All)
				return;

			// Today and Yesterday share the date row, and UserOnly and UserAndDate share the user
			// combo. Any value not listed throws InvalidOperationException.
			_customFieldsByFilterParameter.Add(filter switch {
				SessionFilterParameters.Today => BuildDateParam(),
				SessionFilterParameters.Yesterday => BuildDateParam(),
				SessionFilterParameters.UserOnly => BuildUserParam(),
				SessionFilterParameters.UserAndDate => BuildUserParam(),
				SessionFilterParameters.AccountAndDate => BuildBusinessAccountParam(),
				SessionFilterParameters.BySessionId => BuildSessionIdParam(),
				_ => throw new InvalidOperationException()
			});

			// The new row is shown explicitly because it was added after the window's ShowAll.
			// RaiseAll then fills its freshly bound widgets.
			_customFieldsByFilterParameter.ShowAll();
			DataContext.RaiseAll();
		}

		/// <summary>
		/// Two calendars bound to IniDate and FinDate, separated by 5-unit spacers, with a search
		/// button that runs FindSessionByDateOrIdCommand.
		/// </summary>
		private HBox BuildDateParam() {
			const int widthFields = 20;
			const int marginRight = 5;

			var hbox = new HBox();
			hbox.PackStart(CreateWidget(new LabelSettings(10369)), false, false, 0);
			hbox.PackStart(CreateWidget(new CalendarSettings("IniDate") { Width = widthFields }), false, false, 0);
			hbox.PackStart(new BinContainer { WidthRequest = marginRight, HeightRequest = 0 }, false, false, 0);
			hbox.PackStart(CreateWidget(new LabelSettings(10370)), false, false, 0);
			hbox.PackStart(CreateWidget(new CalendarSettings("FinDate") { Width = widthFields }), false, false, 0);
			hbox.PackStart(new BinContainer { WidthRequest = marginRight, HeightRequest = 0 }, false, false, 0);
			hbox.PackStart(CreateWidget(new ButtonSettings(ButtonType.Search, "FindSessionByDateOrIdCommand")), false, false, 0);
			return hbox;
		}

		private HBox BuildUserParam() {
			const int comboBoxWidth = 20;
			const decimal comboBoxHeight = 5.5M;
			const int marginRight = 5;

			var hbox = new HBox();

			// There is no search button: changing the user selection runs
			// FindSessionByUserOrAccountCommand directly.
			ComboBoxSettings comboBoxSettings = new("UsersList", "UserSelected", "Name") {
				Width = comboBoxWidth,
				Height = comboBoxHeight,
				ExtraBindings = new BindableData[] { new BindableEvent("Changed", "FindSessionByUserOrAccountCommand") }
			};
			hbox.PackStart(CreateWidget(comboBoxSettings), false, false, 0);

			hbox.PackStart(new BinContainer { WidthRequest = marginRight, HeightRequest = 0 }, false, false, 0);

			return hbox;
		}

		private HBox BuildBusinessAccountParam() {
			const int comboBoxWidth = 20;
			const decimal comboBoxHeight = 5.5M;
			const int marginRight = 5;

			var hbox = new HBox();

			// Same layout as the user row, but bound to the business-account list; a change also
			// runs FindSessionByUserOrAccountCommand.
			ComboBoxSettings comboBoxSettings = new("BusinessAccountList", "BusinessAccountSelected", "Name") {
				Width = comboBoxWidth,
				Height = comboBoxHeight,
				ExtraBindings = new BindableData[] { new BindableEvent("Changed", "FindSessionByUserOrAccountCommand") }
			};
			hbox.PackStart(CreateWidget(comboBoxSettings), false, false, 0);

			hbox.PackStart(new BinContainer { WidthRequest = marginRight, HeightRequest = 0 }, false, false, 0);

			return hbox;
		}

		private HBox BuildSessionIdParam() {
			const int comboBoxWidth = 20;
			const decimal comboBoxHeight = 5.5M;
			const int marginRight = 5;

			var hbox = new HBox();

			// The integer-format entry binds to SessionId. Pressing Enter and clicking the search
			// button run the same command.
			EntrySettings comboBoxSettings = new("SessionId", EntryXD.FormatType.Integer) {
				Width = comboBoxWidth,
				Height = comboBoxHeight,
				ExtraBindings = new BindableData[] { new BindableEvent("Activated", "FindSessionByDateOrIdCommand") }
			};
			hbox.PackStart(CreateWidget(comboBoxSettings), false, false, 0);

			hbox.PackStart(new BinContainer { WidthRequest = marginRight, HeightRequest = 0 }, false, false, 0);
			hbox.PackStart(CreateWidget(new ButtonSettings(ButtonType.Search, "FindSessionByDateOrIdCommand")), false, false, 0);

			return hbox;
		}
	}
}
