/*
 * Sets up the manager's working document, either as a new document of a given type and series or
 * by taking over an existing document as a fresh copy, and can later re-apply the terminal's
 * per-type defaults. The first Init picks the document class from DocType, resets manager state,
 * then sets warehouse, series, salesman, dates, payment, observations, tax region and load place.
 * For most of these it prefers the terminal's DocDefaultsConfig for the type when asked, and
 * otherwise falls back to terminal or global values. SetDocDefaultconfig and SetDefaultSalesman
 * use config values only while the document has no details and no real entity, whereas
 * SetDocDefaultToChangeAuto applies series, payment type and observations whenever a config
 * exists. All of these methods change the shared _document and manager fields, so one of the Init
 * overloads must run before the others.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;

using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Interfaces;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager
    {
        #region Initializers

        #region Init Document
        /// <summary>
        /// Builds a blank document in a fixed order: reset state, base fields, type, series,
        /// salesman, dates, payment, observations, region, payment list, load place and contracts.
        /// useDocTerminalDefaults decides whether the terminal's per-type config may override the
        /// typeId and seriesId arguments and the terminal warehouse. Returns true on every path
        /// shown.
        /// </summary>
        public bool Init(int typeId, int seriesId, bool useDocTerminalDefaults)
        {
            // Initializes a new salesdocument with the given type and default series for the type
            if (DocType == EDocumentType.Sales)
            {
                _document = new SalesDocument();
            }
            else if (DocType == EDocumentType.Purchase)
            {
                _document = new PurchaseDocument();
            }
            else if (DocType == EDocumentType.Stock)
            {
                _document = new StockDocument();
            }
            else
            {
                // Any DocType other than Sales, Purchase or Stock gets a SalesDocument, the same
                // as Sales.
                _document = new SalesDocument();
            }

            _document.Entity = new Entities.Entity();
            _document.Account = _document.Entity;
            // A document built here has no original document behind it, unlike one loaded for
            // editing.
            _originalDocument = null;
            // Fix the new Sales document bug not changing the type
            if (DocType == EDocumentType.Sales)
            {
                // The entity type key depends on DocType: 0 for Sales and 1 for Purchase and
                // Stock. Any other DocType adds no entry, even though it still gets a
                // SalesDocument above.
                _document.Entity.Types.Add(0, new Entities.EntityTypes { Id = 0, Description = Language.Translate(4235) }); //Cliente
            }
            else if (DocType == EDocumentType.Purchase || DocType == EDocumentType.Stock) //STOCK
            {
                _document.Entity.Types.Add(1, new Entities.EntityTypes { Id = 1, Description = Language.Translate(14366) }); //Fornecedor
            }

            //----------------------------
            // Initialize the variables
            //----------------------------
            _customerLineDiscount = 0;
            _suspendedDocumentCount = 0;
            _advancementDocumentCount = 0;
            TaxFreeDisable();
            _document.Details = new ObservableCollection<SalesDocumentDetail>();

            //----------------------
            // Default Values
            //----------------------
            if (_usePosMode)
            {
                // Obtain session date value
                DateTime sessionDate = GlobalVars.GlobalXConfigBE.SessionDate;

                // Creation date is the actual sessions date
                _document.CreateDate = new DateTime(sessionDate.Date.Year, sessionDate.Date.Month, sessionDate.Date.Day,
                    DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }
            // Stays null when useDocTerminalDefaults is false, which sends every later config
            // check (warehouse, series, payment type, observations) to its fallback.
            DocDefaultsConfig docDefaultconfig = null;
            if (useDocTerminalDefaults)
            {
                docDefaultconfig = CurrentTerminal.GetDocDefaultsConfig(typeId);
            }
            // A new Guid, OS date, empty tax list, tax-inclusive pricing and empty addresses are
            // set here, before SetType and SetSeries run.
            _document.Guid = System.Guid.NewGuid();
            _document.OsDate = DateTime.Now;
            _document.Taxes = new List<TaxValue>();
            _document.HasTaxIncludedPrices = true;
            _document.Address = new Address();
            _document.LoadPlace = new Address();
            _document.UnloadPlace = new Address();
            //----------------------------
            // Default Warehouse
            //----------------------------
            if (docDefaultconfig != null && docDefaultconfig.WarehouseId > 0)
            {
                // A WarehouseId of 0 or less counts as unset. For example, a config with
                // WarehouseId 0 falls through to the terminal's DefaultWarehouseId.
                _defaultWarehouseId = docDefaultconfig.WarehouseId;
            }
            else
            {
                _defaultWarehouseId = CurrentTerminal.DefaultWarehouseId;
            }
            // A new document starts with no destination warehouse; the copy overload instead reads
            // one from the details.
            _destinationWarehouseId = 0;
            //----------------
            // Current user
            //----------------
            if ((SystemSettings.CurrentUser != null) && (SystemSettings.CurrentUser.Id != 0)) _document.CloseUserId = SystemSettings.CurrentUser.Id;
            // The type is set before the series and before the later reads of _document.TypeEntity
            // for observations and load place.
            SetType(typeId, false);
            //----------------
            // Serie
            //----------------
            if (!GlobalVars.IsOffline && docDefaultconfig != null && docDefaultconfig.SerieId > 0)
            {
                // The configured series is used only when online and SerieId is positive. Offline,
                // the seriesId argument is used even if a config exists.
                SetSeries(docDefaultconfig.SerieId);
            }
            else
            {
                SetSeries(seriesId);
            }
            //-----------------
            // Salesman
            //-----------------
            SetDefaultSalesman();
            _document.Currency = GlobalVars.GlobalActualCurrency;

            #region Handle Load and Unload Place Dates
            //--------------------------
            // External Document Source
            //--------------------------
            SetExternalDocumentSourceCreationDate(_document.CreateDate);
            //--------------------------
            // Assistant
            //--------------------------
            (DateTime originalLoadPlaceDate, DateTime originalUnloadPlaceDate, DateTime tempUnusedValue1) = 
                CalculateLoadAndUnloadDates(_document.CreateDate, GlobalVars.GlobalXConfigBE.OtherConfigurations.LoadDateAdditionMinutes);
            //--------------------------
            // Load Place Date
            //--------------------------
            SetOriginalLoadPlaceDate(originalLoadPlaceDate);
            //--------------------------
            // Tax Point Date
            //--------------------------
            SetOriginalTaxPointDate(DateTime.Now.AddSeconds(1));
            //--------------------------
            // Unload Place Date
            //--------------------------
            SetUnloadPlaceDate(originalUnloadPlaceDate);
            #endregion
            //----------------
            // Payment type
            //----------------
            SetPaymentMode(new PaymentModeBE());
            // A positive PaymentTypeId is looked up in the global list. An id with no match gets
            // an empty PaymentTypeBE, the same result as having no config.
            if (docDefaultconfig != null && docDefaultconfig.PaymentTypeId > 0)
            {
                PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == docDefaultconfig.PaymentTypeId);
                if (paymentType != null)
                {
                    SetPaymentType(paymentType);
                }
                else
                {
                    SetPaymentType(new PaymentTypeBE());
                }
            }
            else
            {
                SetPaymentType(new PaymentTypeBE());
            }
            //---------------
            // Observations
            //---------------

            if (SolroMex.ClientCountryCode == 351 && _document.TypeEntity.InvoiceType == "NC")
                SetObservation( Language.Translate(33883));
            else
                SetObservation(String.Empty);

            // Config observations replace the text chosen just above only when they are non-empty.
            // With an empty config value, the translated text for country code 351 and invoice
            // type "NC" is kept, or the empty string otherwise.
            if (docDefaultconfig != null && !String.IsNullOrEmpty(docDefaultconfig.Observations))
            {
                SetObservation(docDefaultconfig.Observations);
            }

            //-------------------
            // Tax Region
            //-------------------
            foreach (XConfigRegionBE xCRBE in GlobalVars.GlobalListRegions)
            {
                // The first region whose Id equals the global RegionId is applied. If none
                // matches, SetTaxRegion is not called at all.
                if (xCRBE.Id == GlobalVars.GlobalXConfigBE.RegionId)
                {
                    SetTaxRegion(xCRBE);
                    break;
                }
            }

            //-------------------
            // Destinations
            //-------------------
            _docHasDestinations = false;
            _docHasDistributeCosts = false;

            //-------------------
            // BankReceipt Status
            //-------------------
            _docReceiptStatus = BankReceiptStatus.Issued;

            //------------------------------
            // Clear before BuildPaymentTypeList labeling
            //------------------------------
            _itemSupplierData = null;

            //------------------------------
            // Clear repeated items validation
            //------------------------------
            _repeatedStockOption = OptionRepeatItemStock.None;

            //------------------------------
            // If Document Uses PaymentSplits Build its List
            //------------------------------
            BuildPaymentTypeList(true);
            //-------------------
            // LoadPlace
            //-------------------
            if (_document.TypeEntity.HasLoadPlace())
            {
                // Runs only for types whose TypeEntity has a load place. When
                // SwapLoadAndUnloadAddress is true, the default load place address is put into the
                // unload place instead.
                if (SwapLoadAndUnloadAddress)
                    //Moves default to Unload
                    SetUnloadPlace(GetDefaultLoadPlaceAddress());
                else
                    SetLoadPlace(GetDefaultLoadPlaceAddress());
            }
            //-------------------
            // Resets the discount
            //-------------------
            HandleDiscountsTarget(null);
            //--------------------
            // Reset Contracts
            //--------------------
            if (_itemContractManager != null)
            {
                // The contract manager is optional and is reset only when present. The copy
                // overload instead applies the entity's contracts.
                _itemContractManager.Init();
            }
            _allowPrintDocument = true;

            LoyaltyCancelHoldMovement();
            // Creates a new default item only when AllowItemAutoCreation is true.
            CreateNewDefaultItem();

            return true;
        }

        /// <summary>
        /// Re-applies terminal defaults for the current _document.Type, but only for an untouched
        /// document. It returns early if there are details or if EntityId is set. The one exception
        /// is EntityId "0" while the POS is in the foreground. For example, EntityId null goes on,
        /// EntityId "0" goes on only with PosInForeground, and EntityId "12" returns.
        /// </summary>
        public void SetDocDefaultconfig()
        {
            if (_document.HasDetails() || !(string.IsNullOrEmpty(_document.EntityId) || (GlobalVars.PosInForeground && !string.IsNullOrEmpty(_document.EntityId)
                && _document.EntityId == "0")))
            {
                return;
            }
            DocDefaultsConfig docDefaultConfig = CurrentTerminal.GetDocDefaultsConfig(_document.Type);

            // The salesman is refreshed even when no config exists for the type.
            SetDefaultSalesman();

            if (docDefaultConfig != null)
            {
                // Same rule as in Init: a WarehouseId of 0 or less falls back to the terminal's
                // warehouse.
                _defaultWarehouseId = (docDefaultConfig.WarehouseId > 0) ? docDefaultConfig.WarehouseId : CurrentTerminal.DefaultWarehouseId;

                if (!GlobalVars.IsOffline && docDefaultConfig.SerieId > 0)
                {
                    SetSeries(docDefaultConfig.SerieId);
                }
                else
                {
                    // GetDefaultSerie is used when offline or when the config has no positive
                    // SerieId, instead of the caller's series used by Init.
                    SetSeries(GetDefaultSerie());
                }

                if (docDefaultConfig.PaymentTypeId > 0)
                {
                    // Find returns null when no entry matches, and the ?? then turns that into an
                    // empty PaymentTypeBE.
                    PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType.Find(delegate (PaymentTypeBE x) { return x.Id == docDefaultConfig.PaymentTypeId; });
                    SetPaymentType(paymentType ?? new PaymentTypeBE());
                }
                else
                {
                    SetPaymentType(new PaymentTypeBE());
                }

                // Observations are applied as they are, even when empty, unlike Init, which keeps
                // the earlier text when the config value is empty.
                SetObservation(docDefaultConfig.Observations);
            }
            else
            {
                _defaultWarehouseId = CurrentTerminal.DefaultWarehouseId;

                SetSeries(GetDefaultSerie());
                SetPaymentType(new PaymentTypeBE());

                // The translated text for country code 351 and invoice type "NC" is chosen only
                // when there is no config, since the config branch always uses the configured
                // observations.
                if (SolroMex.ClientCountryCode == 351 && this.CurrentDocument.TypeEntity.InvoiceType == "NC")
                {
                    SetObservation(Language.Translate(33883));
                }
                else
                {
                    SetObservation(string.Empty);
                }
            }
            ObservableCollection<SalesDocumentDetail> details = _document.Details;
            if (details != null && details.Count > 0)
            {
                // Copies the resolved warehouse onto the first detail only, and only when the
                // collection has at least one detail.
                _document.Details[0].OriginWarehouse = _defaultWarehouseId;
            }

            // Notifications use the "CurrentDocument." prefix so bindings on those nested paths
            // refresh after the defaults change.
            RaisePropertyChanged($"{nameof(CurrentDocument)}.{nameof(DefaultWarehouseId)}");
            RaisePropertyChanged($"{nameof(CurrentDocument)}.PaymentTypeId");
            RaisePropertyChanged($"{nameof(CurrentDocument)}.SalesManId");
            RaisePropertyChanged($"{nameof(CurrentDocument)}.{nameof(SalesmanName)}");
        }

        /// <summary>
        /// Chooses a salesman in this order: the terminal's default user, replaced by the config's
        /// SalesmanId for an untouched document, then the logged-in user. A candidate is accepted
        /// only with profile None or Seller. If no candidate qualifies, SalesManId is set to 0,
        /// while the SalesMan object is left unchanged.
        /// </summary>
        public void SetDefaultSalesman()
        {
            UserBE curUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == CurrentTerminal.DefaultUserId);
            DocDefaultsConfig docDefaultConfig = CurrentTerminal.GetDocDefaultsConfig(_document.Type);

            if (!_document.HasDetails() && (string.IsNullOrEmpty(_document.EntityId) || (GlobalVars.PosInForeground && !string.IsNullOrEmpty(_document.EntityId)
                && _document.EntityId == "0")))
            {
                if(docDefaultConfig != null && docDefaultConfig.SalesmanId > 0)
                {
                    // If the configured SalesmanId is not found among employees, curUser becomes
                    // null and the code falls back to the logged-in user.
                    curUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == docDefaultConfig.SalesmanId);
                }
            }
            if (curUser != null && (curUser.Profile == UserProfile.None || curUser.Profile == UserProfile.Seller))
            {
                _document.SalesManId = curUser.Id;
                _document.SalesMan = curUser;
            }
            else if (SystemSettings.CurrentUser.Profile == UserProfile.None || SystemSettings.CurrentUser.Profile == UserProfile.Seller)
            {
                // In POS mode the logged-in user is never assigned here, and SalesManId and
                // SalesMan keep whatever values they had.
                if (!_usePosMode)
                {
                    _document.SalesManId = SystemSettings.CurrentUser.Id;
                    _document.SalesMan = SystemSettings.CurrentUser;
                }
            }
            else
            {
                _document.SalesManId = 0;
            }
        }
        /// <summary>
        /// Este metodo serve para colocar valores por defeito de documento quando a funcionalidade de mudar automaticamente estes valores quando escolhermos o documento esta ativa.
        /// </summary>
        public void SetDocDefaultToChangeAuto()
        {
            // Unlike SetDocDefaultconfig, this has no check for details or entity, and it does
            // nothing when the type has no config. It leaves warehouse and salesman untouched.
            DocDefaultsConfig docDefaultconfig = CurrentTerminal.GetDocDefaultsConfig(_document.Type);

            if (docDefaultconfig != null)
            {

                if (!GlobalVars.IsOffline && docDefaultconfig.SerieId > 0)
                {
                    SetSeries(docDefaultconfig.SerieId);
                }
                else
                {
                    SetSeries(GetDefaultSerie());
                }

                if (docDefaultconfig.PaymentTypeId > 0)
                {
                    PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == docDefaultconfig.PaymentTypeId);
                    if (paymentType != null)
                    {
                        SetPaymentType(paymentType);
                    }
                    else
                    {
                        SetPaymentType(new PaymentTypeBE());
                    }
                }
                else
                {
                    SetPaymentType(new PaymentTypeBE());
                }

                // Empty configured observations clear the existing text.
                SetObservation(docDefaultconfig.Observations);

            }
        }

        /// <summary>
        /// Prepares a template item for automatic creation by loading the configured entity model,
        /// applying it to a new item and generating its barcode. If the model is missing, it sets
        /// the global ItemAutoCreationSettings.Active to false in GlobalVars, so every later reader
        /// of that shared setting sees it turned off.
        /// </summary>
        private void CreateNewDefaultItem()
        {
            if (AllowItemAutoCreation)
            {
                // Cleared first so that a missing model leaves _defaultItem null and does not keep
                // an item from an earlier document.
                _defaultItem = null;
                EntityModelProvider provider = new EntityModelProvider(_context);
                EntityModel model = provider.Get(GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemAutoCreationSettings.ItemModelGuid);
                if (model != null)
                {
                    _defaultItem = ItemBE.NewItem();
                    // The value returned by ApplyEntityModel replaces the item, so the barcode is
                    // generated on that returned instance.
                    _defaultItem = provider.ApplyEntityModel(model, _defaultItem);
                    BarcodeGenerator.ProcessBarcodeGeneration(_defaultItem);
                }
                else
                {
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemAutoCreationSettings.Active = false;
                }
            }
        }

        /// <summary>
        /// Starts a new document from an existing one by taking the passed instance itself and
        /// changing it in place. It gets new-document flags, a new number, Guid and dates, and
        /// keeps the copied details, entity and tax-pricing mode. Returns true on every path shown.
        /// </summary>
        public bool Init(ItemTransactionDocument docCopy)
        {
            _document = docCopy;

            //----------------------------
            // Initialize the variables
            //----------------------------
            _customerLineDiscount = 0;
            _document.IsNew = true;
            _document.Deleted = false;
            _document.NumbersCopies = 0;
            _document.StatusReason = string.Empty;

            DateTime fDate;
            // HasTaxIncludedPrices is saved before numbering and written back afterwards, so the
            // copy keeps the source's setting whatever SetNumber or GetNextNumber do to it.
            bool originalHasTaxIncludedPrices = _document.HasTaxIncludedPrices;
            SetNumber(GetNextNumber(_document.Type, _document.Series, out fDate));
            _document.HasTaxIncludedPrices = originalHasTaxIncludedPrices;

            // When the global CustomerLineDiscount setting is on, the line discount comes from the
            // copied document's entity. Otherwise it stays 0.
            if (GlobalVars.GlobalXConfigBE.CustomerLineDiscount)
            {
                _customerLineDiscount = docCopy.Entity.Discount;
            }
            else
            {
                _customerLineDiscount = 0;
            }

            //----------------------
            // Default Values
            //----------------------
            if (_usePosMode)
            {
                // Obtain session date value
                DateTime sessionDate = GlobalVars.GlobalXConfigBE.SessionDate.Date;

                // Creation date is the actual sessions date
                _document.CreateDate = new DateTime(sessionDate.Date.Year, sessionDate.Date.Month, sessionDate.Date.Day,
                    DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }
            else
            {
                // In POS mode the branch above keeps the session's day with the clock's time of
                // day; for example, session day D with the clock at 09:15:30 gives D 09:15:30.
                // Outside POS mode, the full current time is used.
                _document.CreateDate = DateTime.Now;
            }

            _document.Guid = System.Guid.NewGuid();
            _document.SetSystemEntryDate(DateTime.Now);

            _document.ClearDocumentReferences();

            //--------------------------------
            // Reset tax point dates
            //--------------------------------
            _defaultTaxPointDate = DateTime.Now;

            //--------------------------------
            // Get Default Warehouse
            //--------------------------------
            SalesDocumentDetail firstDetail = this._document.Details.FirstOrDefault(x => x.OriginWarehouse != 0);
            // The first detail, in collection order, with a non-zero origin warehouse sets the
            // default. For example, details with warehouses 0, 3 and 5 give 3, and no non-zero
            // value gives the terminal's DefaultWarehouseId.
            if (firstDetail != null)
                _defaultWarehouseId = (int)firstDetail.OriginWarehouse;
            else
                _defaultWarehouseId = CurrentTerminal.DefaultWarehouseId;

            //--------------------------------
            // Get Default Destination Warehouse
            //--------------------------------
            firstDetail = this._document.Details.FirstOrDefault(x => x.DestinationWarehouse != 0);
            // The same first-non-zero rule is used for the destination, with 0 when no detail has
            // one.
            if (firstDetail != null)
            {
                _destinationWarehouseId = (int)firstDetail.DestinationWarehouse;
            }
            else
            {
                _destinationWarehouseId = 0;
            }

            //--------------------------------
            // External Document Source
            //--------------------------------
            SetExternalDocumentSourceCreationDate(_document.CreateDate);
            // Load and unload dates are set to the current time, whereas the new-document Init
            // works them out from CreateDate and LoadDateAdditionMinutes.
            SetLoadPlaceDate(DateTime.Now);
            SetUnloadPlaceDate(DateTime.Now);
            
            //-------------------
            // Destinations
            //-------------------
            _docHasDestinations = false;
            _docHasDistributeCosts = false;

            //-------------------
            // BankReceipt Status
            //-------------------
            _docReceiptStatus = BankReceiptStatus.Issued;

            //------------------------------
            // Clear before BuildPaymentTypeList labeling
            //------------------------------
            _itemSupplierData = null;

            //------------------------------
            // Clear repeated items validation
            //------------------------------
            _repeatedStockOption = OptionRepeatItemStock.None;

            //------------------------------
            // Build payment type list if the doc type uses payment splits
            // Must be done after destinations fields identification - finalize
            //------------------------------
            BuildPaymentTypeList(true);

            // Update tax point date to the actual one
            this.UpdateDetailsTaxPointDate(false);

            //-------------------
            // LoadPlace
            //-------------------
            if (_document.TypeEntity.HasLoadPlace())
            {
                // This is the same load place rule as in the new-document Init: the default
                // address goes to the unload place when SwapLoadAndUnloadAddress is true.
                if (SwapLoadAndUnloadAddress)
                    //Moves default to Unload
                    SetUnloadPlace(GetDefaultLoadPlaceAddress());
                else
                    SetLoadPlace(GetDefaultLoadPlaceAddress());
            }

            LoyaltyCancelHoldMovement();
            // The copied entity's contracts are applied here, where the new-document Init instead
            // resets the contract manager.
            ApplyEntityContracts();

            return true;
        }

        #endregion Init Document

        #endregion
    }
}
