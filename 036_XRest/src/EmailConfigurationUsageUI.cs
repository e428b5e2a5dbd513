/*
 * Provides an editor that assigns, for one entity, an email configuration, a recipient list and a
 * subject and body layout to each mailing function. The constructor first loads the functions, the
 * entity's existing usages and all configurations, then builds the widgets from those lists, then
 * starts a blank record. The two combo boxes are filled in the same order as _functionDictionary
 * and _emailConfigList, so a combo position maps straight to a list entry on load and on save.
 * Activating a grid row loads a clone of its usage into _model; save validates it, writes it
 * through the provider, updates the grid and resets to a new record.
 */
using System;
using Gtk;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class EmailConfigurationUsageUI : CommonFormUI
    {
    	#region Components
        private ComboBoxXD functionComboBox;
        private ComboBoxXD emailConfigComboBox;
        private VBox recipientListVBox;
        private XDctrButtonWT addEmailReciepientButton;
        private Entry txtRecipientEmail;
        private Entry txtSubject;
        private TextView txtViewBody;
        #endregion

        private DataGridList<EmailConfigurationUsageGridItem> _dataGrid;

        #region Constructor
        public EmailConfigurationUsageUI(Window parent, EmailEntityType entitytype, string entityId)
                : base(parent, 1024, 768, "Name", Language.Translate(14455))
        {
            // The error is only stored during construction and shown here, once the window is
            // visible.
            this.Shown += (a, b) =>
            {
                if (!string.IsNullOrWhiteSpace(this.initializationMessageError))
                {
                    MessageDispatcher.Show(initializationMessageError, Language.Translate(65), MessageButton.Ok, MessageImage.Error);
                }
            };

            _entitytype = entitytype;
            _entityId = entityId;

            // This must run before MyBuid because the combo boxes and the grid are built from the
            // lists it fills; on failure those lists are empty, so the form still builds.
            LoadInitValues();
            base.Initialize(CommonFormUI.FormType.DbObjectForm, true);

            MyBuid();

            // Starts in "new" mode; this needs the widgets from MyBuid, because LoadModel writes
            // into them.
            FormButtonNew_Clicked(null);
        }
        #endregion

        #region Loader
        private void LoadInitValues()
        {
            try
            {
                _provider = new EmailConfigurationUsageProvider();
                _recipientList = new List<string>();
                // Enum values are kept in declaration order, so index i in the function combo is
                // _functionDictionary[i].
                var values = Enum.GetValues(typeof(FunctionsMailling));
                _functionDictionary = new List<FunctionsMailling>();
                foreach (FunctionsMailling value in values)
                {
                    _functionDictionary.Add(value);
                }
                // Only usages for this entity type and id are loaded, each wrapped as a grid row.
                var configurationsUsage = _provider.GetAll(this._entitytype, this._entityId);
                _gridData = new List<EmailConfigurationUsageGridItem>();
                foreach (EmailConfigurationUsage configurationUsage in configurationsUsage)
                {
                    _gridData.Add(new EmailConfigurationUsageGridItem(configurationUsage));
                }
                // The order of this list defines the index of every entry in emailConfigComboBox.
                _emailConfigList = (new EmailConfigurationProvider()).GetAll().ToList();
            }
            catch (Exception e)
            {
                // Any failure resets all three lists to empty, even ones already loaded, and keeps
                // the translated error text for the Shown handler.
                this._functionDictionary = new List<FunctionsMailling>();
                this._gridData = new List<EmailConfigurationUsageGridItem>();
                this._emailConfigList = new List<EmailConfiguration>();
                this.initializationMessageError = Language.Translate(45793) + ":" + "\n" + e.Message;
                Log.Write(e);
            }
        }
        #endregion

        #region Builder
        private void MyBuid()
        {
            // Shared width for the right-aligned labels, so the two combo boxes line up.
            int lblWidth = 140;

            HBox hbox;
            VBox vbox;

            HBox hboxFunction;
            HBox hboxEmailConfig;
            HBox hboxRecipientEmailsMessage;
            HBox hboxSubjectMessage;
            HBox hboxBodyMessage;
            HBox hboxNewRecipientEmail;
            ScrolledWindow swRecipients;
            ScrolledWindow swBody;
            Viewport viewRecepients;


            hbox = new HBox(false, 6);
            Content.PackStart(hbox, true, true, 0);

            vbox = new VBox(false, 6);
            hbox.PackStart(vbox, true, true, 0);

            //Filtro de função
            hboxFunction = new HBox(false, 6);
            vbox.PackStart(hboxFunction, false, false, 0);

            Label lblFunction = new Label(Language.Translate(2109) + " :");
            lblFunction.Xalign = 1;
            lblFunction.WidthRequest = lblWidth;
            SkinUtilsUI.Font.SetLabelFont(lblFunction, true, SkinUtilsUI.Font.FontSize.Paragraph1);
           
            hboxFunction.PackStart(lblFunction, false, false, 0);

            // Items come from _functionDictionary in order, which keeps combo index and list index
            // the same.
            functionComboBox = GetNewComboXD(-1, _functionDictionary.Select(x => x.GetEnumDisplayName()).ToArray());
            hboxFunction.PackStart(functionComboBox, true, true, 0);

            //filtro configuração
            hboxEmailConfig = new HBox(false, 6);
            vbox.PackStart(hboxEmailConfig, false, false, 0);

            Label lblEmailConfig = new Label(Language.Translate(31029) + " :");
            lblEmailConfig.Xalign = 1;
            lblEmailConfig.WidthRequest = lblWidth;
            SkinUtilsUI.Font.SetLabelFont(lblEmailConfig, true, SkinUtilsUI.Font.FontSize.Paragraph1);
          
            hboxEmailConfig.PackStart(lblEmailConfig, false, false, 0);

            // Items come from _emailConfigList in order, so save can read the configuration Id by
            // combo index.
            emailConfigComboBox = GetNewComboXD(-1, _emailConfigList.Select(x => x.Description).ToArray());
            hboxEmailConfig.PackStart(emailConfigComboBox, true, true, 0);
            
            hboxRecipientEmailsMessage = new HBox(false, 6);
            vbox.PackStart(hboxRecipientEmailsMessage, false, false, 0);

            hboxRecipientEmailsMessage.PackStart(new HSeparator());
            var labelRecipientEmailsMessage = new Label("<i>" + Language.Translate(45772) + "</i>");
            labelRecipientEmailsMessage.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(labelRecipientEmailsMessage, true, SkinUtilsUI.Font.FontSize.Paragraph1);
        
            hboxRecipientEmailsMessage.PackStart(labelRecipientEmailsMessage, false, false, 0);

            swRecipients = new ScrolledWindow();
            // Fixed height for the recipient area; rows beyond it scroll instead of growing the
            // form.
            swRecipients.HeightRequest = 102;
            swRecipients.ShadowType = ShadowType.In;
            vbox.PackStart(swRecipients, false, false, 0);

            // A VBox cannot scroll by itself in GTK, so it is placed in a Viewport inside the
            // ScrolledWindow.
            viewRecepients = new Viewport();
            swRecipients.Add(viewRecepients);

            recipientListVBox = new VBox(false, 6);
            viewRecepients.Add(recipientListVBox);

            hboxNewRecipientEmail = new HBox(false, 6);
            // Input box for a new recipient; the button beside it validates the text and moves it
            // into the list above.
            txtRecipientEmail = GetNewEntryText("", -1, 100, true);
            hboxNewRecipientEmail.PackStart(txtRecipientEmail, true, true, 0);
            addEmailReciepientButton = GetNewButton("", -1, RalnoRa.Utils.ButtonType.AddNew);
            addEmailReciepientButton.HeightRequest = 27;
            addEmailReciepientButton.Clicked += OnButtonAddRecipientEmail;
            hboxNewRecipientEmail.PackStart(addEmailReciepientButton, false, false, 0);
            vbox.PackStart(hboxNewRecipientEmail, false, false, 0);

            hboxSubjectMessage = new HBox(false, 6);
            vbox.PackStart(hboxSubjectMessage, false, false, 0);

            hboxSubjectMessage.PackStart(new HSeparator());
            var labelSubjectMessage = new Label("<i>" + Language.Translate(14456) + "</i>");
            labelSubjectMessage.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(labelSubjectMessage, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            
            hboxSubjectMessage.PackStart(labelSubjectMessage, false, false, 0);

            txtSubject = GetNewEntryText("", -1, 100, true);
            vbox.PackStart(txtSubject, false, false, 0);

            hboxBodyMessage = new HBox(false, 6);
            vbox.PackStart(hboxBodyMessage, false, false, 0);
            
            hboxBodyMessage.PackStart(new HSeparator());
            var labelBodyMessage = new Label(string.Format("<i><b>" + Language.Translate(14457) + "</b></i>"));
            labelBodyMessage.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(labelBodyMessage, true, SkinUtilsUI.Font.FontSize.Paragraph1);
        
            hboxBodyMessage.PackStart(labelBodyMessage, false, false, 0);

            swBody = new ScrolledWindow();
            swBody.ShadowType = ShadowType.In;
            // The body area is packed to expand, so it takes the remaining height of the left
            // column.
            vbox.PackStart(swBody, true, true, 0);

            txtViewBody = GetNewEntryTextMultiLine("", -1, -1, 500, true);
            txtViewBody.CanFocus = true;
            swBody.Add(txtViewBody);

            var vboxGrid = new VBox(false, 6);
            hbox.PackStart(vboxGrid, true, true, 0);
            
            HBox hboxGridTitle = new HBox(false, 6);
            vboxGrid.PackStart(hboxGridTitle, false, false, 0);

            Label lblGridTitle = new Label();
            lblGridTitle.LabelProp = "Lista de Funções Configuradas";
            lblGridTitle.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(lblGridTitle, true, SkinUtilsUI.Font.FontSize.Paragraph1);
         
            hboxGridTitle.PackStart(lblGridTitle, false, false, 0);
            hboxGridTitle.PackStart(new HSeparator(), true, true, 0);

            //DataGrid
            _dataGrid = new DataGridList<EmailConfigurationUsageGridItem>(_gridData, new[] { 
            Language.Translate(30620) + ",Function,left,140", 
            Language.Translate(12217) + ",EmailConfig,left,40" });
            
            // The grid shows the _gridData list itself; save and delete change that list and then
            // call ReConnectData to refresh it.
            _dataGrid.RowActivated += OnGridRowActivated;
            _dataGrid.SetDataGridLines(TreeViewGridLines.Both);
            _dataGrid.SetSortableAndReordenable(true, true);
            vboxGrid.PackStart(_dataGrid, true, true, 0);

            ShowAll();
        }
        #endregion

        private void OnButtonAddRecipientEmail(XDctrButtonWT button)
        {
            // The input is cleared only when the address is accepted, so a rejected one stays for
            // correction.
            if (AddRecipientEmail(txtRecipientEmail.Text))
            {
                txtRecipientEmail.Text = "";
            }
            
            return;
        }
        
        private void OnButtonRemoveRecipientEmail(XDctrButtonWT button)
        {
            // AddRecipientEmail puts the email entry first in each row, so its text names the list
            // entry; List.Remove drops only the first equal string.
            this._recipientList.Remove(((button.Parent as HBox).Children[0] as EntryXD)
                                       .Text);
            // The whole row is removed, taking its entry and remove button with it.
            recipientListVBox.Remove(button.Parent);
            recipientListVBox.ShowAll();
        }

        private void OnGridRowActivated(object o, RowActivatedArgs args)
        {
            // With no selected row, the editor is left unchanged.
            _selectedItem = _dataGrid.GetSelectedDocument();
            if (_selectedItem == null)
                return;
            
            // _isNew false makes a later save update this usage and replace its grid row instead
            // of adding one.
            _model = _selectedItem.ConfigurationUsage.Clone();
            _isNew = false;
            LoadModel();
        }

        #region Events
        public override void FormButtonSave_Clicked(XDctrButtonWT button)
        {
            try
            {
                // Active below zero means no function is selected; LoadModel produces this when
                // the model's value is not in the list.
                if (functionComboBox.Active < 0)
                {
                    string msg = Language.Translate(45786, Language.Translate(2109));
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(12217), msg);
                    return;
                }

                if (emailConfigComboBox.Active < 0)
                {
                    string msg = Language.Translate(45786, Language.Translate(31029));
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(12217), msg);
                    return;
                }

                // For a new record whose function already appears in the grid, save returns
                // without a message and without writing.
                if (this._gridData.Any(x => x.ConfigurationUsage.Function == this._functionDictionary[this.functionComboBox.Active]) && this._isNew)
                {
                    return;
                }

                // Combo positions are turned back into values through the lists they were built
                // from.
                _model.Function = _functionDictionary[functionComboBox.Active];
                _model.EmailConfigurationId = _emailConfigList[emailConfigComboBox.Active].Id;
                // The list is assigned, not copied; FormButtonNew_Clicked later replaces
                // _recipientList with a new list instead of clearing it, so the saved model keeps
                // these recipients.
                _model.Recipients = this._recipientList;
                
                if (this._model.Layout == null)
                    this._model.Layout = new EngineLayout();
                
                this._model.Layout.Subject = this.txtSubject.Text;
                // A missing text view or buffer is saved as an empty body.
                this._model.Layout.Content = this.txtViewBody?.Buffer?.Text ?? "";
   
                // The grid changes only if the provider reports success.
                if (this._provider.Save(this._model, this._isNew))
                {
                    if (this._isNew)
                    {
                        this._gridData.Add(new EmailConfigurationUsageGridItem(this._model));
                    }
                    else
                    {
                        // A fresh wrapper replaces the selected row, so its display strings are
                        // recomputed from the saved model.
                        this._gridData[_gridData.IndexOf(_selectedItem)] = new EmailConfigurationUsageGridItem(this._model);
                    }
                    this._dataGrid.ReConnectData();
                    // After a successful save the editor goes back to a blank new record.
                    this.FormButtonNew_Clicked(null);
                    this._dataGrid.ShowAll();
                }
                
            }
            catch (Exception e)
            {
                // Any exception shows a generic error dialog and is logged; the grid and the
                // editor stay as they were.
                MessageDispatcher.Show(Language.Translate(45794), Language.Translate(65), MessageButton.Ok, MessageImage.Error);
                RalnoRa.Utils.Log.Write(e);
            }
        }

        public override void FormButtonNew_Clicked(XDctrButtonWT button)
        {
            this._model = new EmailConfigurationUsage();
            this._model.EntityType = this._entitytype;
            this._model.EntityId = this._entityId;
            this._isNew = true;
            this._recipientList = new List<string>();
            this.LoadModel();
                     
        }

        public override void FormButtonDelete_Clicked(XDctrButtonWT button)
        {
            if (_model == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", "");
                return;
            }
            try
            {
                // Deletes the usage behind the last activated row.
                var dataItem = _gridData[_gridData.IndexOf(_selectedItem)];
                if (dataItem != null && dataItem.ConfigurationUsage != null)
                {
                    // The row is removed from the grid and the editor reset only when the provider
                    // reports that the delete succeeded.
                    if (_provider.Delete(dataItem.ConfigurationUsage))
                    {
                        this._gridData.Remove(dataItem);
                        this._dataGrid.ReConnectData();
                        this.FormButtonNew_Clicked(null);
                    }
                    
                }
            }
            catch (Exception e)
            {
                MessageDispatcher.Show(Language.Translate(45794), Language.Translate(65), MessageButton.Ok, MessageImage.Error);
                Log.Write(e);
            }
        }
        #endregion

        #region Load and Save
        private void LoadModel()
        {
            // IndexOf and FindIndex return -1 for values not in the lists, which leaves that combo
            // unselected and makes save stop with a warning.
            functionComboBox.Active = this._functionDictionary.IndexOf(_model.Function);
            emailConfigComboBox.Active = this._emailConfigList.FindIndex(x => x.Id == _model.EmailConfigurationId);
            // Rows and _recipientList are emptied first, because AddRecipientEmail adds each
            // stored recipient back to both.
            this.ClearRecipients();
            
            if (this._model.Recipients != null && this._model.Recipients.Count > 0)
            {
                foreach (var recipient in _model.Recipients)
                {
                    // A stored address that fails IsEmail shows a warning and is left out of the
                    // list.
                    this.AddRecipientEmail(recipient);
                }
            }
            
            // A model without a layout clears the subject and body, so no text remains from the
            // previous record.
            if (this._model.Layout != null)
            {
                this.txtSubject.Text = this._model.Layout.Subject;
                this.txtViewBody.Buffer.Text = this._model.Layout.Content;
            }
            else
            {
                this.txtSubject.Text = string.Empty;
                this.txtViewBody.Buffer.Text = string.Empty;
            }
            
        }

        private bool AddRecipientEmail(string recipientEmail)
        {
            // Invalid input shows a warning and returns false, adding neither a row nor a list
            // entry.
            if (!recipientEmail.IsEmail())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(62), Language.Translate(20155));
                return false;
            }
            
            // Each row holds the address entry first and the remove button second;
            // OnButtonRemoveRecipientEmail depends on this order.
            HBox hbox = new HBox();
            hbox.HeightRequest = 27;
            EntryXD recipientEmailEntry = GetNewEntryText(recipientEmail, -1, 100, false);
            recipientEmailEntry.HeightRequest = 27;
            hbox.PackStart(recipientEmailEntry, true, true, 0);
            XDctrButtonWT removeButton = GetNewButton("", -1, RalnoRa.Utils.ButtonType.RemoveTo);
            removeButton.Clicked += OnButtonRemoveRecipientEmail;
            removeButton.HeightRequest = 27;
            hbox.PackStart(removeButton, false, false ,0);
            recipientListVBox.PackStart(hbox, false, false, 0);
            recipientListVBox.ShowAll();
            // The address is added to the list only after its row exists, so the rows and the list
            // stay in step.
            this._recipientList.Add(recipientEmail);
            return true;


        }

        private void ClearRecipients()
        {
            // Removes children from last to first, so each index still points to a child that has
            // not been removed yet.
            for (var i = recipientListVBox.Children.Count(); i > 0; i--)
            {
                recipientListVBox.Remove(recipientListVBox.Children[i-1]);
            }
            // Clears the list in place; FormButtonNew_Clicked gives it a new list before this
            // runs.
            this._recipientList.Clear();
        }

        #endregion

        #region Members
        /// <summary>
        /// Entity type and id are set by the constructor; they filter the loaded usages and are
        /// copied into every new model.
        /// </summary>
        private EmailEntityType _entitytype;
        private string _entityId;

        /// <summary>
        /// The usage being edited: a new instance, or a clone of the activated row's usage.
        /// </summary>
        private EmailConfigurationUsage _model;
        /// <summary>
        /// Last activated row, used to find the item to replace on save or to delete.
        /// </summary>
        private EmailConfigurationUsageGridItem _selectedItem;
        /// <summary>
        /// Tells the provider whether to insert or update, and limits the duplicate-function check
        /// to new records.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Addresses currently shown as rows, in the order they were added; save passes this list
        /// to the model.
        /// </summary>
        private List<string> _recipientList;
        
        private EmailConfigurationUsageProvider _provider;
        private List<EmailConfigurationUsageGridItem> _gridData;

        /// <summary>
        /// All FunctionsMailling values in declaration order, in step with functionComboBox.
        /// </summary>
        private List<FunctionsMailling> _functionDictionary;
        private List<EmailConfiguration> _emailConfigList;
        /// <summary>
        /// Set only when LoadInitValues fails, and shown by the Shown handler.
        /// </summary>
        private string initializationMessageError;
    
        #endregion

	}
}
