/*
 * Gives a voucher payment screen access to a VoucherManager: SetVoucher, SetNumber, SetType,
 * SetSeries and Init forward straight to the manager, and CurrentVoucher is read back from it. The
 * presenter also lists the document series a voucher may use, taken from the global series list.
 * The untyped GetAll, Save and Delete of the presenter base throw NotImplementedException, so this
 * presenter must not be driven through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class VoucherPaymentPresenter : PresenterBase
    {
        private VoucherProvider _provider;
        private VoucherManager _voucherManager;

        public VoucherPaymentPresenter()
        {
            _provider = new VoucherProvider();
            _voucherManager = new VoucherManager();
            // BaseType tells the presenter base which entity type this presenter handles.
            BaseType = typeof(Voucher);
        }

        #region properties
        public VoucherManager VoucherManager
        {
            get
            {
                return _voucherManager;
            }
        }

        public Voucher CurrentVoucher
        {
            get
            {
                return _voucherManager.CurrentVoucher;
            }
        }
        #endregion properties

        #region methods
        public bool SetVoucher(Voucher voucher)
        {
            return _voucherManager.SetVoucher(voucher);
        }

        public bool SetNumber(int number)
        {
            return _voucherManager.SetNumber(number);
        }

        public bool SetType(int docTypeId)
        {
            return _voucherManager.SetType(docTypeId);
        }

        public bool SetSeries(int seriesId)
        {
            return _voucherManager.SetSeries(seriesId);
        }

        public void Init(int docTypeId, int serieId, int number)
        {
            _voucherManager.Init(docTypeId, serieId, number);
        }

        public List<XConfigDocumentsSeriesBE> GetDocumentSeriesList()
        {
            // A series qualifies when it is not rectifying and its Offline flag matches the
            // terminal's current state. When offline, it must also be listed in the terminal's
            // ListOfflineSeries; when online, that condition is always true. For example, offline,
            // a non-rectifying offline series with id 3 is kept only if 3 is in that list.
            return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => x.Rectifying == false
                    && x.Offline == GlobalVars.IsOffline
                    && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
        }
        #endregion methods

        // The voucher is paid and saved through the voucher manager; the list operations of the
        // presenter base are not used.
        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            throw new NotImplementedException();
        }

        public override bool Save(object value, bool isNew)
        {
            throw new NotImplementedException();
        }

        public override bool Delete(object value)
        {
            throw new NotImplementedException();
        }
    }
}
