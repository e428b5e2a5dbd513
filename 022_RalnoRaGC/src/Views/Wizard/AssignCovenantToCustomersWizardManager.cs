/*
 * Runs a dialog that copies one covenant agreement onto a chosen set of customers and logs each
 * save. The constructor registers six slides (simple filter, advanced filter, customer chooser,
 * extra options, process viewer, log viewer). It also starts a background query for customers
 * whose keys GetAllEntitiesWithGlobalCovenant returns for this agreement. The first Next from a
 * filter slide waits for that query and asks whether to hide those customers. Filter criteria
 * travel between slides through _filter and the chosen customers through _selectedEntities. The
 * options slide builds a worker that runs assignCovenantToCustomer once per customer and writes a
 * summary when the work completes or is canceled.
 */
using DevExpress.Data.Filtering;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    public class AssignCovenantToCustomersWizardManager : WizardManager
    {
        /// <summary>
        /// Snapshot of customers taken when the manager is built; both the chooser slide and the
        /// background query read from it, so entities added to the global list afterwards do not
        /// appear.
        /// </summary>
        List<Entity> _customers = GlobalVars.GlobalListEntity.Where(x => x.IsCustomer).ToList();
        CovenantsAgreementProvider _provider = new CovenantsAgreementProvider();
        /// <summary>
        /// The log name comes from the current time in the current culture's format, with '/', ':'
        /// and spaces turned into '-'.
        /// </summary>
        TasksProcessLog _log = new TasksProcessLog("assignCovenants-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));
        CovenantsAgreement _ca;
        CriteriaOperator _filter;
        List<Entity> _selectedEntities;
        BackgroundActionsWorker _worker;
        /// <summary>
        /// Becomes null once disposed, which is how RequestNextSlide knows the wait has already
        /// happened.
        /// </summary>
        BackgroundWorker _checkCovenantsModel = new BackgroundWorker();
        /// <summary>
        /// Set in a finally block, so a waiter is released even when the query throws.
        /// </summary>
        ManualResetEvent _checkCovenantsModelDone = new ManualResetEvent(false);
        /// <summary>
        /// Customer keys found by the query; SlideLoaded uses it to flag chooser rows.
        /// </summary>
        HashSet<string> _customerCovenantsModelVerified;
        /// <summary>
        /// The same customers as "KeyId - Name" strings, listed in the question shown to the user.
        /// </summary>
        List<string> _customerCovenantsModelVerifiedList;
        /// <summary>
        /// The user's answer. Yes hides already covered customers in the chooser, No is also used
        /// when none were found, and Cancel keeps the wizard on the filter slide.
        /// </summary>
        MessageResult _excludeSameModel;


        /// <summary>
        /// Slides are looked up later by KeyId, not by position. The query is started before the
        /// dialog opens, so it can run while the user composes a filter.
        /// </summary>
        public AssignCovenantToCustomersWizardManager(CovenantsAgreement ca)
        {
            _ca = ca;
            var entityFilter = new EntityFilterComposerWizardObject("entity_simple_filter"){NotShowSupplier = true};
            // The simple filter's request for the advanced filter jumps straight to that slide
            // through GotoAdvancedFilter.
            entityFilter.RequestAdvancedFilter += GotoAdvancedFilter;
            ObjectsList.Add(entityFilter);
            ObjectsList.Add(new EntityAdvancedFilterComposerWizardObject("entity_advanced_filter"){NotShowSupplier = true});
            ObjectsList.Add(new EntitiesChooserWizardObject(new WizardBarItem("entities_chooser"),null)
                {Entities = _customers, ColumnsToShow = new Dictionary<string,int>{ {"KeyId",30}, { "Name",0 },{ "TypeHolder",50}}});
            ObjectsList.Add(new AssignCovenantExtraOptionsWizardObject("extra_options", "Processar"){CA = _ca});
            ObjectsList.Add(new TasksProcessWizardObject(new WizardBarItem("process_viewer")));
            ObjectsList.Add(new TasksProcessLogWizardObject(new WizardBarItem("log_viewer"), _log, null));

            _checkCovenantsModel.DoWork += (s, e) =>
            {
                try
                {
                CovenantsAgreementPresenter cap = new CovenantsAgreementPresenter();
                _customerCovenantsModelVerified = cap.GetAllEntitiesWithGlobalCovenant(_ca.Id);
                // Intersects the snapshot with the returned keys. A returned key that is not among
                // _customers is left out of the list.
                _customerCovenantsModelVerifiedList = _customers.Where(x => _customerCovenantsModelVerified.Contains(x.KeyId)).Select(y => y.KeyId + " - " + y.Name).ToList();
                }
                finally
                {
                    _checkCovenantsModelDone.Set();
                }
            };
            _checkCovenantsModel.Disposed += (s, e) =>
            {
                _checkCovenantsModel = null;
            };
            _checkCovenantsModel.RunWorkerAsync();

            ShowDialog(Language.Translate(44069), 500,400,true,true,true);
        }

        /// <summary>
        /// Back from either the advanced filter or the chooser returns to the simple filter and
        /// hands it _filter. From the advanced slide its result is read first; from the chooser the
        /// last stored criteria are reused.
        /// </summary>
        public override void RequestPreviousSlide()
        {
            object obj = null;
            IWizardObject wizardObj = null;
            switch (Slide.KeyId)
            {
                case "entity_advanced_filter":
                    obj = Slide.Result;
                    // Any result that is not a CriteriaOperator, including null, clears the
                    // filter.
                    if (obj != null && obj is CriteriaOperator) _filter = (CriteriaOperator)obj; else _filter = null;
                    wizardObj = ObjectsList.FirstOrDefault(x => x.KeyId == "entity_simple_filter");
                    if (wizardObj != null && wizardObj is EntityFilterComposerWizardObject)
                    {
                        var entityFilter = (EntityFilterComposerWizardObject)wizardObj;
                        entityFilter.FilterCriteria = _filter;
                        PreviousSlide(ObjectsList.IndexOf(entityFilter), false, true, false, null);
                        return;
                    }
                    break;
                case "entities_chooser":
                    wizardObj = ObjectsList.FirstOrDefault(x => x.KeyId == "entity_simple_filter");
                    if (wizardObj != null && wizardObj is EntityFilterComposerWizardObject)
                    {
                        var entityFilter = (EntityFilterComposerWizardObject)wizardObj;
                        entityFilter.FilterCriteria = _filter;
                        PreviousSlide(ObjectsList.IndexOf(entityFilter), false, true, false, null);
                        return;
                    }
                    break;
            }
            base.RequestPreviousSlide();
        }

        public override void RequestNextSlide()
        {
            object obj = null;
            IWizardObject wizardObj = null;
            switch (Slide.KeyId)
            {
                case "entity_simple_filter":
                case "entity_advanced_filter":
                    // aqui verificar se o cliente selecionado já tem a clausula para permitir "Desabilitar o processamento, caso seja a mesma clausula"
                    if (_checkCovenantsModel != null)
                    {
                        // Blocks until the query finishes. This happens only on the first pass,
                        // because disposing nulls the field.
                        _checkCovenantsModelDone.WaitOne();
                        _checkCovenantsModel.Dispose();
                    }
                    if (_customerCovenantsModelVerifiedList.Count > 0)
                    {
                        _excludeSameModel = MessageDispatcher.ShowMessageList(Language.Translate(44072), Language.Translate(32275), _customerCovenantsModelVerifiedList, MessageButton.YesNoCancel, ViewMessageImage.Question);
                        // Cancel returns before the slide result is read, so the wizard stays put.
                        // The question is asked again on the next Next, this time without the
                        // wait.
                        if (_excludeSameModel == MessageResult.Cancel) return;
                    }
                    else
                    {
                        _excludeSameModel = MessageResult.No;
                    }

                    obj = Slide.Result;
                    // These criteria become the chooser grid's filter.
                    if (obj != null && obj is CriteriaOperator) _filter = (CriteriaOperator)obj; else _filter = null;
                    wizardObj = ObjectsList.FirstOrDefault(x => x.KeyId == "entities_chooser");
                    if (wizardObj != null && wizardObj is EntitiesChooserWizardObject)
                    {
                        var chooser = (EntitiesChooserWizardObject)wizardObj;
                        chooser.FilterCriteria = _filter;
                        NextSlide(ObjectsList.IndexOf(chooser), true, false, true, null);
                    }
                    else
                    {
                        base.RequestNextSlide();
                    }
                    break;
                case "entities_chooser":
                    obj = Slide.Result;
                    // A result that is not a List<Entity> leaves _selectedEntities at its previous
                    // value.
                    if (obj != null && obj is List<Entity>) _selectedEntities = (List<Entity>)obj;
                    wizardObj = ObjectsList.FirstOrDefault(x => x.KeyId == "extra_options");
                    if (wizardObj != null && wizardObj is AssignCovenantExtraOptionsWizardObject)
                    {
                        NextSlide(ObjectsList.IndexOf((AssignCovenantExtraOptionsWizardObject)wizardObj), true, false, true, null);
                    }
                    else
                    {
                        base.RequestNextSlide();
                    }
                    break;
                case "extra_options":
                    wizardObj = ObjectsList.FirstOrDefault(x => x.KeyId == "process_viewer");
                    if (wizardObj != null && wizardObj is TasksProcessWizardObject)
                    {
                        // Unhooks a worker from an earlier pass through this slide, so its events
                        // no longer reach this manager.
                        if(_worker!=null)
                        {
                            _worker.WorkCompleted -=WorkCompleted;
                            _worker.WorkCanceled -= WorkCanceled;
                        }
                        _worker =new BackgroundActionsWorker();
                        // One action per selected customer; three customers give three actions,
                        // each saving its own copy.
                        foreach (var entity in _selectedEntities)
                        {
                            _worker.AddAction<Entity>(assignCovenantToCustomer, entity, null);
                        }

                        _worker.WorkCompleted += WorkCompleted;
                        _worker.WorkCanceled += WorkCanceled;

                        var wObj = (TasksProcessWizardObject)wizardObj;
                        // Cleared so the viewer shows only the worker just built.
                        wObj.Workers.Clear();
                        wObj.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>(Language.Translate(44073), _worker));
                        NextSlide(ObjectsList.IndexOf(wObj), false, false, false, null);
                    }
                    else
                    {
                        base.RequestNextSlide();
                    }
                    break;
                case "process_viewer":
                    wizardObj = ObjectsList.FirstOrDefault(x => x.KeyId == "log_viewer");
                    if (wizardObj != null && wizardObj is TasksProcessLogWizardObject)
                    {
                        NextSlide(ObjectsList.IndexOf((TasksProcessLogWizardObject)wizardObj), false, true, false, null);
                    }
                    else
                    {
                        base.RequestNextSlide();
                    }
                    break;
                default:
                    base.RequestNextSlide();
                    break;
            }
        }

        /// <summary>
        /// After a Yes, each chooser row gets Flag = false when its key was found by the query.
        /// Flag = true is then ANDed onto the grid filter, which hides those rows and keeps any
        /// existing criteria. For example, [Name] Like 'A%' becomes ([Name] Like 'A%') And [Flag] =
        /// true.
        /// </summary>
        public override void SlideLoaded()
        {
            if (Slide.KeyId == "entities_chooser" && _excludeSameModel == MessageResult.Yes)
            {
                var entitiesSlide = (EntitiesChooserWizardSlide)Slide;
                foreach (var checkableEntity in entitiesSlide.Entities)
                {
                    checkableEntity.Flag = !_customerCovenantsModelVerified.Contains(checkableEntity.Entity.KeyId);
                }

                if (entitiesSlide.MainGrid.FilterCriteria != null)
                {
                    entitiesSlide.MainGrid.FilterCriteria = new GroupOperator(GroupOperatorType.And, entitiesSlide.MainGrid.FilterCriteria,
                        new BinaryOperator("Flag", true));
                }
                else
                {
                    entitiesSlide.MainGrid.FilterCriteria =
                        new BinaryOperator("Flag", true);
                }
            }
        }

        /// <summary>
        /// Closing is allowed on every slide except the process viewer. There, the
        /// TasksProcessWizardSlide's CancelRequest decides, and it is told whether the cancel
        /// button was used.
        /// </summary>
        public override bool OnClose(bool cancelButton = false)
        {
            return Slide.KeyId != "process_viewer" || (Slide == null ||
                                                       (!(Slide is TasksProcessWizardSlide) ||
                                                        ((TasksProcessWizardSlide)Slide).CancelRequest(cancelButton)));
        }

        private void GotoAdvancedFilter(object sender, EventArgs e)
        {
            object obj = Slide.Result;
            // Carries the simple filter's current criteria into the advanced slide.
            if (obj != null && obj is CriteriaOperator) _filter = (CriteriaOperator)obj; else _filter = null;
            var wizardObj = ObjectsList.FirstOrDefault(x => x.KeyId == "entity_advanced_filter");
            if (wizardObj != null && wizardObj is EntityAdvancedFilterComposerWizardObject)
            {
                var chooser = (EntityAdvancedFilterComposerWizardObject)wizardObj;
                chooser.FilterCriteria = _filter;
                NextSlide(ObjectsList.IndexOf(chooser), true, false, true, null);
            }
        }

        /// <summary>
        /// Runs once per selected customer on the worker. It clones _ca, gives the copy a new
        /// CustomerCovenantAgreementId and the customer's key and name, and changes no field of _ca
        /// itself. It then saves the copy and logs one line.
        /// </summary>
        void assignCovenantToCustomer(Entity entity)
        {
            CovenantsAgreement cov = _ca.Clone();
            cov.CustomerCovenantAgreementId = Guid.NewGuid();
            cov.EntityKeyId = entity.KeyId;
            cov.EntityName = entity.Name;

            _log.Add(
                new TasksProcessLogLine(
                    Language.Translate(44074),
                    Language.Translate(31),
                    (_provider.Save(cov, true, true)
                        ? Language.Translate(40426)
                        : Language.Translate(40427)),
                    entity.KeyId,
                    entity.Name));
        }

        /// <summary>
        /// Completion and cancellation write the same summary and differ only in the closing
        /// message.
        /// </summary>
        void WorkCompleted(object sender, EventArgs e)
        {
            WriteLogResume(Language.Translate(44079));
        }

        void WorkCanceled(object sender, EventArgs e)
        {
            WriteLogResume(Language.Translate(44080));
        }

        /// <summary>
        /// Adds the log file path, success and failure counts, processed against selected (a cancel
        /// after 4 of 10 gives 4 and 10), and the given closing message, then writes the summary.
        /// </summary>
        private void WriteLogResume(string str)
        {
            _log.LogResume.Add(Language.Translate(44094) + _log.LogFile);
            _log.LogResume.Add(Language.Translate(44108));
            _log.LogResume.Add(Language.Translate(44095) + _log.LogDetailed.Count(x => x.Status == Language.Translate(40426)));
            _log.LogResume.Add(Language.Translate(44096) + _log.LogDetailed.Count(x => x.Status == Language.Translate(40427)));
            _log.LogResume.Add(Language.Translate(44097, _log.LogDetailed.Count.ToString(), _selectedEntities.Count.ToString()));
            _log.LogResume.Add(str);
            _log.WriteResume();
        }
    }
}
