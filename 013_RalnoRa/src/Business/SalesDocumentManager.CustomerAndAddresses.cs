/*
 * Assigns a customer or supplier entity to the sales document held in _document and derives the
 * header fields that depend on it. SetEntity is the entry point: it checks CanSetEntity, puts a
 * clone of the entity and its balance on the document, then runs the private helpers in a fixed
 * order for address, salesman, tax region, payment mode and type, line discount and supplier item
 * data, before counting pending documents and raising change notifications for bound views. The
 * helpers share state through _document, _customerLineDiscount, _itemSupplierData and the
 * suspended and advancement counters. The setters further down change one document field each, and
 * most raise a notification only when the value really changed.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.License;
using Dapper;
using Dapper.Contrib.Extensions;
using RalnoRa.Loyalty_Processor;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        #region Events from other classes

        /// <summary>
        /// Every path returns true, including the early exit when CanSetEntity rejects the entity,
        /// so the result does not tell the caller whether the customer changed.
        /// </summary>
        public bool SetEntity(Entity entity, bool forceUpdate = false)
        {
            if (!CanSetEntity(entity, forceUpdate))
                return true;

            // Taken before _document.Account is overwritten; SetCustomerLineDiscount uses it to
            // leave discounts alone when the same entity is chosen again, for example through
            // forceUpdate.
            var sameEntity = entity.KeyId == _document.Account.KeyId;

            // The helpers below work on the result of entity.Clone() rather than on the argument,
            // and HandleDiscountsTarget runs before anything reads the discount.
            var tempCustomer = entity.Clone();
            HandleDiscountsTarget(tempCustomer);

            var ep = new EntityProvider(_context);
            // A balance is fetched only for a KeyId other than "0"; with "0" the clone keeps
            // whatever Balance and BalanceData it already held.
            if (tempCustomer.KeyId != "0")
            {
                tempCustomer.BalanceData = ep.GetEntityBalance(tempCustomer.KeyId);
                tempCustomer.Balance = tempCustomer.BalanceData.Balance;
            }
            // Account gets a further clone, while Entity gets tempCustomer itself; SetTaxRegion is
            // later passed _document.Entity, which is that same object.
            _document.Account = tempCustomer.Clone();
            _document.Entity = tempCustomer;

            LoyaltyCancelHoldMovement(); //Just in case

            if (GlobalVars.IsLoyaltySystemActive)
            {
                // The subscriber balance is loaded only for a valid subscriber on an invoice
                // document type; in every other case the processor's balance and campaigns are
                // reset.
                if (LoyaltyProcessor.Current.ValidateSubscriber(_document.Entity) && _document.TypeEntity.IsInvoice())
                    GetLoyaltySubscriberBalanceNewTask();
                else
                {
                    LoyaltyProcessor.Current.ResetBalanceAndCampaigns();
                }
            }

            // Address and salesman are set before the tax region, whose result regionUpdated is
            // passed on to UpdateDetailsForCustomer.
            SetAddress(tempCustomer);
            SetSalesman(tempCustomer);

            var regionUpdated = SetTaxRegion(_document.Entity);

            string invoiceType = _document.TypeEntity.InvoiceType;

            SetPaymentModeAndType(tempCustomer, invoiceType);
            SetCustomerLineDiscount(sameEntity, tempCustomer, invoiceType);

            // Called with its default argument, so on purchase documents the supplier item codes
            // of the existing details are rewritten for the new entity; other document types skip
            // it.
            LoadItemSupplierInfo();
            UpdateDetailsForCustomer(false, regionUpdated);

            // The pending-document counts are only looked up for a new document; for an existing
            // one both counters are zeroed.
            if (_document.IsNew)
            {
                if (IsSale)
                    GetAdvancementDocumentCount(_document.EntityId);
                else
                    _advancementDocumentCount = 0;

                if (!IsStock)
                    GetSuspendedDocumentCount(_document.EntityId);

                // Item contracts are loaded only when the CustomerAgreements module is licensed
                // and the invoice type is not "NC".
                if (SolroMex.IsModuleActive(LicenseModules.CustomerAgreements) && _document.TypeEntity.InvoiceType != "NC")
                {
                    _itemContractManager.SetItemContracts(_document.Entity);
                }
            }
            else
            {
                _advancementDocumentCount = 0;
                _suspendedDocumentCount = 0;
            }

            if (_document.TypeEntity.DocumentType == (int)EDocumentType.Sales)
            {
                // IsPublicEntity is true only when HoldingTaxType equals HoldingTaxTypes.Public.
                _document.ExtraInfo.IsPublicEntity = tempCustomer.HoldingTaxType == (int)HoldingTaxTypes.Public;
                // The invoice entity becomes the related entity only when one exists and is a
                // customer; otherwise it is cleared so none is kept from the entity chosen before.
                if (tempCustomer.RelatedEntity != null &&
                    _document.ExtraInfo != null && tempCustomer.RelatedEntity.IsCustomer)
                {
                    _document.ExtraInfo.InvoiceEntity = tempCustomer.RelatedEntity;
                }
                else
                {
                    _document.ExtraInfo.InvoiceEntity = null;
                }

                // Contracts are applied first and Calculate runs afterwards, so the totals reflect
                // any prices the contracts changed.
                if (_itemContractManager != null)
                {
                    _itemContractManager.ApplyEntityContracts(this);
                    Calculate();
                }

                _detailManager.ResetAdvancedDiscountDetailSettings(_document.Details.Count > 0);

                RaisePropertyChanged("InvoiceEntityKeyId");
                RaisePropertyChanged("InvoiceEntityName");
            }

            // Receives the original entity rather than the clone, and reads its AddressList.
            SetLoadUnloadPlace(entity);

            // Bindings identify properties by these strings, so renaming a property means updating
            // the matching name here.
            RaisePropertyChanged("CurrentDocument.Account");
            RaisePropertyChanged("AccountId");
            RaisePropertyChanged("Model");
            RaisePropertyChanged("LoadPlaceCountry");
            RaisePropertyChanged("UnLoadPlaceCountry");
            RaisePropertyChanged("UnloadPlaceNullAddress");
            RaisePropertyChanged("LoadPlaceNullAddress");
            RaisePropertyChanged("PaymentModeId");
            RaisePropertyChanged("PaymentTypeId");
            RaisePropertyChanged("TaxRegion");
            RaisePropertyChanged("CustomerVat");
            RaisePropertyChanged("CustomerCountryCode");
            RaisePropertyChanged("CustomerDocumentEditEnable");
            RaisePropertyChanged(nameof(CustomerPhoto));
            RaisePropertyChanged("CustomerNameHolder");
            RaisePropertyChanged("CustomerBalance");
            RaisePropertyChanged("CustomerLoyaltyPoints");
            RaisePropertyChanged("CustomerPoints");
            RaisePropertyChanged("ShowLoyaltyDiscount");

            // Raised last, after every field and notification is updated; with no subscribers the
            // null-conditional call does nothing.
            if (!string.IsNullOrEmpty(tempCustomer.WarningMessage))
            {
                ShowEntityWarningMessage?.Invoke(this, new EntityWarningMessageEventArgs(tempCustomer));
            }

            return true;
        }

        /// <summary>
        /// Does nothing for invoice type "NC" or when the same entity is chosen again. With
        /// CustomerLineDiscount configured, the customer discount is stored and applied to the last
        /// new detail, except on stock or purchase documents with KeyId "0", where the stored value
        /// becomes 0. Without it, the stored line discount is 0 and the discount goes to the header
        /// percentage. Example: Discount 5 with the setting on gives _customerLineDiscount 5 and
        /// discount 1 of the last new detail set to 5.
        /// </summary>
        private void SetCustomerLineDiscount(bool sameCustomer, Entity tempCustomer, string invoiceType)
        {
            if (invoiceType != "NC" && !sameCustomer)
            {
                if (GlobalVars.GlobalXConfigBE.CustomerLineDiscount)
                {
                    if (IsStockOrPurchaseDocument() && tempCustomer.KeyId == "0")
                    {
                        _customerLineDiscount = 0;
                        return;
                    }

                    _customerLineDiscount = tempCustomer.Discount;
                    ApplyCustomerLineDiscountToLastDetail(tempCustomer.Discount);
                }
                else
                {
                    _customerLineDiscount = 0;
                    UpdateHeaderDiscountPercentage(tempCustomer.Discount);
                }
            }
        }

        private void ApplyCustomerLineDiscountToLastDetail(decimal discount)
        {
            // Only the last detail is touched, and only while its State is New; details already
            // processed keep their discounts.
            if (_document.Details.Count > 0 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
            {
                var lastDetail = _document.Details[_document.Details.Count - 1];
                // Init points the detail manager at that detail, which SetDiscountPercentage1 then
                // changes.
                _detailManager.Init(lastDetail, false, true);
                _detailManager.SetDiscountPercentage1(discount);
            }
        }

        private void SetLoadUnloadPlace(Entity entity)
        {
            // Runs only for new documents whose type has an unload place.
            if (_document.IsNew && _document.TypeEntity.HasUnloadPlace())
            {
                // SwapLoadAndUnloadAddress picks which place is cleared; the default shipment
                // address, when one exists, always goes to the unload place. Example: a stock
                // document of a type other than "GAF", "GDF" or "NGT" gets an empty load place,
                // and its unload place becomes the default shipment address.
                if (SwapLoadAndUnloadAddress)
                    SetLoadPlace(new Address());
                else
                    SetUnloadPlace(new Address());

                // Takes the first address flagged DefaultShipmentAddress; a null AddressList gives
                // null, and the unload place is then left as set above.
                var defaultShippingAddress = entity.AddressList?.FirstOrDefault(x => x.DefaultShipmentAddress);
                if (defaultShippingAddress != null)
                    SetUnloadPlace(defaultShippingAddress.ToAddress());
            }
        }

        private void SetSalesman(Entity tempCustomer)
        {
            // The customer's own salesman takes precedence over the default salesman of its sales
            // zone; when neither is set, the document salesman is not changed.
            if (tempCustomer.SalesMan != 0)
            {
                SetSalesmanId(tempCustomer.SalesMan);
            }
            else if (tempCustomer.SalesZoneId != 0)
            {
                var salesZone = GlobalVars.GlobalListSalesZones.FirstOrDefault(x => x.Id == tempCustomer.SalesZoneId);
                // A zone without a DefaultSalesmanId, or a zone id missing from
                // GlobalListSalesZones, also leaves the salesman unchanged.
                if (salesZone != null && salesZone.DefaultSalesmanId != 0)
                {
                    SetSalesmanId(salesZone.DefaultSalesmanId);
                }
            }
        }

        private void SetAddress(Entity tempCustomer)
        {
            // Null postal code, state, city and country become empty strings; Line1 joins the
            // street, complement and port number through AddressUtils.FormatAddress.
            var fShippingAddress = new Address()
            {
                Line1 = AddressUtils.FormatAddress(_context, tempCustomer.Address, tempCustomer.Complement, tempCustomer.PortNumber, tempCustomer.Country),
                PostalCode = tempCustomer.PostalCode ?? string.Empty,
                StateOrProvince = tempCustomer.State ?? string.Empty,
                City = tempCustomer.City ?? string.Empty,
                Country = tempCustomer.Country ?? string.Empty
            };
            // Calls the public SetAddress(Address) overload, which only writes and notifies when
            // the value differs.
            SetAddress(fShippingAddress);
        }

        private bool CanSetEntity(Entity entity, bool forceUpdate)
        {
            // && binds tighter than ||, so this reads entity != null && (forceUpdate ||
            // ((different KeyId || entity.IsNew) && CanChangeCustomer(entity))). With forceUpdate
            // true, the same entity passes and CanChangeCustomer is never called.
            return entity != null && (forceUpdate || (entity.KeyId != _document.Entity.KeyId || entity.IsNew) &&
                CanChangeCustomer(entity));
        }

        public void SetExtraAddress(SalesDocument tempDoc, Entity docEntity)
        {
            // Does nothing unless tempDoc names a non-zero EntityAddressId that matches an Id in
            // the entity's AddressList.
            if (tempDoc.EntityAddressId != 0 && docEntity.AddressList != null && docEntity.AddressList.Count > 0)
            {
                var eAddress = docEntity.AddressList.FirstOrDefault(x => x.Id == tempDoc.EntityAddressId);
                if (eAddress != null)
                {
                    var fAddress = eAddress.ToAddress();

                    // The address comes from the matched entity entry, while the load and unload
                    // places are copied from tempDoc.
                    SetAddress(fAddress);
                    SetLoadPlace(tempDoc.LoadPlace);
                    SetUnloadPlace(tempDoc.UnloadPlace);

                    RaisePropertyChanged("CurrentDocument.Account");
                    RaisePropertyChanged("AccountId");
                    RaisePropertyChanged("Model");
                    RaisePropertyChanged("LoadPlaceCountry");
                    RaisePropertyChanged("UnLoadPlaceCountry");
                    RaisePropertyChanged("UnloadPlaceNullAddress");
                    RaisePropertyChanged("LoadPlaceNullAddress");
                    RaisePropertyChanged("CustomerCountryCode");
                    RaisePropertyChanged("CustomerNameHolder");
                }
            }
        }

        public void GetSuspendedDocumentCount(string entityKeyId)
        {
            var documentProvider = new SalesDocumentProvider(_context);
            // The count is scoped to the document's type and series as well as the entity.
            _suspendedDocumentCount = documentProvider.GetSuspendedDocumentsCount(_document.Type, _document.Series, entityKeyId);
        }

        public void GetAdvancementDocumentCount(string entityKeyId)
        {
            var documentProvider = new SalesDocumentProvider(_context);

            // The counter is zero for non-fiscal sale documents, for advancement document types
            // themselves and when no configured document type is an advancement; only otherwise is
            // the provider queried.
            if (!_document.TypeEntity.IsFiscalSaleDocument(false))
            {
                _advancementDocumentCount = 0;
                return;
            }

            if (_document.TypeEntity.IsAdvancement)
            {
                _advancementDocumentCount = 0;
                return;
            }

            if (GlobalVars.GlobalListXConfigDocumentsTypes.Exists(x => x.IsAdvancement))
                _advancementDocumentCount = documentProvider.GetAdvancementDocumentCount(entityKeyId);
            else
                _advancementDocumentCount = 0;
        }

        /// <summary>
        /// Chooses a payment mode and type in one of three branches keyed on MoveSetting and
        /// invoice type. Each branch looks up the mode by the customer's DefaultPaymentMode, where
        /// 0 is looked up as id 1. Falling back to _paymentTypeList[0] assumes the list is not
        /// empty.
        /// </summary>
        private void SetPaymentModeAndType(Entity tempCustomer, string invoiceType)
        {
            PaymentTypeBE paymentType = null;
            // Cash documents need a type that sends to the checking account: the customer's
            // default is kept only if it does, then the first such type is used, then the first
            // type in the list.
            if (_document.TypeEntity.MoveSetting == (int)MoveSetting.Cash)
            {
                var paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x =>
                    x.Id == (tempCustomer.DefaultPaymentMode == 0 ? 1 : tempCustomer.DefaultPaymentMode));

                // The mode found is applied only for a KeyId other than "0".
                if (paymentMode != null && tempCustomer.KeyId != "0")
                    SetPaymentMode(paymentMode);

                if (tempCustomer.DefaultPaymentType > 0)
                {
                    paymentType = _paymentTypeList.FirstOrDefault(x => x.Id == tempCustomer.DefaultPaymentType);

                    if (paymentType != null && !paymentType.SendToCheckingAccount)
                        paymentType = null;
                }

                if (paymentType == null)
                {
                    paymentType = _paymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount);
                }

                if (paymentType != null)
                    SetPaymentType(paymentType);
                else
                    SetPaymentType(_paymentTypeList[0]);
            }
            else if (invoiceType.Equals("FR") || _document.TypeEntity.MoveSetting == (int)MoveSetting.Settled)
            {
                // Invoice type "FR" or Settled documents: a mode with IncrementDays 0 keeps the
                // customer's default type when one is set; any other mode is replaced by the first
                // mode with IncrementDays 0, and the type by one that does not send to the
                // checking account.
                var paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x =>
                    x.Id == (tempCustomer.DefaultPaymentMode == 0 ? 1 : tempCustomer.DefaultPaymentMode));

                if (paymentMode != null && tempCustomer.KeyId != "0")
                    SetPaymentMode(paymentMode);

                // When the mode has IncrementDays 0 and the customer has no DefaultPaymentType, no
                // payment type is set in this branch.
                if (paymentMode != null && paymentMode.IncrementDays == 0)
                {
                    if (tempCustomer.DefaultPaymentType > 0)
                    {
                        paymentType = _paymentTypeList.FirstOrDefault(x =>
                            x.Id == tempCustomer.DefaultPaymentType);

                        if (paymentType != null && tempCustomer.KeyId != "0")
                            SetPaymentType(paymentType);
                        else
                            SetPaymentType(_paymentTypeList[0]);
                    }
                }
                else
                {
                    paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                    if (paymentMode != null)
                        SetPaymentMode(paymentMode);

                    paymentType = _paymentTypeList.FirstOrDefault(y => y.Id == tempCustomer.DefaultPaymentType);

                    // A missing default type, or one that sends to the checking account, is
                    // replaced by the first type that does not.
                    if (paymentType == null || (paymentType != null && paymentType.SendToCheckingAccount))
                    {
                        paymentType = _paymentTypeList.FirstOrDefault(y => !y.SendToCheckingAccount);
                    }

                    if (paymentType != null && tempCustomer.KeyId != "0")
                        SetPaymentType(paymentType);
                    else
                        SetPaymentType(_paymentTypeList[0]);
                }
            }
            else
            {
                // All other documents: the customer's mode, or for KeyId "0" or a missing mode the
                // first mode with IncrementDays 0.
                var paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x =>
                    x.Id == (tempCustomer.DefaultPaymentMode == 0 ? 1 : tempCustomer.DefaultPaymentMode));

                if (paymentMode != null && tempCustomer.KeyId != "0")
                    SetPaymentMode(paymentMode);
                else
                {
                    paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                    if (paymentMode != null)
                        SetPaymentMode(paymentMode);
                }

                // A customer default type wins; otherwise the terminal's document defaults are
                // read, and only with no config or a PaymentTypeId of 0 do the rules per invoice
                // type below apply.
                if (tempCustomer.DefaultPaymentType > 0)
                {
                    paymentType = _paymentTypeList.FirstOrDefault(x => x.Id == tempCustomer.DefaultPaymentType);

                    if (paymentType != null)
                        SetPaymentType(paymentType);
                }
                else
                {
                    DocDefaultsConfig defaultsConfig = CurrentTerminal.GetDocDefaultsConfig(_document.Type);

                    if (defaultsConfig == null || defaultsConfig.PaymentTypeId == 0)
                    {
                        // "FT" and "NC" take the first type that sends to the checking account;
                        // "FS" repeats the rules of the "FR" or Settled branch; other invoice
                        // types leave the type as it is.
                        if (invoiceType.Equals("FT") || invoiceType.Equals("NC"))
                        {
                            paymentType = _paymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount);

                            if (paymentType != null)
                                SetPaymentType(paymentType);
                        }
                        else if (invoiceType.Equals("FS"))
                        {
                            paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x =>
                                x.Id == (tempCustomer.DefaultPaymentMode == 0 ? 1 : tempCustomer.DefaultPaymentMode));

                            if (paymentMode != null && tempCustomer.KeyId != "0")
                                SetPaymentMode(paymentMode);

                            if (paymentMode != null && paymentMode.IncrementDays == 0)
                            {
                                if (tempCustomer.DefaultPaymentType > 0)
                                {
                                    paymentType = _paymentTypeList.FirstOrDefault(x =>
                                        x.Id == tempCustomer.DefaultPaymentType);

                                    if (paymentType != null && tempCustomer.KeyId != "0")
                                        SetPaymentType(paymentType);
                                    else
                                        SetPaymentType(_paymentTypeList[0]);
                                }
                            }
                            else
                            {
                                paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                if (paymentMode != null)
                                    SetPaymentMode(paymentMode);

                                paymentType = _paymentTypeList.FirstOrDefault(y => y.Id == tempCustomer.DefaultPaymentType);

                                if (paymentType == null || (paymentType != null && paymentType.SendToCheckingAccount))
                                {
                                    paymentType = _paymentTypeList.FirstOrDefault(y => !y.SendToCheckingAccount);
                                }

                                if (paymentType != null && tempCustomer.KeyId != "0")
                                    SetPaymentType(paymentType);
                                else
                                    SetPaymentType(_paymentTypeList[0]);
                            }
                        }
                    }
                }

                // Final check for this branch: a mode with IncrementDays above 0 needs a type that
                // sends to the checking account, preferably one that issues neither a direct debit
                // nor a bank receipt.
                if (_document.PaymentMode != null && _document.PaymentMode.IncrementDays > 0 && !_document.PaymentType.SendToCheckingAccount)
                {
                    paymentType = _paymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount && !y.IssueDirectDebit && !y.IssueBankReceipt());
                    if (paymentType == null)
                        paymentType = _paymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount);

                    if (paymentType != null)
                        SetPaymentType(paymentType);

                    if (paymentType != null)
                        SetPaymentType(paymentType);
                }
            }
        }

        /// <summary>
        /// Reloads the supplier data without rewriting the existing details' supplier codes, though
        /// the details view is still refreshed.
        /// </summary>
        public void LoadItemSupplierData()
        {
            LoadItemSupplierInfo(false);
        }

        /// <summary>
        /// Only purchase documents do anything here; for other types _itemSupplierData keeps its
        /// previous contents and no refresh is raised.
        /// </summary>
        private void LoadItemSupplierInfo(bool updateDocumentDetailSupplierInfo = true)
        {
            if (DocType == EDocumentType.Purchase)
            {
                var itemSupplierProvider = new ItemSupplierProvider(_context);
                // Replaces _itemSupplierData with every item record of the current entity, which
                // UpdateDetailSupplierInfo later searches.
                _itemSupplierData = itemSupplierProvider.GetAllFromSupplier(_document.Entity.KeyId);

                if (updateDocumentDetailSupplierInfo)
                {
                    if (_itemSupplierData != null && _itemSupplierData.Count > 0)
                    {
                        foreach (var detail in _document.Details)
                        {
                            UpdateDetailSupplierInfo(detail);
                        }
                    }
                }

                OnRefreshDetails();
            }
        }

        public void UpdateDetailSupplierInfo(SalesDocumentDetail detail)
        {
            // Returns without changes for non-purchase documents or when no supplier data is
            // loaded.
            if (DocType != EDocumentType.Purchase || _itemSupplierData == null || _itemSupplierData.Count <= 0)
                return;
            // The listed item types and types 22 and 23 keep their current supplier fields.
            switch (detail.Item.ItemType)
            {
                case (int)ItemType.ShipmentCosts:
                case (int)ItemType.comment:
                case (int)ItemType.ReturnablePackage:
                case (int)ItemType.EcoTax:
                case 22:
                case 23:
                    return;
                default:
                    break;
            }

            // Cleared before the lookup, so a detail with no match ends with a null
            // SupplierItemKeyId and IsNewSupplierItemKeyId true.
            detail.SupplierItemKeyId = null;
            detail.IsNewSupplierItemKeyId = true;
            string attributeskey = string.Empty;
            if (detail.AttributesInfo != null && detail.AttributesInfo.Attributes != null) attributeskey = ItemAttributeElement.GetKey(detail.AttributesInfo.Attributes);
            // Item ids are compared ignoring case, and a null AttributeKey counts as an empty key,
            // so a detail without attributes matches a supplier row with a null or empty key.
            var itemSupplier = _itemSupplierData.FirstOrDefault(x => x.ItemId.Equals(detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase) && (x.AttributeKey == null ? "" : x.AttributeKey) == attributeskey);
            if (itemSupplier != null)
            {
                detail.SupplierItemKeyId = itemSupplier.SupplierItemId;
                detail.IsNewSupplierItemKeyId = false;
            }
        }

        /// <summary>
        /// Holds the value stored by SetCustomerLineDiscount; it is 0 when line discounts are not
        /// configured.
        /// </summary>
        public decimal CustomerLineDiscount
        {
            get { return _customerLineDiscount; }
        }

        #endregion

        #region Properties Change

        /// <summary>
        /// C# cannot pass a property by ref, so the current value is copied to a local for
        /// SetProperty and written back only when SetProperty returns true.
        /// </summary>
        public bool SetAddress(Address address)
        {
            var tempCurrent = _document.Address;
            if (SetProperty(ref tempCurrent, address))
            {
                _document.Address = tempCurrent;
                RaisePropertyChanged("CurrentDocument.Address");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only active employees whose Profile is not User qualify; an unknown or ineligible id
        /// returns false and leaves the salesman unchanged.
        /// </summary>
        public bool SetSalesmanId(int id)
        {
            var sm = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == id && x.Profile != UserProfile.User && !x.Inactive);
            return (sm != null && SetSalesman(sm));
        }

        /// <summary>
        /// Returns false when the salesman already matches, so the details and notifications are
        /// only updated on a real change.
        /// </summary>
        public bool SetSalesman(UserBE salesman)
        {
            if (salesman != null && _document != null && _document.SalesManId != salesman.Id)
            {
                _document.SalesManId = salesman.Id;
                _document.SalesMan = salesman;
                // Pushes the new SalesManId to the document details.
                UpdateDetailsSalesmanId();

                RaisePropertyChanged(nameof(SalesmanId));
                RaisePropertyChanged(nameof(SalesmanName));
                RaisePropertyChanged(nameof(SalesmanIdPos));
                RaisePropertyChanged(nameof(SalesmanNamePos));
                RaisePropertyChanged(nameof(SalesmanPhoto));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same employee filter as SetSalesmanId and copies the id to the details, but
        /// raises no change notifications.
        /// </summary>
        public bool SetCloseUserId(int id)
        {
            var u = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == id && x.Profile != UserProfile.User && !x.Inactive);

            if (u != null && _document != null && _document.CloseUserId != id)
            {
                _document.CloseUserId = id;
                UpdateDetailsCloseUserId();
            }
            return false;
        }

        /// <summary>
        /// Starts from the SolroMex client address; when a configured load/unload place has
        /// WarehouseId equal to _defaultWarehouseId, its values replace all five fields.
        /// </summary>
        public Address GetDefaultLoadPlaceAddress()
        {
            var defLoadingPlaceAddress = new Address();
            defLoadingPlaceAddress.Line1 = SolroMex.ClientAddress;
            defLoadingPlaceAddress.City = SolroMex.ClientCity;
            defLoadingPlaceAddress.StateOrProvince = SolroMex.ClientCity;
            defLoadingPlaceAddress.PostalCode = SolroMex.ClientPostalCode;
            // The licence country code goes through Localization.GetCountryCode, whereas a
            // configured place's Country is used as stored.
            defLoadingPlaceAddress.Country = Localization.GetCountryCode(SolroMex.ClientCountryCode);

            if (GlobalVars.GlobalListLoadUnloadPlace != null
                && GlobalVars.GlobalListLoadUnloadPlace.Count > 0
                && _defaultWarehouseId >= 0)
            {
                var index = -1;
                // FindIndex returns -1 when no place matches, which keeps the client address.
                if ((index = GlobalVars.GlobalListLoadUnloadPlace.FindIndex(x => x.WarehouseId == _defaultWarehouseId)) >= 0)
                {
                    defLoadingPlaceAddress.Line1 = GlobalVars.GlobalListLoadUnloadPlace[index].Description;
                    defLoadingPlaceAddress.City = GlobalVars.GlobalListLoadUnloadPlace[index].City;
                    defLoadingPlaceAddress.StateOrProvince = GlobalVars.GlobalListLoadUnloadPlace[index].City;
                    defLoadingPlaceAddress.PostalCode = GlobalVars.GlobalListLoadUnloadPlace[index].PostalCode;
                    defLoadingPlaceAddress.Country = GlobalVars.GlobalListLoadUnloadPlace[index].Country;
                }
            }

            return defLoadingPlaceAddress;
        }

        /// <summary>
        /// True only for stock document types whose InvoiceType is not "GAF", "GDF" or "NGT";
        /// SetLoadUnloadPlace uses it to choose which place to clear.
        /// </summary>
        public bool SwapLoadAndUnloadAddress
        {
            get
            {
                if (_document.TypeEntity.DocumentType == (int)EDocumentType.Stock)
                {
                    if (_document.TypeEntity.InvoiceType == "GAF")
                    {
                        return false;
                    }
                    else if (_document.TypeEntity.InvoiceType == "GDF")
                    {
                        return false;
                    }
                    else if (_document.TypeEntity.InvoiceType == "NGT")
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same ref pattern as SetAddress, notifying "CurrentDocument.LoadPlace" only on change.
        /// </summary>
        public bool SetLoadPlace(Address address)
        {
            var tempCurrent = _document.LoadPlace;
            if (SetProperty(ref tempCurrent, address))
            {
                _document.LoadPlace = tempCurrent;
                RaisePropertyChanged("CurrentDocument.LoadPlace");
                return true;
            }
            return false;
        }

        public bool SetLoadPlaceDate(DateTime loadPlaceDate)
        {
            var tempCurrent = _document.LoadPlaceDate;
            if (SetProperty(ref tempCurrent, loadPlaceDate))
            {
                // SetProperty compares the full value, but the stored date drops milliseconds and
                // ticks, and the new DateTime has Kind Unspecified. Example: 10:15:30.750 is
                // stored as 10:15:30.
                _document.LoadPlaceDate = new DateTime(tempCurrent.Year, tempCurrent.Month, tempCurrent.Day, tempCurrent.Hour, tempCurrent.Minute, tempCurrent.Second);
                RaisePropertyChanged("CurrentDocument.LoadPlaceDate");
                return true;
            }
            return false;
        }

        public void SetOriginalLoadPlaceDate(DateTime loadPlaceDate)
        {
            SetLoadPlaceDate(loadPlaceDate);
            // The original date is stored truncated the same way, whether or not SetLoadPlaceDate
            // reported a change.
            _originalLoadPlaceDate = new DateTime(loadPlaceDate.Year, loadPlaceDate.Month, loadPlaceDate.Day, loadPlaceDate.Hour, loadPlaceDate.Minute, loadPlaceDate.Second);
        }

        /// <summary>
        /// Same ref pattern as SetLoadPlace, notifying "CurrentDocument.UnloadPlace" only on
        /// change.
        /// </summary>
        public bool SetUnloadPlace(Address address)
        {
            var tempCurrent = _document.UnloadPlace;
            if (SetProperty(ref tempCurrent, address))
            {
                _document.UnloadPlace = tempCurrent;
                RaisePropertyChanged("CurrentDocument.UnloadPlace");
                return true;
            }
            return false;
        }

        public bool SetUnloadPlaceDate(DateTime unloadPlaceDate)
        {
            var tempCurrent = _document.UnloadPlaceDate;
            if (SetProperty(ref tempCurrent, unloadPlaceDate))
            {
                // Truncated to whole seconds, like the load place date.
                _document.UnloadPlaceDate = new DateTime(tempCurrent.Year, tempCurrent.Month, tempCurrent.Day, tempCurrent.Hour, tempCurrent.Minute, tempCurrent.Second);
                RaisePropertyChanged("CurrentDocument.UnloadPlaceDate");
                return true;
            }
            return false;
        }

        #endregion
    }
}
