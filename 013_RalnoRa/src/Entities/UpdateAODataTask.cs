using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Runs the Angola VAT migration the wizard set up (its UpdateAOData travels as JSON in
    /// TaskData): the new series are created and the old ones saved, each terminal, user and table
    /// that used an old series as default takes its new one, the regime is stored, and the items
    /// take the tax code of the regime's rate (when there is one), keeping the price chosen.
    /// </summary>
    public class UpdateAODataTask : BaseAppTask
    {
        private bool _isExecuting;

        public override bool IsNew { get; set; }
        public override Guid TaskGuid { get; set; }
        public override Type TaskType => typeof(UpdateAODataTask);
        public override string TaskData { get; set; }
        public override string Description { get; set; }
        public override DateTime ExecutionDate { get; set; }
        public override AppTaskStatus Status { get; set; }
        public override bool IsNotify { get; set; }
        public override bool IsExecuting => _isExecuting;
        public override bool IsNotifying { get; set; }

        public override void Execute(BackgroundWorker bw)
        {
            _isExecuting = true;
            if (bw.IsBusy)
            {
                Run();
            }
            else
            {
                bw.DoWork += (sender, e) => Run();
                bw.RunWorkerAsync();
            }
        }

        /// <summary>Errors are logged; the task is then left not executed.</summary>
        public void Run()
        {
            try
            {
                var data = JsonConvert.DeserializeObject<UpdateAOData>(TaskData);
                var db = Db.CurrentDatabase.Clone();

                var seriesProvider = new DocumentSeriesProvider(db);
                foreach (var serie in data.Series)
                    seriesProvider.Save(serie.Item2, serie.Item1);
                GlobalVars.GlobalListXConfigDocumentsSeries = seriesProvider.GetAll();

                foreach (var match in data.SeriesMatch.Where(m => m.Key != m.Value))
                {
                    foreach (string table in new[] { "xconfigterminals", "Users", "xconfigsalezonesareaobjects" })
                    {
                        db.ExecuteCommand("UPDATE " + table + " SET DefaultSerieId = @p_new WHERE DefaultSerieId = @p_old;",
                            db.CreateParameter("@p_new", match.Value), db.CreateParameter("@p_old", match.Key));
                    }
                }

                var settings = new XConfigMisc();
                var configProvider = new ConfigProvider(db);
                configProvider.Get(settings);
                settings.AOTaxRegime = data.Tax;
                settings.DeductibleTax = UpdateAOData.RegimeRate(data.Tax);
                configProvider.Save(settings);
                if (GlobalVars.GlobalXConfigBE?.OtherConfigurations != null)
                {
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.AOTaxRegime = settings.AOTaxRegime;
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.DeductibleTax = settings.DeductibleTax;
                }

                var taxCodeProvider = new TaxCodeProvider();
                XConfigTaxCodeBE taxCode = (GlobalVars.GlobalListTaxesCodes ?? new List<XConfigTaxCodeBE>())
                    .FirstOrDefault(code => taxCodeProvider.GetPrimaryTax(code.Id, GlobalVars.GlobalXConfigBE.RegionId)?.Tax == UpdateAOData.RegimeRate(data.Tax));
                if (taxCode != null)
                    new ItemTempTaxCodesManager().UpdateItemsTaxCodes(new ItemProvider(db).GetAll(), taxCode, data.CalculateWithTaxIncluded);
                else
                    Log.Write("UpdateAODataTask: no tax code of " + UpdateAOData.RegimeRate(data.Tax) + "%; the items keep theirs");

                Status = AppTaskStatus.Executed;
                new AppTaskProvider(db).SetStatus(TaskGuid.ToString(), Status);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                _isExecuting = false;
            }
        }
    }
}
