/*
 * Presents vouchers through Data.VoucherProvider and turns provider exceptions into an empty list
 * or a false return. Of the catching methods, only GetEntityList logs the exception. The two list
 * methods call the provider differently, so GetEntityList and GetAll can return different sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class VoucherPresenter : PresenterBase<Voucher>
    {
        private Voucher _currentVoucher;
        private Data.VoucherProvider _provider;

        public VoucherPresenter()
        {
            _provider = new Data.VoucherProvider();
        }

        public VoucherPresenter(Voucher voucher)
        {
            _provider = new Data.VoucherProvider();
            // Keeps the voucher passed by the caller; the parameterless constructor leaves it
            // null.
            _currentVoucher = voucher;
        }

        #region implementation
        /// <summary>
        /// Obter uma colecção com todos os documentos para a actualização do Grid.
        /// </summary>
        public override List<Voucher> GetEntityList(bool LoadFullData = false)
        {
            try
            {
                // Calls the provider's GetAll without arguments; compare the flag-driven call in
                // GetAll below.
                return _provider.GetAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<Voucher>();
            }
        }

        public override bool Save(Voucher value, bool isNew)
        {
            try
            {
                // Provider exceptions become false without being logged, so the caller sees only a
                // failed save.
                return _provider.Save(value, isNew);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool Delete(Voucher value)
        {
            try
            {
                return _provider.Delete(value);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region obsolete methods
        public override IList GetAll(bool LoadFullData = false)
        {
            try
            {
                // Passes false, true and whether the ShowMovementsAsDocumentType advanced flag is
                // set; any error gives an empty list without logging.
                return _provider.GetAll(false, true, FlagSettingsManager.HasFlag(AdvancedFlags.ShowMovementsAsDocumentType));
            }
            catch (Exception)
            {
                return new List<Entities.Voucher>();
            }
        }

        public override bool Save(object value, bool isNew)
        {
            // The cast happens outside any try block, so a value that is not a Voucher throws
            // InvalidCastException to the caller instead of returning false.
            return Save((Voucher)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((Voucher)value);
        }
        #endregion obsolete methods
        #endregion implementation
    }
}
