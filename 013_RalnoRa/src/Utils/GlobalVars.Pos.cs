using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// State of the touch POS between its screens: the price typed for the next item, the cashier
    /// that receives the next invoice, the e-invoicing settings, and the bounds that mean "no limit"
    /// on date and hour fields.
    /// </summary>
    public static partial class GlobalVars
    {
        private static bool _globalPriceOverridenByUser;

        /// <summary>
        /// Sets the price of the next item (GlobalPrice); isSimulationPrice tells that the user typed
        /// it, so that even a zero price is taken.
        /// </summary>
        public static void SetGlobalPrice(decimal price, bool isSimulationPrice = false)
        {
            GlobalPrice = price;
            _globalPriceOverridenByUser = isSimulationPrice;
        }

        /// <summary>
        /// The price of the next item, and whether the user typed it.
        /// </summary>
        public static decimal GetGlobalPrice(out bool overridenByUser)
        {
            overridenByUser = _globalPriceOverridenByUser;
            return GlobalPrice;
        }

        /// <summary>
        /// Whether the bill, the change screen and the second screen may suggest a tip (the
        /// percentage is XConfigMisc.SuggestedTipPercent).
        /// </summary>
        public static bool CanUseSuggestedTip { get; set; } = true;

        /// <summary>
        /// The cashier account chosen for the next invoice (null: the terminal's own).
        /// </summary>
        public static BusinessAccount NextInvoiceDestinationCashier = null;

        /// <summary>
        /// How documents are sent to customers that receive them electronically (read with the
        /// other settings by LoadConfigs).
        /// </summary>
        public static EInvoicingConfig GlobalEInvoicingConfig = new EInvoicingConfig();

        /// <summary>
        /// The Brazilian fiscal operation code (CFOP) chosen for the next NF-e (0: the default).
        /// </summary>
        public static int CFOP = 0;

        /// <summary>
        /// The bounds a date or hour field takes when it has no limit.
        /// </summary>
        public static readonly DateTime GlobalMinValueDate = new DateTime(1900, 1, 1);
        public static readonly DateTime GlobalMaxValueDate = new DateTime(9999, 12, 31);
        public static readonly DateTime GlobalMinValueHour = new DateTime(1900, 1, 1, 0, 0, 0);
        public static readonly DateTime GlobalMaxValueHour = new DateTime(1900, 1, 1, 23, 59, 59);

        /// <summary>
        /// Raised when an application task asks to run with its progress dialog on the screen.
        /// </summary>
        public static event EventHandler<AppTaskExecuteEventArgs> ShowAppTaskExecuteDialogRequest;

        /// <summary>
        /// Takes a customer out of the in-memory lists (after it is deleted).
        /// </summary>
        public static void DeleteCustomerInMemory(Entity entity)
        {
            if (entity == null) return;
            GlobalListEntity?.RemoveAll(x => x.KeyId == entity.KeyId);
            GlobalDictionaryEntities?.Remove(entity.KeyId);
        }

        /// <summary>
        /// The load date of a document created at creationDate: now on that day plus the configured
        /// minutes (SalesDocumentManager.CalculateLoadAndUnloadDates).
        /// </summary>
        public static DateTime GetLoadPlaceDate(DateTime creationDate)
        {
            return SalesDocumentManager.CalculateLoadAndUnloadDates(creationDate, GlobalXConfigBE?.OtherConfigurations?.LoadDateAdditionMinutes ?? 0).InitialDate;
        }

        /// <summary>
        /// The unload date that goes with a load date: the end of the following day.
        /// </summary>
        public static DateTime GetUnloadPlaceDate(DateTime creationDate, DateTime loadPlaceDate)
        {
            return SalesDocumentManager.CalculateLoadAndUnloadDates(creationDate, GlobalXConfigBE?.OtherConfigurations?.LoadDateAdditionMinutes ?? 0, loadPlaceDate).CurrentFinalDate;
        }
    
        private static QeroCompany _globalQeroSettings;

        /// <summary>
        /// The Qero loyalty account of the installation (read from the configuration the first time;
        /// set when the account is made or changed).
        /// </summary>
        public static QeroCompany GlobalQeroSettings
        {
            get
            {
                if (_globalQeroSettings == null && Data.Db.CurrentDatabase != null)
                {
                    var settings = new QeroCompany();
                    try
                    {
                        new Data.ConfigProvider(Data.Db.CurrentDatabase).Get(settings);
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                    }
                    _globalQeroSettings = settings;
                }
                return _globalQeroSettings;
            }
            set { _globalQeroSettings = value; }
        }

        /// <summary>
        /// The Qero loyalty is in use: the account is stored, active and has its service key.
        /// </summary>
        public static bool IsQeroActive
        {
            get
            {
                QeroCompany qero = GlobalQeroSettings;
                return qero != null && !qero.IsNew && qero.Active && !string.IsNullOrEmpty(qero.QeroApiKey);
            }
        }
    }
}
