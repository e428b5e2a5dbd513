/*
 * A window for viewing and editing business accounts. It builds a form column and an account grid
 * whose widgets bind by property name to BusinessAccountViewModel, plus window buttons bound to
 * its commands. The view model talks back through events, which the view answers by opening modal
 * dialogs for authorization, passwords, user configuration or cashier closing, by rebuilding the
 * type-specific fields, or by closing the window after a save. The type-specific area is one
 * BinContainer whose single child is swapped: Cashier and Bank types each get their own fields and
 * every other type gets none. DataContext must be set before MyBuild, which reads
 * DataContext.AccountType.Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Newtonsoft.Json.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.ViewModel;

namespace XRest.UI_Forms
{
    public class BusinessAccountView : XDBindableWindow<BusinessAccountViewModel>
    {
        /// <summary>
        /// Holds the type-specific fields. It is created with the instance so it exists before
        /// MyBuild appends it, and BuildCustomFieldsByAccountType replaces its child on each
        /// account type change.
        /// </summary>
        BinContainer _customFieldsByAccountType = new BinContainer();
        public BusinessAccountView(BusinessAccountViewModel viewModel)
        {
            // Assigned before building because the bindings resolve against DataContext and the
            // initial custom fields read DataContext.AccountType.Id.
            DataContext = viewModel;
            MyBuild();

            // Handlers are attached only after MyBuild, so the custom fields container already
            // exists when any of these events reach the view.
            DataContext.AuthorizationRequest += OnAuthorizationRequest;
            DataContext.ShowConfigUsersRequest += OnShowConfigUsersRequest;
            DataContext.SetPasswordRequest += OnSetPasswordRequest;
            DataContext.ShowCustomFieldsByAccountTypeRequest += OnShowCustomFieldsByAccountTypeRequest;
            DataContext.SavedBusinessAccount += OnSavedBusinessAccount;
            DataContext.ShowClosingAccount += OnShowClosingAccount;

        }

        #region Build
        void MyBuild()
        {

            BuildWindow(new WindowProperties
            {
                Width = 915,
                Height = 499
            });

            SetOrientation(new BoxSettings(ContentOrientation.Vertical));

            // The form and grid are built first and the window buttons last, and ShowAll then
            // displays everything, including whichever custom fields the initial account type
            // produced.
            InitializeMain();
            InitializeButtons();

            ShowAll();
        }

        void InitializeMain()
        {
            #region Defaults
            // Shared layout widths: auxiliaryLebel is given to every left-column label so the
            // entries line up, and ajustWidth is the width of the whole form column.
            var ajustWidth = 44;
            var ajustData = 7;
            var ajustWidthLabel = 4;
            var auxiliaryLebel = 12;
            #endregion

            #region BusinessAccountForm

            // Box stack: an outer horizontal row holds the vertical form column and then the grid.
            // The third push is the row for code and type. Each push is matched by a PopBox: the
            // first closes the code/type row, the one after the buttons line closes the form
            // column, and the last closes the outer row.
            PushNewBox(new BoxSettings(ContentOrientation.Horizontal) { Spacing = 10 });
            PushNewBox(new BoxSettings(ContentOrientation.Vertical) { Width = ajustWidth });
            PushNewBox(new BoxSettings(ContentOrientation.Horizontal));
            #region Account Code

            // An integer entry for the account number; pressing Enter fires Activated, which runs
            // SearchCommand.
            var noteNumberEntrySettings = new EntrySettings("BusinessAccountID", EntryXD.FormatType.Integer)
            {
                Width = ajustData,
                ExtraBindings = new BindableData[] { new BindableEvent("Activated", "SearchCommand") },
            };
            AppendLabelWidgetPair(new LabelSettings(4139) { Width = auxiliaryLebel }, noteNumberEntrySettings);
            #endregion

            #region Account Type 

            // Lists AccountTypes by Description with the selection bound to AccountType. Sensitive
            // follows IsNew, so the type can only be changed while IsNew is true.
            var businessAccountTypeID = new ComboBoxSettings("AccountTypes", "AccountType", "Description")
            {
                ExtraBindings = new BindableProperty[] { new BindableProperty("Sensitive", "IsNew") },
            };
            AppendWidget(new LabelSettings(30562) { Width = ajustWidthLabel});
            AppendWidget(businessAccountTypeID, expand: true);
            #endregion
            PopBox();

            #region Account Name 

            AppendLabelWidgetPair(new LabelSettings(33565) { Width = auxiliaryLebel }, new EntrySettings("Name", EntryXD.FormatType.Text), null);
            #endregion

            #region Description 
            AppendLabelWidgetPair(new LabelSettings(30563) { Width = auxiliaryLebel }, new EntrySettings("Description", EntryXD.FormatType.Text), null);
            #endregion

            #region Balance 

            var businessBalanceLabel = new LabelSettings(30793) { Width = auxiliaryLebel };
            // The balance can be typed only while CanEditBalance is true.
            var businessBalanceEntrySettings = new EntrySettings("Balance", EntryXD.FormatType.Decimal)
            {
                ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanEditBalance") }
            };
            AppendLabelWidgetPair(businessBalanceLabel, businessBalanceEntrySettings, null);

            #endregion

            #region MaxBalance
            AppendLabelWidgetPair(new LabelSettings(31338) { Width = auxiliaryLebel }, new EntrySettings("MaxBalance", EntryXD.FormatType.Decimal), null);
            #endregion

            #region WarningBalance
            AppendLabelWidgetPair(new LabelSettings(31339) { Width = auxiliaryLebel }, new EntrySettings("WarningBalance", EntryXD.FormatType.Decimal), null);
            #endregion

            #region AccountOwner
            // The owner is chosen from Users, shown by Name and bound to AccountOwner.
            AppendLabelWidgetPair(new LabelSettings(38446)
            { Width = auxiliaryLebel }, new ComboBoxSettings("Users", "AccountOwner", "Name"), null);
            #endregion

            #region AccountType Custom Fields

            // The swappable container sits under the owner row and above the password and user
            // buttons.
            InitializeCustomFieldsByAccountType();

            #endregion

            #region Buttons Line

            InitializeFormButtonsLine();

            #endregion

            PopBox();

            #endregion

            #region BusinessAccount Table
            // Appended after the form column is popped, so the grid becomes the second child of
            // the outer horizontal row, beside the form.
            InitializeBusinessAccountGridView();
            #endregion

            PopBox();
        }

        void InitializeBusinessAccountGridView()
        {
            // Binds the rows, the selected row and the column definitions by name; double-clicking
            // a row runs EditCommand.
            var bauGVSettings = new GridViewSettings("BusinessAccountCollection", "SelectedBusinessAccount", "BusinessAccountColumns")
            {
                ExtraBindings = new BindableData[] { new BindableEvent("RowDoubleClicked", "EditCommand") },
            };
            
            AppendWidget(bauGVSettings, true);
        }

        void InitializeButtons()
        {

            // The Delete button is enabled only while CanDeleteBusinessAccount is true. New and
            // Save carry no extra bindings.
            SetWindowButtons(true, "SaveCommand",
                new ButtonSettings(ButtonType.New, "NewCommand", 32, ""),
                new ButtonSettings(ButtonType.Delete, "DeleteCommand", 28, "")
                {
                    ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanDeleteBusinessAccount") },
                },
                new ButtonSettings(ButtonType.Save, "SaveCommand", 31, ""));
        }

        void InitializeCustomFieldsByAccountType()
        {
            // The container is appended once here and then filled for the current account type;
            // later type changes only replace its child.
            AppendWidget(new NativeWidgetSettings(_customFieldsByAccountType));
            BuildCustomFieldsByAccountType(DataContext.AccountType.Id);
        }

        void InitializeFormButtonsLine()
        {
            // A row of three buttons. Set password and configure users expand to share the space,
            // while delete password keeps its natural size and is enabled by
            // CanDeleteBusinessAccountPassword.
            PushNewBox(new BoxSettings(ContentOrientation.Horizontal) { Spacing = 10 });
            AppendWidget(new ButtonSettings(ButtonType.PasswordSetup, "SetPasswordCommand", 46113, ""), true);
            AppendWidget(new ButtonSettings(ButtonType.PasswordSetup, "DeletePasswordCommand", 46432, "")
            {
                ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanDeleteBusinessAccountPassword") }
            }, false, false);
            AppendWidget(new ButtonSettings(ButtonType.PasswordSetup, "ConfigUsersCommand", 46112, "")
            {
                ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanEditConfigUsers") },
            }, true);
            PopBox();
        }
        #endregion

        #region Signals

        /// <summary>
        /// Opens the users configuration for e.BusinessAccount and blocks in Run until it closes.
        /// Exceptions are logged and shown in a message box instead of leaving the handler.
        /// </summary>
        void OnShowConfigUsersRequest(object sender, CreateConfigUsersEventArgs e)
        {
            try
            {
                var configUsersView = new ConfigUsersView(new ConfigUsersViewModel(e.BusinessAccount));

                configUsersView.Run();
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// The selection dialog receives the event args themselves. Handled is set to true only on
        /// an Ok response, and it stays unchanged on any other response or on an exception.
        /// </summary>
        void OnSetPasswordRequest(object sender, PasswordSelectionEventArgs e)
        {
            try
            {
                var passwordView = new PasswordSelectionView(new PasswordSelectionViewModel(e));

                var response = passwordView.Run();

                if (response == (int)ResponseType.Ok)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// Uses only the first entry of HashedCorrectPassword; an empty sequence makes First throw,
        /// which lands in the catch below. Only an Accept response sets both Handled and Result to
        /// true.
        /// </summary>
        void OnAuthorizationRequest(object sender, PasswordSelectionEventArgs e)
        {
            try
            {
                var passwordUI = new PasswordUI(this, e.HashedCorrectPassword.First());

                var response = passwordUI.Run();

                if (response == (int)ResponseType.Accept)
                {
                    e.Handled = true;
                    e.Result = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// The fields are rebuilt before RaiseBusinessAccountInfo is called, so whatever that call
        /// raises reaches the newly created widgets.
        /// </summary>
        void OnShowCustomFieldsByAccountTypeRequest(object sender, ChangeTypeEventArgs e)
        {
            BuildCustomFieldsByAccountType(e.TypeId);
            DataContext.RaiseBusinessAccountInfo();
        }

        /// <summary>
        /// Closes the dialog with Ok when the event carries a saved account and with Cancel when it
        /// is null.
        /// </summary>
        void OnSavedBusinessAccount(object sender, SaveBusinessAccountEventArgs e)
        {
            Respond(e.BusinessAccount != null ? ResponseType.Ok : ResponseType.Cancel);
        }

        #endregion

        #region Custom Fields
        /// <summary>
        /// The old child is removed first so repeated type changes never stack panels. For example,
        /// switching from Cashier to any type other than Bank removes the cashier panel and returns
        /// early, leaving the container empty.
        /// </summary>
        void BuildCustomFieldsByAccountType(int typeId)
        {

            _customFieldsByAccountType.Remove(_customFieldsByAccountType.Child);

            if ((typeId != ((int)BusinessAccountType.Cashier)) && (typeId != ((int)BusinessAccountType.Bank)))
                return;

            var customFields = typeId == ((int)BusinessAccountType.Cashier) ?
                BuildCashierCustomFields() :
                BuildBankCustomFields();

            _customFieldsByAccountType.Add(customFields);
            // Widgets added after the window's ShowAll start hidden in GTK, so the new panel has
            // to be shown explicitly.
            _customFieldsByAccountType.ShowAll();
        }


        /// <summary>
        /// Builds the bank panel: a row with the bank name entry stretched to full width, a 5-pixel
        /// spacer, then a row with a fixed-width Iban entry and a Swift entry that takes the
        /// remaining width.
        /// </summary>
        VBox BuildBankCustomFields()
        {
            var labelSettingsWidth = 12;
            var ajustWidthLabel = 4;
            var bankCustomFieldsContainer = new VBox();

            #region Line1

            var lineBankName = new HBox() { Spacing = 5 };
            lineBankName.PackStart(CreateWidget(new LabelSettings(33372) { Width = labelSettingsWidth }), false, false, 0);
            lineBankName.PackStart(
                CreateWidget(new EntrySettings("Bank", EntryXD.FormatType.Text)),
                true, true, 0);

            bankCustomFieldsContainer.PackStart(lineBankName, true, true, 0);
            var bankSpacer = new BinContainer();
            // A zero width and a 5-pixel height make this an empty vertical gap between the two
            // lines.
            bankSpacer.SetSizeRequest(0, 5);
            bankCustomFieldsContainer.PackStart(bankSpacer, false, false, 0);
            #endregion

            #region Line2

            var lineIBAN = new HBox() { Spacing = 5 };
            lineIBAN.PackStart(CreateWidget(new LabelSettings(33374) { Width = labelSettingsWidth }), false, false, 0);
            lineIBAN.PackStart(CreateWidget(new EntrySettings("Iban", EntryXD.FormatType.Text) { Width = labelSettingsWidth }), false, false, 0);
            lineIBAN.PackStart(CreateWidget(new LabelSettings(33373) { Width = ajustWidthLabel}), false, false, 0);
            lineIBAN.PackStart(CreateWidget(new EntrySettings("Swift", EntryXD.FormatType.Text)), true, true, 0);

            bankCustomFieldsContainer.PackStart(lineIBAN, true, true, 0);

            #endregion

            


            return bankCustomFieldsContainer;
        }

        /// <summary>
        /// Builds the cashier panel from top to bottom: the cashier control combo, a 5-pixel
        /// spacer, the working capital entry, the offline and daily session checkboxes, and a row
        /// with the blind-close and unlock buttons.
        /// </summary>
        VBox BuildCashierCustomFields()
        {
            var ajustWidthLabel = 4;
            var cashAccountCustomFieldsContainer = new VBox();
            #region Line1
            var lineCashierControl = new HBox() { Spacing = 5 };
            lineCashierControl.PackStart(CreateWidget(new LabelSettings(46110) { Width = 12 }), false, false, 0);
            lineCashierControl.PackStart(
                 CreateWidget(new ComboBoxSettings("CashierControlOptions", "CashierControlSelected", "Value")),
                true, true, 0);

            cashAccountCustomFieldsContainer.PackStart(lineCashierControl, true, true, 0);
            var cashierSpacer = new BinContainer();
            cashierSpacer.SetSizeRequest(0, 5);
            cashAccountCustomFieldsContainer.PackStart(cashierSpacer, false, false, 0);
            #endregion

            #region Line2

            var lineCapitalOfGiro = new HBox() { Spacing = 5 };
            lineCapitalOfGiro.PackStart(CreateWidget(new LabelSettings(46109) { Width = 12 }), false, false, 0);
            lineCapitalOfGiro.PackStart(
                CreateWidget(new EntrySettings("WorkingCapital", EntryXD.FormatType.Decimal) { Width = ajustWidthLabel }),
                true, true, 0);

            cashAccountCustomFieldsContainer.PackStart(lineCapitalOfGiro, true, true, 0);

            #endregion

            #region Line3
            // The offline checkbox can be changed only while CanConfigCashierAsOffline is true.
            // Each toggle fires OfflineChanged on the view model.
            cashAccountCustomFieldsContainer.PackStart(
            CreateWidget(
                    new CheckBoxSettings("OfflineCashier", 46119)
                    {
                        ExtraBindings = new BindableData[] {
                            new BindableProperty("Sensitive", "CanConfigCashierAsOffline") ,
                            new BindableEvent("Toggled", "OfflineChanged"),
                        }
                    }),
            true, true, 0);
            #endregion

            #region Line4
            cashAccountCustomFieldsContainer.PackStart(
                CreateWidget(new CheckBoxSettings("DailySession", 46111)),
                true, true, 0);
            #endregion

            #region Line5
            // The two buttons split the row equally, and each is enabled by its own view-model
            // flag.
            var blindCloseLine = new HBox() { Spacing = 5 };
            blindCloseLine.PackStart(CreateWidget(new ButtonSettings(ButtonType.PasswordSetup, "ConfigBlindCloseCommand", 47041, "")
            {
                ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanConfigBlindClose") }
            }), true, true, 0);

            blindCloseLine.PackStart(CreateWidget(new ButtonSettings(ButtonType.PasswordSetup, "UnlockCashierCommand", 47073, "")
            {
                ExtraBindings = new BindableData[] { new BindableProperty("Sensitive", "CanUnlockCashierAccount") }
            }), true, true, 0);

            cashAccountCustomFieldsContainer.PackStart(blindCloseLine, true, true, 0);
            #endregion


            return cashAccountCustomFieldsContainer;
        }

        #endregion
      
        /// <summary>
        /// Opens the closing dialog with a translated title. ShowAll comes before Run so its
        /// widgets are visible while it runs modally.
        /// </summary>
        private void OnShowClosingAccount(object sender, EventArgs e)
        {
            CashierClosingUI closingView = new CashierClosingUI(this, Language.Translate(10168));
            closingView.ShowAll();
            closingView.Run();
        }
    }
}
