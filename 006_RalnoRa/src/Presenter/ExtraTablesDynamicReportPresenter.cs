/*
 * Saves dynamic reports through three providers: the report itself, its configuration record, and
 * an index of the entity type names the report uses. Save deserializes the report's JSON
 * ReportData and rebuilds the type index from scratch for the report's Guid. Listing and deletion
 * go through the configuration provider only.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.Presenter
{
    public class ExtraTablesDynamicReportPresenter : PresenterBase<ExtraTablesDynamicReport>
    {
        private DynamicReportTypesProvider _typesProvider;
        private ExtraTableReportConfigProvider _configProvider;
        private DynamicReportProvider<ExtraTablesDynamicReport> _provider;

        public ExtraTablesDynamicReportPresenter()
        {
            _typesProvider = new DynamicReportTypesProvider();
            _configProvider = new ExtraTableReportConfigProvider();
            _provider = new DynamicReportProvider<ExtraTablesDynamicReport>();
        }

        public override List<ExtraTablesDynamicReport> GetEntityList(bool LoadFullData = false)
        {
            return _configProvider.GetAll();
        }

        public override bool Save(ExtraTablesDynamicReport value, bool isNew)
        {
            // The configuration record is saved only when the report save succeeds. Its own result
            // is not checked.
            var result = this._provider.Save(value, isNew);
            
            if (result)
                _configProvider.Save(value, isNew);

            // The type index is cleared for this Guid whether or not the save succeeded, so types
            // dropped from the report disappear before the new set is written.
            _typesProvider.Delete(value.Guid);

            // The set keeps each name once. Example: parameters using Customer and fields using
            // Customer and Invoice produce two index entries, Customer and Invoice.
            var types = new HashSet<string>();

            // JSON that parses to null skips collection entirely, leaving the index empty for this
            // report after the delete above.
            var reportData = JsonConvert.DeserializeObject<RalnoRa.GC.Reports.Model.DynamicReportData>(value.ReportData);
            if (reportData != null)
            {
                if (reportData != null && reportData.Parameters != null)
                {
                    foreach (var parameter in reportData.Parameters)
                    {
                        if (parameter.EntityType != null && !types.Contains(parameter.EntityType.Name))
                            types.Add(parameter.EntityType.Name);
                    }
                }

                if (reportData != null && reportData.Fields != null)
                {
                    foreach (var field in reportData.Fields)
                    {
                        if (field.EntityType != null && !types.Contains(field.EntityType.Name))
                            types.Add(field.EntityType.Name);
                    }
                }
            }

            foreach (var type in types)
            {
                _typesProvider.Save(value.Guid, type);
            }

            // Only the report save result is returned. Failures of the configuration save or the
            // index writes are not reflected.
            return result;
        }

        /// <summary>
        /// Only the configuration record is removed here; neither the report provider nor the type
        /// index is called.
        /// </summary>
        public override bool Delete(ExtraTablesDynamicReport value)
        {
            return this._configProvider.Delete(value);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(true);
        }

        public override bool Save(object value, bool isNew)
        {
            return this.Save((ExtraTablesDynamicReport)value, isNew);
        }

        public override bool Delete(object value)
        {
            return this.Delete((ExtraTablesDynamicReport)value);
        }

        /// <summary>
        /// Filters configuration records by type name through the configuration provider.
        /// </summary>
        public List<ExtraTablesDynamicReport> GetAll(string typeName)
        {
            return this._configProvider.GetAll(typeName);
        }
    }
}
