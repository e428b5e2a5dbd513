/*
 * Runs a two-step wizard for a document series: the first slide picks document types, and the
 * second communicates their counters. A view model built from the series supplies the selectable
 * types, checks a selection for collisions and keeps the saved selection that the second slide
 * lists. Moving back saves the selection or drops the communication slide; moving forward
 * validates it. Next on the second slide starts the communication, whose progress and end arrive
 * through two callbacks. _isProcessing blocks navigation, finishing and closing while a run is
 * active, and _isProcessed blocks navigation after a completed run.
 */
using DevExpress.Xpf.Editors;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.GC.Utils;
using System;
using RalnoRa.ViewModel;
using BarManager = DevExpress.Xpf.Bars.BarManager;
using DevExpress.Data.Filtering;
using RalnoRa.License;
using System.Windows.Documents;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public class NewSeriesCommunicationWizardManager : WizardManager
    {
        #region VARIABLES

        /// <summary>
        /// True from the start of a communication until ComunicationEnded runs.
        /// </summary>
        bool _isProcessing;
        /// <summary>
        /// Set only after a run that was not canceled; from then on both navigation requests are
        /// ignored.
        /// </summary>
        bool _isProcessed;
        /// <summary>
        /// Makes the next SlideLoaded return at once; each backward request sets it and that load
        /// clears it.
        /// </summary>
        bool _dontLoadBackwards;
        NewSeriesCommunicationWizardViewModel _viewModel;

        TasksProcessLog _log;

        bool _startup = true;

        #endregion VARIABLES

        #region CONSTRUCTORS

        public NewSeriesCommunicationWizardManager(XConfigDocumentsSeriesBE serie)
        {
            _viewModel = new NewSeriesCommunicationWizardViewModel(serie);

            // These keys are the same strings the switches below compare against Slide.KeyId.
            BarItems.Add(new WizardBarItem("select_docTypes", "Selecção de Documentos", null));
            BarItems.Add(new WizardBarItem("comunicate_counters", "Comunicação de Contadores", null));

            // i pairs each wizard object with the bar item at the same position: 0 for selection,
            // 1 for communication.
            int i = 0;

            ObjectsList.Add(new ObjectsChooserWizardObject<NewSeriesCommunicationWizardViewModel.DocCommunicationConfig>(BarItems[i++], null)
            {
                Caption = "Selecção de Documentos",
                ShowDescription = true,
                Description = "Seleccione os tipos de documento que pretende comunicar para a série '" + serie.Id + "'.",
                Values = _viewModel.DocTypesToSelect,
                ColumnsToShow = new Dictionary<string, int>
                {
                    { "", 0 },
                    { "DocKeyId", 30 },
                    { "DocDescription", 60 },
                    { "ATNatureKeyId", 60 }
                }
            });
            ObjectsList.Add(new DocSeriesCommunicationATWizardObject(BarItems[i++]));

            ShowDialog("Comunicação de Séries", 740, 400, true, true, true);
        }

        #endregion CONSTRUCTORS

        #region METHODS

        public override void BarItemRequestPreviousSlide(int index)
        {
            if (_isProcessing || _isProcessed)
                return;

            // Set before the base call, so the next SlideLoaded skips its setup.
            _dontLoadBackwards = true;

            switch (Slide.KeyId)
            {
                case "select_docTypes":
                    // Keeps the selection made so far; unlike the forward move, it is not checked
                    // for collisions here.
                    var selectionList = Slide.Result as List<NewSeriesCommunicationWizardViewModel.DocCommunicationConfig>;
                    if (selectionList != null)
                        _viewModel.SaveSelectedDocTypes(selectionList);
                    break;
                case "comunicate_counters":
                    //Se voltar para trás no 2º slide, apaga o 2º slide e volta a executar o load desse slide
                    SlidesList.Remove(Slide);
                    break;
            }

            base.BarItemRequestPreviousSlide(index);
        }

        public override void BarItemRequestNextSlide(int index)
        {
            if (_isProcessing || _isProcessed)
                return;


            switch (Slide.KeyId)
            {
                case "select_docTypes":
                    var selectionList = Slide.Result as List<NewSeriesCommunicationWizardViewModel.DocCommunicationConfig>;
                    if (selectionList != null)
                    {
                        // Only a collision-free selection is saved and advances; otherwise the
                        // wizard stays on this slide and the error is shown.
                        var verify = _viewModel.VerifyDocTypesColisions(selectionList);
                        if (verify.Success)
                        {
                            _viewModel.SaveSelectedDocTypes(selectionList);
                            NextSlide(index);
                        }
                        else
                            verify.ShowErrorMessage();
                    }

                    break;

                case "comunicate_counters":
                    // The communication slide's result is a list of another view model's line
                    // type; if the cast fails, pressing Next does nothing.
                    var list = Slide.Result as List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>;
                    if (list != null)
                    {
                        // Raised before the run starts, so navigation, finishing and closing are
                        // refused until ComunicationEnded clears it.
                        _isProcessing = true;

                        // The log name uses the current time text with slashes, colons and spaces
                        // replaced by dashes, so it contains none of those characters.
                        _log = new TasksProcessLog("SeriesCommunication-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));
                        var processManager = new SeriesCommunicationWizardViewModel(true);
                        // UpdateLineValidation receives per-line progress, and ComunicationEnded
                        // is called when the run ends.
                        processManager.ComunicateCounters(list, UpdateLineValidation, ComunicationEnded);
                    }

                    break;
                default:
                    base.BarItemRequestNextSlide(index);
                    break;
            }
        }

        public override void SlideLoaded()
        {
            // Consumes the flag set by a backward move, so that load performs no setup.
            if (_dontLoadBackwards)
            {
                _dontLoadBackwards = false;
                return;
            }

            if (Slide.KeyId == "comunicate_counters")
            {
                _startup = false;

                // The counters and the processed state come from the view model, which holds the
                // selection saved on the first slide.
                if (Slide is DocSeriesCommunicationATWizardSlide)
                {
                    // Next is relabeled Comunicar and shown, because pressing it on this slide
                    // starts the communication.
                    ButtonNext.Content = "Comunicar";
                    ButtonNext.Visibility = Visibility.Visible;

                    (Slide as DocSeriesCommunicationATWizardSlide).SetListCountersToCommunicate(_viewModel.GetCountersToComunicateDictionary(), _viewModel.Proccessed);
                }
            }
        }

        public override bool OnWizarFinish()
        {
            // Finishing is refused while a run is active.
            if (_isProcessing)
                return false;

            return base.OnWizarFinish();
        }

        public override bool OnClose(bool cancelButton = false)
        {
            if (_isProcessing)
                return false;

            // Both known slides fall through to returning true, so closing is allowed whenever no
            // run is active.
            switch (Slide.KeyId)
            {
                case "select_docTypes":
                    break;
                case "comunicate_counters":
                    break;
            }

            return true;
        }

        private void UpdateLineValidation(SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig line, int proccess, string validation)
        {
            // Line results are forwarded only while the communication slide is shown.
            if (Slide is DocSeriesCommunicationATWizardSlide)
                (Slide as DocSeriesCommunicationATWizardSlide).ValidateLine(line, proccess, validation);
        }

        private void ComunicationEnded(bool canceled)
        {
            // A canceled run shows no message and leaves _isProcessed false, so the user can still
            // move between slides; only a completed run locks navigation.
            if (!canceled)
            {
                //Processado com sucesso
                if (_viewModel.CurrentSerie != null && _viewModel.CurrentSerie.Offline)
                    MessageDispatcher.Show("Processo de comunicação terminado." + "\n" + "A série é offline, atualize a base de dados offline para o posto.", "Comunicar");
                else
                    MessageDispatcher.Show("Processo de comunicação terminado.", "Comunicar");

                _isProcessed = true;
            }

            // Cleared in both outcomes, which allows finishing and closing again.
            _isProcessing = false;
        }

        #endregion METHODS
    }
}
