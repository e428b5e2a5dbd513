/*
 * Drives the consent panel shown on an entity's screen, where the entity is the
 * IPersonalDataHolder held in Model. There are three ways to record consent. A blank form can be
 * printed or exported to PDF. Archives can be attached from the current consent batch. Or the form
 * can be exported, signed and archived. The last two paths each build a DigitalArchiveViewModel
 * for the entity's RGPD folder and save a GDPREntityConsentmentResponse linking the batch, the
 * entity and one archive Guid. When that save succeeds, they mark the entity's consent status OK.
 * Every path except ShowEntityConsentment first calls VerifyIfExistQuestions, and Model must be
 * set before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// This viewmodel is intended to be used in every view tat presents the GDPR panel in order to have access
    /// To Digital Archive or Entity Consentment
    /// </summary>
    public class EntityConsentmentUCViewModel
        : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Supplies the current consent batch used by both saving paths. It is created once in the
        /// constructor.
        /// </summary>
        private RalnoRa.ViewModel.GDPRManagerViewModel _gdprManager;
        // Digital Archive
        private DigitalArchiveViewModel _digitalArchiveViewModel;


        // Entity
        private IPersonalDataHolder _model;


        #endregion


        #region Props

        /// <summary>
        /// Get the model
        /// </summary>
        public IPersonalDataHolder Model
        {
            get { return _model; }
            set { _model = value;
                RaisePropertyChanged("Model");
                //Ok, must notify the info about the DigitalArchiveId and the ModelId because the Document Layout does not refresh automatically
                RaisePropertyChanged("ModelId");
                RaisePropertyChanged("DigitalArchiveId");
            }
        }

        public DigitalArchiveViewModel DigitalArchiveViewModel 
        {
            get { return _digitalArchiveViewModel; }
            set { _digitalArchiveViewModel = value; }
        }

        /// <summary>
        /// ModelId and DigitalArchiveId read straight through Model and cache nothing, so they
        /// reflect the current entity only after the Model setter has raised their change
        /// notifications.
        /// </summary>
        public string ModelId 
        {
            get { return Model.EntityId; }
        }

        public string DigitalArchiveId 
        {
            get { return Model.DigitalArchiveId; }
        }


        #endregion


        #region Event

        /// <summary>
        /// ShowEntityConsentment raises this with the entity's saved responses, and only when at
        /// least one exists.
        /// </summary>
        public EventHandler<EntityConsentmentResponseEventArgs> SeeEntityConsentmentResponseRequest;



        /// <summary>
        /// AddEntityConsentmentFile raises this only when the Consentment_Questions module is
        /// active. A handler signals acceptance through Handled and can fill SelectedQuestions,
        /// keyed by batch id.
        /// </summary>
        public event EventHandler<ConsentmentQuestionsEventArgs> RequestConsentmentQuestionFileAdd;


        #endregion


        #region Constructor

        public EntityConsentmentUCViewModel()
        {
            _gdprManager = new RalnoRa.ViewModel.GDPRManagerViewModel();
        }



        #endregion


        #region Functions


        /// <summary>
        /// Every layout option the user picks may both print and export. A print failure is shown
        /// as a warning, and the loop goes on to the PDF step and the next option.
        /// </summary>
        public void PrintConsentmentForm()
        {
            if (!VerifyIfExistQuestions())
                return;

            // Each question is passed with its flag false, whereas the signing path passes true.
            // Keys and texts come straight from the global GDPR settings.
            List<ConsentmentFormData> _data = new List<ConsentmentFormData>()
            {
                new ConsentmentFormData()
                {
                    Entity = Model,
                    GDPRSettings = GlobalVars.GDPR,
                    Questions= GlobalVars.GDPR.Questions.Select(x => new Tuple<int, string, bool>(x.Key, x.Value, false)).ToList()
                }
            };

            var _layoutPresenter = new LayoutPresenter();

            // Offers every layout stored under the ConsentmentFormData layout path. Nothing is
            // printed unless the main window marks the request Handled.
            PrintLayoutOptsRequestEventArgs _req = MainWindowViewModel.OnPrintLayoutOptsRequest(_layoutPresenter.GetAll($"{typeof(ConsentmentFormData).GetOthersLayoutPath()}", false), this);

            if (_req.Handled)
            {
                foreach (PrintLayoutOpt _printOpt in _req.PrintLayoutOpts)
                {
                    PrintingSetting _settings = _printOpt.ToSettings(false, true, true);
                    _settings.LabelOffset = _printOpt.LabelOffset;

                    var _layout = _printOpt.Layout;
                    // A layout loaded without its content gets it filled through the provider,
                    // passed by ref so the filled instance comes back.
                    if (_layout.Content == null)
                    {
                        LayoutProvider _lprov = new LayoutProvider();
                        _lprov.FillContent(ref _layout);
                    }


                    if (_printOpt.PrintToPrinter)
                    {
                        _settings.PrintMode = PrintingMode.Print;

                        try
                        {

                            PrintEngine.Print(_data, _printOpt.Layout, _settings);
                        }
                        catch (Exception _ePrint)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), _ePrint.Message);
                        }
                    }


                    if (_printOpt.PrintToPdf)
                    {
                        // The user picks the PDF target. The export reuses only the copy count and
                        // printer name from the print settings, and it is skipped if the dialog is
                        // not handled.
                        FileChooserEventArgs _fcea = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Save);
                        _fcea.Filter = $"{Language.Translate(31817)} (.pdf)|*.pdf|All Files (*.*)|*.*";
                        _fcea.Filename = _settings.LayoutName + ".pdf";
                        _fcea.Title = Language.Translate(31818);
                        MainWindowViewModel.ShowFileChooserDialog(this, _fcea);

                        if (_fcea.Handled)
                        {
                            var _pdfExpOpt = new PrintingSetting() {
                                PrintMode = PrintingMode.Export,
                                LayoutName = _fcea.Filename,
                                CopyNumber = _settings.CopyNumber
                            };

                            _pdfExpOpt.PrinterName = _settings.PrinterName;

                            PrintEngine.Export(_data, _printOpt.Layout, _pdfExpOpt);
                        }


                    }



                }
            }
        }


        /// <summary>
        /// Used in Library Printed Version Mode
        /// Attach, from a consentment batch, to the entity a snapshot of the answers to the questions
        /// </summary>
        public void AddEntityConsentmentFile()
        {
            // Stops before any archive work when no current batch exists, so a response is never
            // saved without a BatchId.
            if (!VerifyIfExistQuestions())
                return;


            var batch = _gdprManager.GetCurrentEntityConsentmentBatch();
            if (batch == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42796), Language.Translate(42797));
                return;
            }


            ConsentmentQuestionsEventArgs _args = new ConsentmentQuestionsEventArgs()
            {
                AllConsentmentBatch = new List<GDPREntityConsentmentBatch>()
                {
                    batch
                }
            };


            // A fresh archive panel bound to the entity through DigitalArchiveId. The RGPD folder
            // is added so new archives land there.
            _digitalArchiveViewModel = new DigitalArchiveViewModel(Model.GetType(), true);
            _digitalArchiveViewModel.CurrentEntity = new DigitalArchiveEntity()
            {
                KeyId = this.DigitalArchiveId
            };
            _digitalArchiveViewModel.PanelDescription = Language.Translate(42798);
            _digitalArchiveViewModel.IsNewEntity = false;
            _digitalArchiveViewModel.IsNewEntityEditable = true;
            _digitalArchiveViewModel.AddFolderToEntity("RGPD");

            if (_digitalArchiveViewModel.SelectedDigitalArchiveDirectory != null)
            {
                System.Console.WriteLine();
            }



            // With the module active, the method returns without saving anything unless a handler
            // marked the arguments Handled, and that includes the case of no subscriber. With it
            // inactive, no question selection is requested.
            if(SolroMex.IsModuleActive(LicenseModules.Consentment_Questions))
            {
                if (RequestConsentmentQuestionFileAdd != null)
                {
                    RequestConsentmentQuestionFileAdd(this, _args);
                }
            
                if (!_args.Handled)
                    return;
            }

            List<Guid> _generatedAttach = new List<Guid>();
            // Archives still InMemory are the ones not yet persisted. They get the RGPD tag, and
            // their Guids are kept in order so the first one can be linked to the response.
            foreach(var _d in _digitalArchiveViewModel.DigitalArchivesPreview)
            {
                if(_d.InMemory)
                {
                    _d.HashTag = "RGPD";
                    _generatedAttach.Add(_d.Guid);
                }
            }

            try
            {
                
                // The InMemory entries are flagged as system archives before Saved is set. The
                // finally block then unlinks and disposes the panel even when saving throws.
                _digitalArchiveViewModel.DigitalArchiveList.ForEach(x => {
                    if (x.InMemory)
                        x.SystemArchive = true;
                });

                _digitalArchiveViewModel.Saved = true;
            }
            finally
            {
                _digitalArchiveViewModel.ClearLinks();
                _digitalArchiveViewModel.Dispose();
            }


            //
            // ==== Save the consentment form in database with the respective attach
            //
            GDPREntityConsentmentResponseProvider _dp = new GDPREntityConsentmentResponseProvider();

            // The response links only the first archive added in this call, or Guid.Empty when
            // none was added.
            var response = new GDPREntityConsentmentResponse()
            {
                BatchId = batch.BatchId,
                EntityId = Model.EntityId.ToString(),
                Type = GDPRConsentPaths.DigitalArchiveDocument,
                DigitalArchiveId = _generatedAttach.Count > 0 ? _generatedAttach[0] : Guid.Empty,
                ResponseDate = DateTime.Now,
                EntityTypeHolder = this.Model.GetType(),
            };


            // Falls back to the sum of every question key when the handler didn't accept or
            // selected nothing. For example, keys 1, 2 and 4 give 7. Otherwise the handler's value
            // stored under this batch's id is used.
            if (!_args.Handled || _args.SelectedQuestions == null || _args.SelectedQuestions.Count == 0)
                response.Answers = batch.Questions.Sum(x => x.Key);
            else
                response.Answers = _args.SelectedQuestions[batch.BatchId];

            
            // Only a successful save sets the status OK and pushes it through
            // SensitiveDataManager. Raising Model then refreshes the bound view, along with
            // ModelId and DigitalArchiveId.
            if (_dp.Save(response))
            {
                Model.EntityConsentmentStatus = EntityConsentmentState.OK;

                SensitiveDataManager.UpdateEntityConsentmentStatus(Model);
                RaisePropertyChanged("Model");
                MessageDispatcher.ViewMessage(Language.Translate(42796), Language.Translate(42799));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), Language.Translate(42800));
            }
        }


        public void DigitalSignatureConsentment()
        {
            if (!VerifyIfExistQuestions())
                return;

            // Same batch guard as the attach path, but with its own message text.
            var batch = _gdprManager.GetCurrentEntityConsentmentBatch();
            if (batch == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42796), Language.Translate(42801));
                return;
            }

            // Questions are passed with their flag true, unlike the blank printed form.
            var _data = new List<ConsentmentFormData>()
            {
                new ConsentmentFormData()
                {
                    Entity = Model,
                    GDPRSettings = GlobalVars.GDPR,
                    Questions= GlobalVars.GDPR.Questions.Select(x => new Tuple<int, string, bool>(x.Key, x.Value, true)).ToList()
                }
            };


            //
            // =========================== DOES THE FORM TEMPLATE EXISTS ?????

            var token = MessageDispatcher.ShowWaitingDialog(Language.Translate(42802), true);


            LayoutPresenter _layoutPresenter = new LayoutPresenter();
            // A null layout list aborts with a warning. Every exit below also cancels the waiting
            // dialog opened just above it.
            var layout = _layoutPresenter.GetAll($"{typeof(ConsentmentFormData).GetOthersLayoutPath()}", false);
            if (layout == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), Language.Translate(42803));
                token.Cancel();
                return;
            }


            Layout doc = null;
            if (layout.Count > 0)
            {

                // The layout flagged IsDefault is used, or the first one when none is flagged. When
                // the list is empty, doc stays null and the method just closes the wait dialog at the end.
                doc = layout.FirstOrDefault(x => x.IsDefault) ?? layout.FirstOrDefault();

            }
            else
            {
                doc = layout.FirstOrDefault();
            }



            if (doc != null)
            {//If doc is null, there was no layout printing saved
                if (doc.Content == null)
                {
                    LayoutProvider _lprov = new LayoutProvider();
                    _lprov.FillContent(ref doc);
                }


                // The file name is fixed, so each signing run writes to the same temp file name.
                // An empty path from GetTempPath ends the run with a warning.
                string _fn = $"Consentimento.pdf";
                
                var _tempPath = RalnoRa.GC.Core.Utils.Utils.GetTempPath(_fn);
                if (!string.IsNullOrEmpty(_tempPath))
                {

                    // Exports one copy silently, with no print dialog, to the temp path. That file
                    // is the input to the signing call.
                    PrintingSetting _opts = new PrintingSetting()
                    {
                        PrintMode = PrintingMode.Export,
                        LayoutName = _tempPath,
                        CopyNumber = 1,
                        ShowPrintDialog = false
                    };

                    
                    if (PrintEngine.Export(_data, doc, _opts))
                    {//Export OK

                        //
                        //  Digital Signature
                        //
                        FunctionResponse _response = CCReader.SignPdf(_tempPath);
                        // On a failed signature, an ErrorList that is present but empty gets a
                        // generic warning. A null or non-empty list is reported through
                        // ShowErrorMessage.
                        if (!_response.Success)
                        {
                            token.Cancel();
                            //list of exception
                            if (_response.ErrorList != null && _response.ErrorList.Count == 0)
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), 
                                                                Language.Translate(42804));
                            }
                            else
                            {
                                _response.ShowErrorMessage();
                            }
                            return;
                        }





                        //
                        //      Add the Digital signed filed to the entity
                        //
                        _digitalArchiveViewModel = new DigitalArchiveViewModel(Model.GetType(), true);
                        // The archive panel is rebuilt for the entity and the RGPD folder added
                        // before the signed PDF is inserted. The order matters, as the comment
                        // below explains.
                        _digitalArchiveViewModel.CurrentEntity = new DigitalArchiveEntity()
                        {
                            KeyId = this.DigitalArchiveId
                        };
                        _digitalArchiveViewModel.AddFolderToEntity("RGPD");


                        //
                        // Curiosly, you can't add an archive to entity if the folder is not being showed
                        // here, it's depicted the archives of selected folder
                        //
                        _digitalArchiveViewModel.NewDigitalArchive(_tempPath, _fn, "", "RGPD", true);


                        //
                        //      Change the consentment to OK for this entity in specific batch
                        //
                        Guid _savedAttach = Guid.Empty;
                        // The Guid of the list's last entry becomes the response's
                        // DigitalArchiveId. It stays Guid.Empty only if that entry is null.
                        DigitalArchive _d = _digitalArchiveViewModel.DigitalArchiveList.Last();
                        if (_d != null)
                        {
                            _savedAttach = _d.Guid;
                        }




                        //
                        // Save the consentment form in database with the respective attach
                        //
                        GDPREntityConsentmentResponseProvider _dp = new GDPREntityConsentmentResponseProvider();

                        // Answers always counts every question of the batch here. No question
                        // selection is offered on this path.
                        var response = new GDPREntityConsentmentResponse() {
                            BatchId = batch.BatchId,
                            EntityId = Model.EntityId.ToString(),
                            Type = GDPRConsentPaths.DigitalArchiveDocument, 
                            DigitalArchiveId = _savedAttach,
                            ResponseDate =  DateTime.Now,
                            EntityTypeHolder = this.Model.GetType(),
                            Answers = batch.Questions.Sum(x => x.Key)
                        };

                        // Mirrors the attach path: a successful save marks the entity OK and
                        // refreshes the bound Model.
                        if (_dp.Save(response))
                        {
                            Model.EntityConsentmentStatus = EntityConsentmentState.OK;

                            SensitiveDataManager.UpdateEntityConsentmentStatus(Model);
                            RaisePropertyChanged("Model");
                            MessageDispatcher.ViewMessage(Language.Translate(42796), Language.Translate(42805));
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65),
                                                            Language.Translate(42806));
                        }
                    }
                    else
                    {//EXPORT NOK
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), 
                                                        Language.Translate(42807));

                        token.Cancel();
                        return;
                    }
                }
                else
                {//Path of output not accessible
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), Language.Translate(42808));
                    token.Cancel();
                    return;
                }
            }

            // Reached after a successful save or a failed one, and also when no layout could be
            // chosen. In that last case nothing is exported.
            token.Cancel();
        }//函數 DigitalSignatureConsentment 結束



        /// <summary>
        /// Loads every stored response for this entity id. An empty or null result gives the user
        /// no feedback, because the event is not raised.
        /// </summary>
        public void ShowEntityConsentment()
        {
            var provider = new GDPREntityConsentmentResponseProvider();
            List<GDPREntityConsentmentResponse> batchResponses = 
                            provider.GetByEntity(Model.EntityId.ToString());


            if (batchResponses != null && batchResponses.Count > 0)
            {
                EntityConsentmentResponseEventArgs _args = new EntityConsentmentResponseEventArgs()
                {
                    Responses = batchResponses
                };

                if(this.SeeEntityConsentmentResponseRequest!=null)
                SeeEntityConsentmentResponseRequest(this, _args);
            }

        }



        /// <summary>
        /// Blocks only when the GDPR settings and their question list both exist and the list is
        /// empty. Null settings or a null list return true.
        /// </summary>
        private bool VerifyIfExistQuestions()
        {
            if (RalnoRa.Utils.GlobalVars.GDPR != null && RalnoRa.Utils.GlobalVars.GDPR.Questions != null &&
                    RalnoRa.Utils.GlobalVars.GDPR.Questions.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42809));
                return false;
            }


            return true;
        }

        #endregion


        #region ViewModelBase (the panel of an entity's screen, linked to its entity: no ribbon or presenter of its own)

        /// <summary>
        /// Wires the panel into ViewModelBase. The model type is the holder interface, commands are
        /// always executable, and there is no menu or presenter. The base model is the current
        /// entity.
        /// </summary>
        public override Type ModelType => typeof(IPersonalDataHolder);

        public override string Title => Language.Translate(42059);

        public override MenuGroups Menu => null;

        protected override bool CanExecute(CommandParameter param) => true;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => _model;

        #endregion
    }


    /// <summary>
    /// Carries the responses from ShowEntityConsentment to whoever handles
    /// SeeEntityConsentmentResponseRequest.
    /// </summary>
    public class EntityConsentmentResponseEventArgs : EventArgs 
    {
        public string Path { get; set; }

        public List<GDPREntityConsentmentResponse> Responses { get; set; }
    }


}
