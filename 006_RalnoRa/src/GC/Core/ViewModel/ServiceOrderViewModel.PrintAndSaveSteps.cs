using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Business.SMS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The service order screen's lists, menus and the steps of a save: the lock and unlock of an
    /// order, the state change (reason asked, history kept, customer told), the customer's
    /// contract, printing and the documents issued from the order.
    /// </summary>
    public partial class ServiceOrderViewModel
    {
        #region IDataErrorInfo

        public string Error
        {
            get { return string.Empty; }
        }

        public string this[string columnName]
        {
            get
            {
                if (columnName == "CustomerVat" && !string.IsNullOrEmpty(CustomerVat) && !FunctionValidation.ValidateVat(CustomerVat, CustomerCountryCode.Key))
                    return Language.Translate("Identificador inválido!");
                return string.Empty;
            }
        }

        #endregion

        #region Lists

        /// <summary>The states, priorities, equipment brands, models and types and the assistance types offered.</summary>
        private void LoadLists()
        {
            _serviceOrderStatesList = new SimpleObjectProvider<ServiceOrderState>().GetAll();
            _serviceOrderPriorityList = new SimpleObjectProvider<ServiceOrderPriority>().GetAll();
            _equipmentBrandList = new ObservableCollection<EquipmentBrand>(new SimpleObjectProvider<EquipmentBrand>().GetAll());
            _equipmentTypeList = new SimpleObjectProvider<EquipmentType>().GetAll();
            _assistanceTypeList = new SimpleObjectProvider<AssistanceType>().GetAll();
            _defaultTasks = new SimpleObjectProvider<InterventionTask>().GetAll();
            LoadModelList();
        }

        /// <summary>The models of the order's equipment brand (none without a brand).</summary>
        private void LoadModelList()
        {
            EquipmentBrand brand = _serviceOrder?.Equipment?.Brand;
            _equipmentModelList = new ObservableCollection<EquipmentModel>(brand == null ? new List<EquipmentModel>() : _equipPresenter.GetAllModels(brand.KeyId));
            RaisePropertyChanged("EquipmentModelList");
        }

        /// <summary>
        /// The accessories offered: the common ones and those of the equipment's type; with refresh,
        /// the screen is told that both lists changed.
        /// </summary>
        public void LoadAccessories(bool refresh)
        {
            _commonAccessories = _accessoryProvider.GetAll().Where(x => x.IsCommon).ToList();
            _equipmentTypeAccessories = _serviceOrder?.Equipment?.Type?.DefaultAccessories?.ToList() ?? new List<Accessory>();
            AllAccessories = new ObservableCollection<Accessory>(_commonAccessories.Concat(_equipmentTypeAccessories.Where(x => !_commonAccessories.Any(c => c.Description == x.Description))));
            if (refresh)
                RaisePropertyChanged("SelectedAccessories");
        }

        private void GetRmaColumns()
        {
            _rmaColumns = typeof(RMA).GetColumns();
        }

        private void LoadIssuedDocumentsColumns()
        {
            _issuedDocumentsColumns = typeof(SalesDocument).GetColumns();
        }

        /// <summary>The sales documents issued from the order (those whose extra data names it).</summary>
        private void LoadIssuedDocuments()
        {
            _issuedDocuments = new ObservableCollection<SalesDocument>(_isnew ? new List<SalesDocument>() : new ServiceOrderProvider().GetIssuedDocuments(_serviceOrder.Guid));
            RaisePropertyChanged("IssuedDocuments");
        }

        /// <summary>
        /// The order's barcode: "3", the last four digits of its series, its number in seven digits
        /// and the EAN check digit, as BarcodeSearch reads it back.
        /// </summary>
        private void GenerateNewBarcode()
        {
            string code = "3" + (_serviceOrder.SerieId % 10000).ToString("0000") + (_serviceOrder.Number % 10000000).ToString("0000000");
            Barcode = code + BarcodeGenerator.CalculateCheckDigit(code);
        }

        public void SaveExpandersConfig()
        {
            _satExpanderConfig.IsExpandedEntityInfo = _isExpandedEntityInfo;
            _satExpanderConfig.IsExpandedEquipmentInfo = _isExpandedEquipmentInfo;
            _configProvider.Save(_satExpanderConfig);
        }

        #endregion

        #region Menu commands

        /// <summary>A print button per layout of the service order (and its labels).</summary>
        private void BuildPrintMenu()
        {
            var buttons = new List<MenuButton>();
            int i = 0;
            foreach (Layout layout in _layouts)
            {
                buttons.Add(CreateMenuButton("printLayout" + i, layout.Name, layout.Guid.ToString(), "16x16/print.png", "32x32/print.png", PrintLayout));
                i++;
            }
            MenuGroup printGroup = new MenuGroup("PrintGroup", Language.Translate("Imprimir"));
            printGroup.Items.Add(CreateSplitMenuButton("printSO", Language.Translate("Imprimir"), "16x16/print.png", "32x32/print.png", buttons));
            printGroup.Items.Add(CreateMenuButton("printLabels", LayoutProjectType.Label.GetEnumDisplayName(), "labels", "16x16/print.png", "32x32/print.png", p => RequestPrintLabels?.Invoke(this, EventArgs.Empty)));
            Menu.Items[0].Items.Add(printGroup);
        }

        private void PrintLayout(CommandParameter obj)
        {
            Layout layout = _layouts.FirstOrDefault(x => obj != null && x.Guid.ToString() == obj.Action);
            if (layout != null)
                Print(layout, PrintingMode.Print);
        }

        private void Print(Layout layout, PrintingMode mode)
        {
            try
            {
                if (layout.Content == null)
                    _layoutProvider.FillContent(ref layout);
                if (layout.EntityType == typeof(ServiceOrderLabel))
                    PrintEngine.Print(new ServiceOrderLabel(_serviceOrder), layout, new PrintingSetting { PrintMode = mode });
                else
                    PrintEngine.Print(_serviceOrder, layout, new PrintingSetting { PrintMode = mode });
                AfterPrint?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("Aviso"), ex.Message);
            }
        }

        /// <summary>
        /// After a save, the order is printed on its configured layout (the first one when none is
        /// set) unless printing is off or the save was automatic; asked first when so configured.
        /// </summary>
        private void PrintServiceOrder(bool isAutoSave)
        {
            if (isAutoSave || ServiceOrderConfig.PrintServiceOrder == AskLayoutPrint.NeverPrint || _layouts == null)
                return;
            Layout layout = _layouts.FirstOrDefault(x => x.Guid == ServiceOrderConfig.ServiceOrderLayout) ?? _layouts.FirstOrDefault(x => x.EntityType != typeof(ServiceOrderLabel));
            if (layout == null)
                return;
            if (ServiceOrderConfig.PrintServiceOrder == AskLayoutPrint.AlwaysAsk
                && MessageDispatcher.Show(Language.Translate("Deseja imprimir a O.A.T.?"), Title, MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return;
            Print(layout, PrintingMode.Print);
        }

        /// <summary>
        /// A new order (next free number of the series, first state) with the customer, equipment,
        /// contract, assistance type, breakdown and accessories of the current one.
        /// </summary>
        private void DuplicateItem(CommandParameter obj)
        {
            if (!CanCloseRecord())
                return;
            ServiceOrder source = _serviceOrder;
            _serviceOrder = new ServiceOrder
            {
                SerieId = source.SerieId,
                Number = _presenter.GetNextFreeNumber(source.SerieId),
                CreationDate = DateTime.Now,
                DeliveryForecast = DateTime.Now,
                User = SystemSettings.CurrentUser,
                Status = _serviceOrderStatesList.FirstOrDefault() ?? source.Status,
                Priority = source.Priority,
                AssistanceType = source.AssistanceType,
                Designation = source.Designation,
                Entity = source.Entity?.Clone(),
                Equipment = source.Equipment,
                EntityContractId = source.EntityContractId,
                UserResponsible = source.UserResponsible,
                BreakdownDescription = source.BreakdownDescription,
                FormatEquipment = source.FormatEquipment,
                BackupEquipment = source.BackupEquipment,
                EquipmentPassword = source.EquipmentPassword,
                Accessories = new ObservableCollection<Accessory>(source.Accessories)
            };
            _isnew = true;
            _saved = false;
            NewExtraFieldsRegistries();
            SetModel(_serviceOrder);
            LoadIssuedDocuments();
            SelectNewDetail();
            GenerateNewBarcode();
            RaiseProperties();
            UpdateLockGroupServiceOrder();
        }

        /// <summary>
        /// A new order in the current series (the first active series at first), numbered with the
        /// series' next free number.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            int serieId = _serviceOrder.SerieId != 0 ? _serviceOrder.SerieId : (_documentsSeriesList?.FirstOrDefault(x => !x.Inactive)?.Id ?? 0);
            NewServiceOrder(serieId, _presenter.GetNextFreeNumber(serieId));
        }

        /// <summary>Closes the order: it is saved closed, with a "close" entry in its state history.</summary>
        private void LockServiceOrder(CommandParameter obj)
        {
            if (!_isnew && !_serviceOrder.Closed)
                SaveServiceOrder(true, OperationTypes.close, false);
        }

        /// <summary>Reopens a closed order: it is saved open, with a "reopen" entry in its state history.</summary>
        public void UnlockServiceOrder(CommandParameter obj = null)
        {
            if (_isnew || !_serviceOrder.Closed || _serviceOrder.Deleted)
                return;
            _serviceOrder.Closed = false;
            if (!SaveServiceOrder(true, OperationTypes.reopen, false))
                _serviceOrder.Closed = true;
        }

        /// <summary>
        /// Opens the sales document of the chosen type (a quote or an invoice) for the order's
        /// customer, linked to the order; the order must be saved first.
        /// </summary>
        private void IssueDocument(string documentTypeKeyId)
        {
            if (_isnew)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("Aviso"), Language.Translate("Guarde a O.A.T. antes de emitir documentos!"));
                return;
            }
            XConfigDocumentsTypesBE documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId == documentTypeKeyId);
            ViewFactory factory = Services.ViewFactoryService.GetService(typeof(SalesDocumentViewModel));
            if (documentType == null || factory == null)
                return;
            var viewModel = new SalesDocumentViewModel(EDocumentType.Sales, documentType.InvoiceType);
            ItemTransactionDocument document = viewModel.Model;
            if (_serviceOrder.Entity?.KeyId != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(_serviceOrder.Entity.KeyId))
                document.Entity = GlobalVars.GlobalDictionaryEntities[_serviceOrder.Entity.KeyId].Clone();
            document.ExtraInfo.ServiceOrderGuid = _serviceOrder.Guid;
            factory.CreateOrAppendView(viewModel).Show();
        }

        #endregion

        #region Save steps

        /// <summary>A demo licence opens at most MAX_SERVICE_ORDER_COUNT orders.</summary>
        private void CheckMaximumLimitCreatingSOLicenceDemo(ref string errors)
        {
            if (_isnew && SolroMex.IsDemo && new ServiceOrderProvider().Count() >= MAX_SERVICE_ORDER_COUNT)
            {
                errors = (string.IsNullOrEmpty(errors) ? string.Empty : errors + "\n")
                    + Language.Translate("Licença de demonstração: atingido o número máximo de O.A.T.") + " (" + MAX_SERVICE_ORDER_COUNT + ")";
            }
        }

        /// <summary>
        /// A lock or unlock saves as that operation (closing or reopening the order); otherwise a
        /// state that closes orders closes it on this save. (An open order is all that reaches a
        /// save, so a later step that stops the save opens it again.)
        /// </summary>
        private void CheckOverrideStatus(bool overrideStatus, ref OperationTypes opType, OperationTypes operationForOverride)
        {
            if (overrideStatus)
                opType = operationForOverride;
            else if (_serviceOrder.Status.CloseServiceOrder)
                opType = OperationTypes.close;

            if (opType == OperationTypes.close)
                _serviceOrder.Closed = true;
        }

        /// <summary>
        /// A state change into a state that asks a reason asks the screen for it; without an answer
        /// the save does not go on.
        /// </summary>
        private void CheckRequestReasonAndOriginalStatus(ref string stateChangeReason, ref bool canSave, ref OperationTypes opType)
        {
            if (string.IsNullOrEmpty(_serviceOrder.OriginalStatus))
                _serviceOrder.OriginalStatus = _isnew ? string.Empty : _serviceOrder.Status.KeyId;

            if (_isnew || _serviceOrder.OriginalStatus == _serviceOrder.Status.KeyId || !_serviceOrder.Status.RequestReason)
                return;

            var args = new StatusChangeEventArgs();
            RequestStatusChangeReason?.Invoke(this, args);
            if (args.Sucess)
                stateChangeReason = args.ChangeReason;
            else
            {
                canSave = false;
                _serviceOrder.Closed = false;
            }
        }

        /// <summary>A cancelled or ended contract of the customer cannot take the order.</summary>
        private void ValidContractErro(ref bool canSave)
        {
            if (!canSave || _serviceOrder.EntityContractId == 0)
                return;
            EntityContract contract = _entityContract ?? EntityContractPresenter.GetEntityList(false).FirstOrDefault(x => x.Id == _serviceOrder.EntityContractId);
            if (contract != null && (contract.Canceled || contract.EndDate.Date < DateTime.Today))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("Aviso"), Language.Translate("O contrato do cliente está cancelado ou expirado!"));
                canSave = false;
                _serviceOrder.Closed = false;
            }
        }

        /// <summary>The required extra fields of service orders must be filled in.</summary>
        private bool MandatoryExtraFieldsToFillIn(bool overrideStatus)
        {
            FunctionResponse response = ExtraFieldsViewModel.Validate(_serviceOrder);
            if (response.Success)
                return true;
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("Aviso"),
                Language.Translate("Campos obrigatórios por preencher") + ":\n" + string.Join("\n", response.ErrorList));
            _serviceOrder.Closed = false;
            return false;
        }

        /// <summary>The hours the contract's interventions spent (and those left) are kept on the contract.</summary>
        private void UpdateEntityContractHours()
        {
            if (_entityContract == null)
                return;
            _entityContract.UsedHours = new InterventionProvider().GetAllFromEntityContract(_entityContract.Id).Sum(x => x.SpentHours);
            _entityContract.AvailableHours = _entityContract.TotalHours - _entityContract.UsedHours;
            EntityContractPresenter.Save(_entityContract, false);
        }

        /// <summary>
        /// When the order entered a new state, the customer gets the state's SMS and e-mail (to the
        /// addresses the screen picks), as the state is set up.
        /// </summary>
        private void NotifyCustomerAndUserOnStatusChange(OperationTypes operation)
        {
            ServiceOrderStateHistory history = _serviceOrder.StateHistory;
            ServiceOrderState state = _serviceOrder.Status;
            Entity customer = _serviceOrder.Entity;
            if (history == null || customer == null || history.NewState == history.OriginalState || operation == OperationTypes.reopen)
                return;
            string text = (state.SMSText ?? string.Empty).Replace("[CUSTOMER_NAME]", customer.Name);
            try
            {
                string phone = GlobalVars.GlobalDictionaryEntities.ContainsKey(customer.KeyId ?? string.Empty)
                    ? ((IPersonalDataHolder)GlobalVars.GlobalDictionaryEntities[customer.KeyId]).ContactMobilePhoneNumber : customer.Phone1;
                if (state.SendSmsToCustomer && !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(phone))
                    new SmsManager().SendSms(new QuameVel { MessageText = text, PhoneNumbers = new List<string> { phone }, AlfaSender = GlobalVars.GlobalSMSConfig?.AlfaSender });

                if (state.SendEmailToCustomer)
                {
                    var args = new RequestMailSelectionEventArgs(customer);
                    RequestMailSelection?.Invoke(this, args);
                    HtmlMailingEngine engine = new HtmlMailingEngine();
                    if (args.Handled && args.ListMailSelection != null && args.ListMailSelection.Count > 0 && engine.SetEmailConfiguration(FunctionsMailling.ServiceOrder))
                    {
                        MessageEntity message = new MessageEntity { Entity = customer, Layout = new EngineLayout(_serviceOrder.DocIdentifier + " - " + state.Description, text, true) };
                        message.AddRecipients(args.ListMailSelection.ToArray(), RecipientType.Recipients);
                        engine.Send(message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>After a save the lock or unlock button and the closed stamp follow the order.</summary>
        private void UnlockSO(bool overrideStatus, OperationTypes opType)
        {
            UpdateLockGroupServiceOrder();
            RaiseProperties();
            RefreshIsDocumentCanceled?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
