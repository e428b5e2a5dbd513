using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Presenter;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Copies the user-made settings (extra tables and fields, scripts, external connections,
    /// filters and views) between databases as JSON: export writes every stored one, import saves
    /// each one of the text, as new when its key is not stored yet, else over the stored one.
    /// </summary>
    public class ExportStuff
    {
        public string ExportExtraTables()
        {
            return JsonConvert.SerializeObject(new ExtraTablesAndFieldsSettingsProvider().GetAll(), Formatting.Indented);
        }

        public void ImportExtraTables(string json)
        {
            var provider = new ExtraTablesAndFieldsSettingsProvider();
            foreach (var entity in JsonConvert.DeserializeObject<List<ExtraTablesAndFieldsSettings>>(json))
                provider.Save(entity, provider.Get(entity.Guid) == null);
        }

        public string ExportScripts()
        {
            return JsonConvert.SerializeObject(ConfigHelper.GetAll<Script>().Where(x => x != null).ToList(), Formatting.Indented);
        }

        public void ImportScripts(string json)
        {
            var presenter = new ScriptPresenter();
            foreach (var script in JsonConvert.DeserializeObject<List<Script>>(json))
                presenter.Save(script, true);
        }

        public string ExportExternalConnections()
        {
            return JsonConvert.SerializeObject(new ExternalConnectionPresenter().GetEntityList(), Formatting.Indented);
        }

        public void ImportExternalConnections(string json)
        {
            var presenter = new ExternalConnectionPresenter();
            var stored = presenter.GetEntityList();
            foreach (var connection in JsonConvert.DeserializeObject<List<ExternalConnectionConfig>>(json))
                presenter.Save(connection, !stored.Any(x => x.Guid == connection.Guid));
        }

        public string ExportFilters()
        {
            return Export(AssetsType.Filter);
        }

        public void ImportFilters(string json)
        {
            Import(json);
        }

        public string ExportViews()
        {
            return Export(AssetsType.View);
        }

        public void ImportViews(string json)
        {
            Import(json);
        }

        private static string Export(AssetsType assetsType)
        {
            return JsonConvert.SerializeObject(new FilterAndViewSettingsProvider().GetAll(assetsType) ?? new List<FilterAndViewSettings>(), Formatting.Indented);
        }

        private static void Import(string json)
        {
            var provider = new FilterAndViewSettingsProvider();
            foreach (var entity in JsonConvert.DeserializeObject<List<FilterAndViewSettings>>(json))
                provider.Save(entity, provider.Get(entity.Guid) == null);
        }
    }
}
