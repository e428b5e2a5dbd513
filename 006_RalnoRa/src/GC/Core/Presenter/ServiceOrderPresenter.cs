using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The service orders (ServiceOrderProvider), numbered within the series the screen works in
    /// (SerieId).
    /// </summary>
    public class ServiceOrderPresenter : PresenterBase<ServiceOrder>
    {
        private readonly ServiceOrderProvider _provider = new ServiceOrderProvider();

        /// <summary>The series the screen's orders are numbered in.</summary>
        public int SerieId { get; set; }

        /// <summary>The document series an order can be numbered in.</summary>
        public List<XConfigDocumentsSeriesBE> GetDocumentsSeriesList()
        {
            return GlobalVars.GlobalListXConfigDocumentsSeries;
        }

        public ServiceOrder Get(Guid serviceOrderGuid)
        {
            return _provider.Get(serviceOrderGuid);
        }

        public ServiceOrder Get(int serieId, int number)
        {
            return _provider.Get(serieId, number);
        }

        public int GetNextFreeNumber(int serieId)
        {
            return _provider.GetNextFreeNumber(serieId);
        }

        /// <summary>The orders of the current series.</summary>
        public override List<ServiceOrder> GetEntityList(bool LoadFullData = false)
        {
            var list = new List<ServiceOrder>();
            for (int number = 1; number < GetNextFreeNumber(SerieId); number++)
            {
                ServiceOrder serviceOrder = Get(SerieId, number);
                if (serviceOrder != null)
                    list.Add(serviceOrder);
            }
            return list;
        }

        public override bool Save(ServiceOrder value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        /// <summary>An order is not erased: it is marked deleted (with the date) and kept.</summary>
        public override bool Delete(ServiceOrder value)
        {
            value.Deleted = true;
            value.DeletedDate = DateTime.Now;
            return _provider.Save(value, false);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ServiceOrder)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((ServiceOrder)value);
        }
    }
}
