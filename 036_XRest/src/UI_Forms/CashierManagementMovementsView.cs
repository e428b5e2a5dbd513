/*
 * A window that lists the movements of one cashier session in a grid, with a print button enabled
 * by CanPrintMovement. The title includes the session id, and a label names the cashier account,
 * looked up in GlobalVars.GlobalListBusinessAccount. When the view model raises
 * PrintMovementRequest, the view prints the movement. Account closing movements are reprinted with
 * the session's declared totals and its opening time, and every other movement goes to
 * PrintFunctionCAIXA.
 */
using System;
using Gtk;
using System.Data.SqlClient;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using Action = System.Action;

namespace XRest.UI_Forms
{
    public class CashierManagementMovementsView : XDBindableWindow<CashierManagementMovementsViewModel>
    {


        public CashierManagementMovementsView(CashierManagementMovementsViewModel viewModel)
        {
            DataContext = viewModel;

            MyBuild();

            DataContext.PrintMovementRequest += OnPrintMovementRequest;
        }

        #region Build

        void MyBuild()
        {

            var gridViewProportionHeight = 80;
            var title = Language.Translate(46949,  DataContext.CashierAccountSession.Id.ToString()).ToUpper();
            BuildWindow(new WindowProperties
            {
                Width = 470,
                Height = 600,
                Title = title

            });
            SetOrientation(new BoxSettings(ContentOrientation.Vertical));

            // When no account in the global list matches the session's cashier account, the label
            // shows just the prefix followed by an empty name.
            var cashierAccountName = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == DataContext.CashierAccountSession.CashierAccountId)?.Name ?? string.Empty;
            AppendWidget(new LabelSettings(Language.Translate(46985) + ": " + cashierAccountName));
            #region Table
            var noteItemGVSettings = new GridViewSettings(
                "CashierMovementsCollection",
                "SelectedCashierMovement",
                "CashierMovementsColumns"
            )
            {
                Height = gridViewProportionHeight,
            };
            AppendWidget(noteItemGVSettings, true);

            #endregion


            SetWindowButtons(true, null, new ButtonSettings(ButtonType.Movement, "PrintMovementCommand", 43630, "")
            {
                ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanPrintMovement") }
            });

            // Called after every bound widget exists, so whatever it raises reaches the grid and
            // the print button.
            DataContext.RaiseAll();

            ShowAll();
        }
        #endregion

        #region Signals

        void OnPrintMovementRequest(object sender, MovementEventArgs e)
        {

            if (e.Movement.MovementType == CashierMovementType.AccountClosing)
            {
                RePrintClosingMovement(e.Movement);
                return;
            }

            XCPrintSystem.PrintFunctionCAIXA(e.Movement);
        }

        private void RePrintClosingMovement(BusinessAccountLedgerBE bal)
        {
            var cashierAccountSession = DataContext.CashierAccountSession;

            // Loads the totals declared in this session, keyed by the session Guid, for the
            // reprinted closing.
            var declaration = new CashierAccountSessionDeclarationProvider().GetTotalDeclaredInSession(
                    cashierAccountSession.Guid
                );

            var openingMovement = new BusinessAccountLedgerProvider().GetOpeningMovementByDateAccount(
                    cashierAccountSession.StartDate,
                    cashierAccountSession.EndDate.Value,
                    cashierAccountSession.CashierAccountId
                );

            // The opening time is the opening movement's session date plus the time of day from
            // its creation date. For example, a session date at midnight and a creation time of
            // 08:30 give that date at 08:30. If no opening movement is found, the current time is
            // used.
            var openDateTime = openingMovement == null ?
                DateTime.Now :
                openingMovement.ApplicationSessionDate.AddTicks(openingMovement.CreationDate.TimeOfDay.Ticks);

            XCPrintSystem.PrintFunctionCAIXAFECHO(bal, declaration, openDateTime.ToString("yyyy-MM-dd HH:mm"), cashierAccountSession, Language.Translate(20052));
        }

        #endregion
    }
}
