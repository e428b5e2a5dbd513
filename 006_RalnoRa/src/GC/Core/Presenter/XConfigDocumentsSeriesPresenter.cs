using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The document series of the series screen (XConfigDocumentsSeriesViewModel) over
    /// DocumentSeriesProvider; the screen walks the program's list of series
    /// (GlobalVars.GlobalListXConfigDocumentsSeries), which a save or delete keeps current.
    /// </summary>
    public class XConfigDocumentsSeriesPresenter : PresenterBase<XConfigDocumentsSeriesBE>
    {
        private readonly DocumentSeriesProvider _provider = new DocumentSeriesProvider();

        private static List<XConfigDocumentsSeriesBE> Series => GlobalVars.GlobalListXConfigDocumentsSeries;

        /// <summary>The index of the last series of the list (-1 when there is none).</summary>
        public int LastSerieIndex => Series.Count - 1;

        /// <summary>A copy of the series at the index (the screen edits it until it is saved).</summary>
        public XConfigDocumentsSeriesBE GetSerieFromGlobalVars(int index)
        {
            return Series[index].Clone();
        }

        public int GetSerieIndex(XConfigDocumentsSeriesBE serie)
        {
            return Series.FindIndex(x => x.Id == serie.Id);
        }

        public int GetNextFreeSerieId()
        {
            return Convert.ToInt32(_provider.GetNextFreeSerieId()[0]);
        }

        public bool HasDocumentsAssociated(int serieId)
        {
            return _provider.HasDocuments(serieId);
        }

        public bool HasAssociatedTerminal(int serieId)
        {
            return _provider.HasAssociatedTerminal(serieId);
        }

        /// <summary>The series is stored inactive (no new documents take it).</summary>
        public bool SetSerieInative(XConfigDocumentsSeriesBE serie)
        {
            serie.Inactive = true;
            return Save(serie, false);
        }

        public override bool Save(XConfigDocumentsSeriesBE value, bool isNew)
        {
            if (!_provider.Save(value, isNew))
                return false;
            int index = GetSerieIndex(value);
            if (index < 0)
                Series.Add(value.Clone());
            else
                Series[index] = value.Clone();
            return true;
        }

        public override bool Delete(XConfigDocumentsSeriesBE value)
        {
            if (!_provider.Delete(value))
                return false;
            Series.RemoveAll(x => x.Id == value.Id);
            return true;
        }

        public override List<XConfigDocumentsSeriesBE> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return value is XConfigDocumentsSeriesBE serie && Save(serie, isNew);
        }

        public override bool Delete(object value)
        {
            return value is XConfigDocumentsSeriesBE serie && Delete(serie);
        }
    }
}
