using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The Angolan VAT migration ("Migração Iva", ribbon group "Angola"): the old series to stop using and the new
    /// series to create (UpdateAOSeriesWizardSlide), then the new series each stopped one is replaced by
    /// (UpdateAOSeriesMatchWizardSlide). On finish the new series are saved, the old ones set inactive and the
    /// terminals' document defaults that named an old series take its new one.
    /// </summary>
    public class UpdateAOSeriesAndTaxesWizardManager : WizardManager
    {
        private const string SeriesKeyId = "aoSeries";
        private const string MatchKeyId = "aoSeriesMatch";
        private bool _finished;

        public UpdateAOSeriesAndTaxesWizardManager()
        {
            ObjectsList.Add(new IntroWizardObject("Migração Iva",
                "Escolha as series antigas a inativar e crie as novas series; depois indique a nova serie de cada serie antiga.", null));
            ObjectsList.Add(new SeriesWizardObject(new WizardBarItem(SeriesKeyId, "Series")));
            ObjectsList.Add(new UpdateAOSeriesMatchWizardObject(new WizardBarItem(MatchKeyId, "Mapeamento")));
            ShowDialog("Migração Iva", 640, 420, true, true, true);
        }

        /// <summary>True when the migration was saved.</summary>
        public bool Result => _finished;

        public override void SlideLoaded()
        {
            if (Slide is UpdateAOSeriesWizardSlide seriesSlide && seriesSlide.ExistingSeries == null)
            {
                // Copies, so nothing changes in memory before the wizard is finished.
                seriesSlide.ExistingSeries = new ObservableCollection<UpdateAOSeriesWizardSlide.OldSerie>(
                    GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Inactive).Select(x => new UpdateAOSeriesWizardSlide.OldSerie(x.Clone())));
                seriesSlide.NewSeries = new ObservableCollection<XConfigDocumentsSeriesBE>();
            }
            else if (Slide is UpdateAOSeriesMatchWizardSlide matchSlide)
            {
                var series = (UpdateAOSeriesWizardSlide)getWizardSlide(SeriesKeyId);
                // Each series to stop keeps the match chosen before when the user comes back to this slide.
                var previous = matchSlide.List?.ToDictionary(x => x.OldSerie.Id, x => x.NewSerie) ?? new Dictionary<int, int>();
                matchSlide.NewSeries = series.NewSeries.ToDictionary(x => x.Id, x => x.Id + " - " + x.Description);
                matchSlide.List = new ObservableCollection<UpdateAOSeriesMatchWizardSlide.SerieMatch>(series.ExistingSeries.Where(x => x.Inactive).Select(x =>
                    new UpdateAOSeriesMatchWizardSlide.SerieMatch { OldSerie = x.Serie, NewSerie = previous.TryGetValue(x.Serie.Id, out int id) ? id : 0 }));
            }
        }

        public override bool OnWizarFinish()
        {
            var series = (UpdateAOSeriesWizardSlide)getWizardSlide(SeriesKeyId);
            var match = (UpdateAOSeriesMatchWizardSlide)getWizardSlide(MatchKeyId);
            if (series == null || match == null || !match.CanNavigateNextSlide())
                return false;

            try
            {
                var presenter = new XConfigDocumentsSeriesPresenter();
                foreach (XConfigDocumentsSeriesBE serie in series.NewSeries)
                {
                    if (!presenter.Save(serie, true))
                        return false;
                }
                foreach (UpdateAOSeriesMatchWizardSlide.SerieMatch serieMatch in match.List)
                {
                    presenter.SetSerieInative(serieMatch.OldSerie);
                }

                var replacements = match.List.ToDictionary(x => x.OldSerie.Id, x => x.NewSerie);
                var terminalProvider = new TerminalProvider();
                foreach (TerminalBE terminal in new TerminalPresenter().GetEntityList())
                {
                    var defaults = terminalProvider.GetAllDocDefaultsConfig(terminal.Id);
                    var changed = defaults.Values.Where(x => replacements.ContainsKey(x.SerieId)).ToList();
                    if (changed.Count == 0)
                        continue;
                    changed.ForEach(x => x.SerieId = replacements[x.SerieId]);
                    terminalProvider.DeleteDocDefaultsConfig(terminal.Id);
                    terminalProvider.SaveDocDefaultsConfig(defaults, terminal.Id);
                }
                _finished = true;
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.Show(ex.Message, "Atenção");
                return false;
            }
        }

        /// <summary>The slide of the series to stop and the new series.</summary>
        private class SeriesWizardObject : IWizardObject
        {
            public SeriesWizardObject(WizardBarItem barItem)
            {
                BarItem = barItem;
            }

            public IWizardSlide CreateNew()
            {
                return new UpdateAOSeriesWizardSlide(KeyId);
            }

            public Type GetSlideType()
            {
                return typeof(UpdateAOSeriesWizardSlide);
            }

            public string KeyId
            {
                get { return BarItem.KeyId; }
                set { }
            }

            public WizardBarItem BarItem { get; set; }
        }
    }
}
