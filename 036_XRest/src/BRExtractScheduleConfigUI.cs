/*
 * Lets the user schedule monthly and weekly emailing of fiscal document extracts (SAT, NFCe, NFe,
 * NFSe) to the accounting recipients, or send a sample for the current month right away. The
 * constructor builds the widgets, LoadVars fills them from the stored config entities and any
 * existing scheduled tasks, and the toggle handlers keep each document-type box enabled only while
 * its schedule box is checked and that document manager is active. Saving writes the checkbox
 * states back into the config entities, then creates, updates or deletes the monthly and weekly
 * tasks. The selected document types are stored in each task's TaskData as an integer bitmask.
 * When no accounting recipient is configured, the form is disabled apart from exit.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using System.Linq;
using XRest.Util;
using RalnoRa.Business.Brazil;

namespace XRest
{
    /// <summary>
    /// Exit-only form whose widgets are built in the constructor. Its state lives in the config
    /// entities loaded by LoadVars and the two task providers.
    /// </summary>
    public class BRExtractScheduleConfigUI : XRest.CommonFormUI
    {
        /// <summary>
        /// Master switches for the monthly and weekly schedules. Their Active state is stored as
        /// SendMonthlyExtract and SendWeeklyExtract on the general fiscal config, and their Toggled
        /// handlers gate the per-type boxes.
        /// </summary>
        private CheckButton scheduleMonthly;
        private CheckButton scheduleWeekly;

        /// <summary>
        /// Per-document-type boxes for the monthly schedule. They map one to one onto each type
        /// config's SendMonthlyExtract flag and, in the save path, onto bits 2 (NFCe), 1 (NFe), 4
        /// (SAT) and 8 (NFSe).
        /// </summary>
        private CheckButton nfceMonthlyCheckBox;
        private CheckButton nfeMonthlyCheckBox;
        private CheckButton satMonthlyCheckBox;
        private CheckButton nfseMonthlyCheckBox;

        /// <summary>
        /// Weekly counterparts of the monthly boxes. They map onto SendWeeklyExtract and onto the
        /// same bit values.
        /// </summary>
        private CheckButton nfceWeeklyCheckBox;
        private CheckButton nfeWeeklyCheckBox;
        private CheckButton satWeeklyCheckBox;
        private CheckButton nfseWeeklyCheckBox;

        /// <summary>
        /// Free-text day fields, parsed only on save. Weekly accepts 1 to 7 with Monday as 1,
        /// monthly accepts 1 to 27, and anything else falls back to 1.
        /// </summary>
        private EntryXD scheduleWeeklyDayText;
        private EntryXD scheduleMonthlyDayText;

        /// <summary>
        /// Config entities created and filled in LoadVars and written back by ButtonSave_Clicked.
        /// The save path reads their flags after updating them, so they must reflect the checkboxes
        /// before the task logic runs.
        /// </summary>
        private RalnoRa.Entities.Brazil.BrazilFiscalConfigBE _fiscalConfig;
        private RalnoRa.Entities.Brazil.NFeConfigBE _nfe;
        private RalnoRa.Entities.Brazil.NFCeConfigBE _nfce;
        private RalnoRa.Entities.Brazil.SatConfigBE _sat;
        private RalnoRa.Entities.Brazil.NFSeConfigBE _nfse;

        private RalnoRa.Business.Brazil.BRFiscalDocumentEmailService _brFiscalDocumentEmailService;
        /// <summary>
        /// Each provider is treated as holding at most one task of its kind: the first entry found
        /// is the one updated, and all entries are removed when its schedule is switched off.
        /// </summary>
        private RalnoRa.Data.AppTaskProvider<RalnoRa.Entities.BRMonthlyReportTask> _monthlyTaskProvider;
        private RalnoRa.Data.AppTaskProvider<RalnoRa.Entities.BRWeeklyReportTask> _weeklyTaskProvider;

        public BRExtractScheduleConfigUI(Gtk.Window parentWindow, RalnoRa.Business.Brazil.BRFiscalDocumentEmailService brFiscalDocumentEmailService) : base(parentWindow, 700, 450, "XRest.BRExtractScheduleConfigUI", "Extrato mensal")
        {
            // Must run before anything is packed into Content or ContentButtons, which the rest of
            // the constructor uses.
            this.Initialize(CommonFormUI.FormType.ExitOnlyForm, false);

            this._brFiscalDocumentEmailService = brFiscalDocumentEmailService;
            this._monthlyTaskProvider = new RalnoRa.Data.AppTaskProvider<RalnoRa.Entities.BRMonthlyReportTask>();
            this._weeklyTaskProvider = new RalnoRa.Data.AppTaskProvider<RalnoRa.Entities.BRWeeklyReportTask>();

            Gtk.Label emailLabel = this.GetNewLabel("Será enviado para ", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            emailLabel.HeightRequest = -1;
            emailLabel.SetPadding(8, 0);
            emailLabel.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + RalnoRa.Utils.ViewUtils.scale(10)));
            Content.PackStart(emailLabel, false, true, 6);

            Gtk.HBox horizontalBox = new Gtk.HBox();
            // Monthly row: the master checkbox plus its day-of-month entry, which defaults to 1
            // until LoadVars overwrites it from an existing task.
            scheduleMonthly = GetNewCheckBox("Agendar envio mensal", -1, true, false);
            Gtk.Label scheduleMonthlyDayLabel = GetNewLabel("Dia do mês:", 65, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            scheduleMonthlyDayText = GetNewEntryInt(0, false, -1, true);
            scheduleMonthlyDayText.Text = "1";
            horizontalBox.PackStart(scheduleMonthly, true, true, 6);
            horizontalBox.PackStart(scheduleMonthlyDayLabel, false, false, 6);
            horizontalBox.PackStart(scheduleMonthlyDayText, false, false, 6);
            Content.PackStart(horizontalBox, false, true, 6);

            horizontalBox = new Gtk.HBox();
            satMonthlyCheckBox = GetNewCheckBox("SAT", -1, true, false);
            nfceMonthlyCheckBox = GetNewCheckBox("NFCe", -1, true, false);
            nfeMonthlyCheckBox = GetNewCheckBox("NFe", -1, true, false);
            nfseMonthlyCheckBox = GetNewCheckBox("NFSe", -1, true, false);
            // The handler is attached before LoadVars sets Active. A stored true value therefore
            // fires it, and the explicit calls below cover the case where Active stays false and
            // no event fires.
            scheduleMonthly.Toggled += CkScheduleMonthly_Toggled;
            horizontalBox.PackStart(satMonthlyCheckBox, false, false, 6);
            horizontalBox.PackStart(nfceMonthlyCheckBox, false, false, 6);
            horizontalBox.PackStart(nfeMonthlyCheckBox, false, false, 6);
            horizontalBox.PackStart(nfseMonthlyCheckBox, false, false, 6);
            Content.PackStart(horizontalBox, false, false, 6);

            horizontalBox = new Gtk.HBox();
            scheduleWeekly = GetNewCheckBox("Agendar envio semanal", -1, true, false);
            Gtk.Label scheduleWeeklyDayLabel = GetNewLabel("Dia da semana (1 - Segunda; 7 - Domingo):", 230, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            scheduleWeeklyDayText = GetNewEntryInt(0, false, -1, true);
            scheduleWeeklyDayText.Text = "1";
            horizontalBox.PackStart(scheduleWeekly, true, true, 6);
            horizontalBox.PackStart(scheduleWeeklyDayLabel, false, false, 6);
            horizontalBox.PackStart(scheduleWeeklyDayText, false, false, 6);
            Content.PackStart(horizontalBox, false, true, 6);

            horizontalBox = new Gtk.HBox();
            satWeeklyCheckBox = GetNewCheckBox("SAT", -1, true, false);
            nfceWeeklyCheckBox = GetNewCheckBox("NFCe", -1, true, false);
            nfeWeeklyCheckBox = GetNewCheckBox("NFe", -1, true, false);
            nfseWeeklyCheckBox = GetNewCheckBox("NFSe", -1, true, false);
            scheduleWeekly.Toggled += CkScheduleWeekly_Toggled;

            // Has to come after every checkbox and day entry has been created, because it sets
            // their Text and Active values. It may come before the weekly boxes are packed, since
            // packing does not affect their state.
            this.LoadVars();
            // Calling both handlers directly applies the initial enabled state even when loading
            // did not change Active and so raised no Toggled event.
            CkScheduleMonthly_Toggled(null, null);
            CkScheduleWeekly_Toggled(null, null);

            horizontalBox.PackStart(satWeeklyCheckBox, false, false, 6);
            horizontalBox.PackStart(nfceWeeklyCheckBox, false, false, 6);
            horizontalBox.PackStart(nfeWeeklyCheckBox, false, false, 6);
            horizontalBox.PackStart(nfseWeeklyCheckBox, false, false, 6);
            Content.PackStart(horizontalBox, false, false, 6);

            XDctrButtonWT buttonSendEmail = GetNewButton("Enviar exemplo por email", -1, RalnoRa.Utils.ButtonType.SA_Email);
            buttonSendEmail.Clicked += this.ButtonEmail_Clicked;

            XDctrButtonWT buttonSave = GetNewButton("Gravar", -1, RalnoRa.Utils.ButtonType.SA_OK);
            buttonSave.Clicked += this.ButtonSave_Clicked;

            ContentButtons.PackStart(buttonSendEmail, false, false, 6);
            ContentButtons.PackEnd(buttonSave, false, false, 6);

            // Looks up the accounting-function email account for the current employee and
            // terminal. Its recipient list decides whether the form is usable at all.
            var emailAccount = (new RalnoRa.Data.EmailConfigurationUsageProvider()).Get(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber, RalnoRa.Utils.IniFile.Terminal, RalnoRa.Utils.FunctionsMailling.Accounting);

            // Without at least one recipient, nothing can be sent or scheduled. Clearing Active on
            // the master boxes raises Toggled when they were checked, which also greys out every
            // per-type box.
            if (emailAccount == null || emailAccount.Recipients == null || emailAccount.Recipients.Count <= 0)
            {
                emailLabel.LabelProp = "Não está configurado o destinatário deste e-mail. Antes de continuar, defina-o.\n\nPoderá fazê-lo em:\nConfigurações Gerais -> Configuração do serviço de e-mail -> Função: Contabilidade";
                this.scheduleMonthly.Active = false;
                this.scheduleMonthly.Sensitive = false;
                this.scheduleWeekly.Active = false;
                this.scheduleWeekly.Sensitive = false;
                buttonSendEmail.Sensitive = false;
                buttonSave.Sensitive = false;
                this.scheduleWeeklyDayText.Sensitive = false;
                this.scheduleMonthlyDayText.Sensitive = false;
            }
            else
            {
                // Appends the recipients, separated by ';', to the "Será enviado para " prefix,
                // for example "Será enviado para a@x;b@y".
                emailLabel.Text += string.Join(";", emailAccount.Recipients);
            }
        }

        /// <summary>
        /// Sends a one-off sample covering the current calendar month, after CanSendEmail rules out
        /// a send already in progress or a missing internet connection. Only the monthly checkboxes
        /// build the document set, even when just the weekly schedule is in use.
        /// </summary>
        private void ButtonEmail_Clicked(XDctrButtonWT button)
        {
            var response = this.CanSendEmail(RalnoRa.Business.Brazil.BRFiscalDocumentEmailService.SendDocumentsToAccoutingProcessId);

            if (!response.Success)
            {
                response.ShowErrorMessage(false, false);
                return;
            }

            try
            {
                // Starts from None and ORs in one flag per checked monthly box. With SAT and NFe
                // checked, the result is Sat | NFe.
                var documents = RalnoRa.Entities.Brazil.BRDocumentTypeFlags.None;

                if (this.satMonthlyCheckBox.Active)
                {
                    documents |= RalnoRa.Entities.Brazil.BRDocumentTypeFlags.Sat;
                }

                if (this.nfceMonthlyCheckBox.Active)
                {
                    documents |= RalnoRa.Entities.Brazil.BRDocumentTypeFlags.NFCe;
                }

                if (this.nfeMonthlyCheckBox.Active)
                {
                    documents |= RalnoRa.Entities.Brazil.BRDocumentTypeFlags.NFe;
                }

                if (this.nfseMonthlyCheckBox.Active)
                {
                    documents |= RalnoRa.Entities.Brazil.BRDocumentTypeFlags.NFSe;
                }

                // Generators for every document type are passed in; the service receives the flags
                // that choose which documents are included.
                var pdfGenerators = XRest.Util.BRDocumentGeneratorFactory.CreateAll();

                // The range is the first through the last day of the month containing
                // DateTime.Now. The final true is passed unchanged to the service. Any exception
                // becomes an error dialog instead of escaping the click handler.
                _brFiscalDocumentEmailService.SendFiscalDocumentsFilesToAccounting(documents,
                    RalnoRa.Framework.DateTimeExtensions.FirstDayOfTheMonth(DateTime.Now),
                    RalnoRa.Framework.DateTimeExtensions.LastDayOfTheMonth(DateTime.Now),
                    pdfGenerators,
                    true);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, "Erro", ex.Message);
            }

        }


        /// <summary>
        /// A per-type box is enabled only when the monthly schedule is checked and that document
        /// type's manager reports IsActive. Boxes for inactive types stay disabled but keep their
        /// Active value.
        /// </summary>
        protected void CkScheduleMonthly_Toggled(object sender, EventArgs e)
        {
            satMonthlyCheckBox.Sensitive = scheduleMonthly.Active && RalnoRa.Business.Brazil.SAT.SatFiscalManager.IsActive;
            nfceMonthlyCheckBox.Sensitive = scheduleMonthly.Active && RalnoRa.Business.Brazil.NFCeManager.IsActive;
            nfeMonthlyCheckBox.Sensitive = scheduleMonthly.Active && RalnoRa.Business.Brazil.NFeManager.IsActive;
            nfseMonthlyCheckBox.Sensitive = scheduleMonthly.Active && RalnoRa.Business.Brazil.NFSeManager.IsActive;
        }

        /// <summary>
        /// Same rule as the monthly handler, applied to the weekly boxes and the weekly master
        /// checkbox.
        /// </summary>
        protected void CkScheduleWeekly_Toggled(object sender, EventArgs e)
        {
            satWeeklyCheckBox.Sensitive = scheduleWeekly.Active && RalnoRa.Business.Brazil.SAT.SatFiscalManager.IsActive;
            nfceWeeklyCheckBox.Sensitive = scheduleWeekly.Active && RalnoRa.Business.Brazil.NFCeManager.IsActive;
            nfeWeeklyCheckBox.Sensitive = scheduleWeekly.Active && RalnoRa.Business.Brazil.NFeManager.IsActive;
            nfseWeeklyCheckBox.Sensitive = scheduleWeekly.Active && RalnoRa.Business.Brazil.NFSeManager.IsActive;
        }

        /// <summary>
        /// Runs the monthly section and then the weekly section, each following the same steps.
        /// First it copies the checkbox states into the config entities and saves them. Then, if
        /// the schedule is on, it builds the type bitmask and upserts the single task, or deletes
        /// all tasks when the bitmask is empty or the schedule is off.
        /// </summary>
        private void ButtonSave_Clicked(XDctrButtonWT button)
        {
            RalnoRa.Data.ConfigProvider cf = new RalnoRa.Data.ConfigProvider();

            // The monthly flags are saved here, and the weekly section saves the same entities
            // again, so the second save carries both flags.
            if (this._fiscalConfig != null)
            {
                this._fiscalConfig.SendMonthlyExtract = scheduleMonthly.Active;
                cf.Save(this._fiscalConfig);
            }

            if (this._nfce != null)
            {
                this._nfce.SendMonthlyExtract = nfceMonthlyCheckBox.Active;
                cf.Save(this._nfce);
            }

            if (this._nfe != null)
            {
                this._nfe.SendMonthlyExtract = nfeMonthlyCheckBox.Active;
                cf.Save(this._nfe);
            }

            if (this._sat != null)
            {
                this._sat.SendMonthlyExtract = satMonthlyCheckBox.Active;
                cf.Save(this._sat);
            }

            if (this._nfse != null)
            {
                this._nfse.SendMonthlyExtract = nfseMonthlyCheckBox.Active;
                cf.Save(this._nfse);
            }

            // The decision uses the flags just written from the checkboxes, not values read back
            // from storage.
            if (_fiscalConfig != null && _fiscalConfig.SendMonthlyExtract)
            {
                // cold collects the human-readable type list for the task description, and foldder
                // is the bitmask stored as TaskData: NFe 1, NFCe 2, SAT 4, NFSe 8. With SAT and
                // NFCe checked, foldder is 6 and cold is "SAT, NFCe, ".
                string cold = "";
                int foldder = 0;

                if (_sat != null && _sat.SendMonthlyExtract)
                {
                    foldder += 4;
                    cold += "SAT, ";
                }

                if (_nfe != null && _nfe.SendMonthlyExtract)
                {
                    foldder += 1;
                    cold += "NFe, ";
                }

                if (_nfce != null && _nfce.SendMonthlyExtract)
                {
                    foldder += 2;
                    cold += "NFCe, ";
                }

                if (this._nfse != null && _nfse.SendMonthlyExtract)
                {
                    foldder += 8;
                    cold += "NFSe, ";
                }

                // Trim removes the trailing space and TrimEnd the trailing comma. "SAT, NFCe, "
                // becomes "SAT, NFCe", which is then passed to ReplaceLast with ", " as the text
                // and " e " as the replacement.
                cold = cold.Trim().TrimEnd(',');
                cold = RalnoRa.Utils.Extensions.ReplaceLast(cold, ", ", " e ");

                // A schedule that is on but has no document types selected is treated like one
                // that is off, and all monthly tasks are deleted.
                if (foldder != 0)
                {
                    // A fresh GUID is used only when no monthly task exists yet. Otherwise the
                    // existing task's GUID is reused and the save is an update, so repeated saves
                    // never add a second task.
                    RalnoRa.Entities.BRMonthlyReportTask tk = new RalnoRa.Entities.BRMonthlyReportTask();
                    tk.TaskGuid = Guid.NewGuid();
                    tk.Description = "Relatório mensal de " + cold;

                    bool isInsert = true;
                    RalnoRa.Entities.BRMonthlyReportTask dbTask = this._monthlyTaskProvider.GetAll().FirstOrDefault();

                    if (dbTask != null)
                    {
                        tk.TaskGuid = dbTask.TaskGuid;
                        isInsert = false;
                    }

                    int day = 1;
                    // When parsing fails, TryParse sets day to 0, which the range check below
                    // turns into 1. The upper limit of 27 keeps the day inside even the shortest
                    // month.
                    Int32.TryParse(this.scheduleMonthlyDayText.Text, out day);

                    if (day < 1 || day > 27)
                    {
                        day = 1;
                    }

                    TimeSpan executionTime = new TimeSpan(10, 0, 0);
                    // Execution is at 10:00 on the given day of the month that FirstDayOfTheMonth
                    // returns for a date one month ahead. For example, if that is 1 April and the
                    // day is 15, the task runs on 15 April at 10:00.
                    tk.ExecutionDate = RalnoRa.Framework.DateTimeExtensions.FirstDayOfTheMonth(DateTime.Now.AddMonths(1)).AddDays(day - 1) + executionTime;
                    tk.TaskData = foldder.ToString();
                    // Resetting the status to NotExecuted on every save makes an updated task
                    // eligible to run again.
                    tk.Status = RalnoRa.Utils.AppTaskStatus.NotExecuted;
                    tk.IsNotify = false;

                    try
                    {
                        // A failed save is logged and reported. The success message below is still
                        // shown afterwards.
                        this._monthlyTaskProvider.Save(tk, isInsert);
                    }
                    catch (Exception ex)
                    {
                        RalnoRa.Utils.Log.Write(ex);
                        MessageDG.ShowError(this, RalnoRa.Utils.Constant.ApplicationName, "Não foi possível criar uma nova tarefa.");
                    }
                }
                else
                {
                    foreach (var t in this._monthlyTaskProvider.GetAll())
                    {
                        this._monthlyTaskProvider.Delete(t);
                    }
                }

                // Shown whether the task was saved or the tasks were deleted for lack of selected
                // types. When the schedule is off, no message is shown.
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, "Tarefa gravada com sucesso.");

            }
            else
            {
                foreach (var t in this._monthlyTaskProvider.GetAll())
                {
                    this._monthlyTaskProvider.Delete(t);
                }
            }

            if (this._fiscalConfig != null)
            {
                this._fiscalConfig.SendWeeklyExtract = scheduleWeekly.Active;
                cf.Save(this._fiscalConfig);
            }

            if (this._nfce != null)
            {
                this._nfce.SendWeeklyExtract = nfceWeeklyCheckBox.Active;
                cf.Save(this._nfce);
            }

            if (this._nfe != null)
            {
                this._nfe.SendWeeklyExtract = nfeWeeklyCheckBox.Active;
                cf.Save(this._nfe);
            }

            if (this._nfse != null)
            {
                this._nfse.SendWeeklyExtract = nfseWeeklyCheckBox.Active;
                cf.Save(this._nfse);
            }

            if (this._sat != null)
            {
                this._sat.SendWeeklyExtract = satWeeklyCheckBox.Active;
                cf.Save(this._sat);
            }

            // Weekly mirror of the monthly logic, with the same bit values and description format
            // but a different execution date and day range.
            if (_fiscalConfig != null && _fiscalConfig.SendWeeklyExtract)
            {

                string cold = "";
                int foldder = 0;

                if (_sat != null && _sat.SendWeeklyExtract)
                {
                    foldder += 4;
                    cold += "SAT, ";
                }

                if (_nfe != null && _nfe.SendWeeklyExtract)
                {
                    foldder += 1;
                    cold += "NFe, ";
                }

                if (_nfce != null && _nfce.SendWeeklyExtract)
                {
                    foldder += 2;
                    cold += "NFCe, ";
                }

                if (this._nfse != null && _nfse.SendWeeklyExtract)
                {
                    foldder += 8;
                    cold += "NFSe, ";
                }

                cold = cold.Trim().TrimEnd(',');
                cold = RalnoRa.Utils.Extensions.ReplaceLast(cold, ", ", " e ");

                if (foldder != 0)
                {
                    RalnoRa.Entities.BRWeeklyReportTask weeklyTask = new RalnoRa.Entities.BRWeeklyReportTask();
                    weeklyTask.TaskGuid = Guid.NewGuid();
                    weeklyTask.Description = "Relatório semanal de " + cold;

                    // Takes the Monday on or before the date one week from now, which is the start
                    // of the following week. From there, day 1 means Monday and day 7 means
                    // Sunday.
                    var weeklyInitWeek = RalnoRa.Utils.Extensions.FirstDayOfWeek(DateTime.Now.AddDays(7), DayOfWeek.Monday);
                    var isInsert = true;
                    var dbTask = this._weeklyTaskProvider.GetAll().FirstOrDefault();

                    if (dbTask != null)
                    {
                        weeklyTask.TaskGuid = dbTask.TaskGuid;
                        isInsert = false;
                    }

                    int day = 1;
                    Int32.TryParse(this.scheduleWeeklyDayText.Text, out day);

                    if (day < 1 || day > 7)
                    {
                        day = 1;
                    }

                    var executionTime = new TimeSpan(10, 0, 0);
                    // For example, day 3 runs on the Wednesday of next week at 10:00. An
                    // unparsable or out-of-range day falls back to Monday.
                    weeklyTask.ExecutionDate = weeklyInitWeek.AddDays(day - 1) + executionTime;
                    weeklyTask.TaskData = foldder.ToString();
                    weeklyTask.Status = RalnoRa.Utils.AppTaskStatus.NotExecuted;
                    weeklyTask.IsNotify = false;

                    try
                    {
                        this._weeklyTaskProvider.Save(weeklyTask, isInsert);
                    }
                    catch (Exception ex)
                    {
                        RalnoRa.Utils.Log.Write(ex);
                        MessageDG.ShowError(this, RalnoRa.Utils.Constant.ApplicationName, "Não foi possível criar uma nova tarefa.");
                    }
                }
                else
                {
                    foreach (var t in this._weeklyTaskProvider.GetAll())
                    {
                        this._weeklyTaskProvider.Delete(t);
                    }
                }

                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, "Tarefa gravada com sucesso.");
            }
            else
            {
                foreach (var t in this._weeklyTaskProvider.GetAll())
                {
                    this._weeklyTaskProvider.Delete(t);
                }
            }
        }

        /// <summary>
        /// Restores the form from storage. The day fields come from the first existing task of each
        /// kind, and every checkbox comes from its config entity. Setting Active on the master
        /// boxes can raise their Toggled handlers, which are already attached at this point.
        /// </summary>
        private void LoadVars()
        {
            RalnoRa.Data.ConfigProvider config = new RalnoRa.Data.ConfigProvider();

            var tasks = this._monthlyTaskProvider.GetAll().FirstOrDefault();

            if (tasks == null)
            {
                this.scheduleMonthlyDayText.Text = "1";
            }
            else
            {
                // Only the day of the month is recovered, so the month of the stored date does not
                // matter here.
                this.scheduleMonthlyDayText.Text = tasks.ExecutionDate.Day.ToString();
            }

            var weekltTasks = this._weeklyTaskProvider.GetAll().FirstOrDefault();

            if (weekltTasks == null)
            {
                this.scheduleWeeklyDayText.Text = "1";
            }
            else
            {
                // DateUtils.GetDayOfWeek converts the stored date into the number shown to the
                // user, and it must match the 1 (Monday) to 7 (Sunday) scale the save path
                // expects.
                this.scheduleWeeklyDayText.Text = RalnoRa.Business.DateUtils.GetDayOfWeek(weekltTasks.ExecutionDate).ToString();
            }

            // Each entity is created empty and filled in place by config.Get, which takes the
            // object to populate rather than returning one.
            this._fiscalConfig = new RalnoRa.Entities.Brazil.BrazilFiscalConfigBE();
            config.Get(this._fiscalConfig);

            if (this._fiscalConfig != null)
            {
                scheduleMonthly.Active = this._fiscalConfig.SendMonthlyExtract;
                scheduleWeekly.Active = this._fiscalConfig.SendWeeklyExtract;
            }

            this._nfce = new RalnoRa.Entities.Brazil.NFCeConfigBE();
            config.Get(this._nfce);

            if (this._nfce != null)
            {
                nfceMonthlyCheckBox.Active = this._nfce.SendMonthlyExtract;
                nfceWeeklyCheckBox.Active = this._nfce.SendWeeklyExtract;
            }

            this._nfe = new RalnoRa.Entities.Brazil.NFeConfigBE();
            config.Get(this._nfe);

            if (this._nfe != null)
            {
                nfeMonthlyCheckBox.Active = this._nfe.SendMonthlyExtract;
                nfeWeeklyCheckBox.Active = this._nfe.SendWeeklyExtract;
            }

            this._nfse = new RalnoRa.Entities.Brazil.NFSeConfigBE();
            config.Get(this._nfse);

            if (this._nfse != null)
            {
                nfseMonthlyCheckBox.Active = this._nfse.SendMonthlyExtract;
                nfseWeeklyCheckBox.Active = this._nfse.SendWeeklyExtract;
            }

            // SAT configuration is looked up per terminal, so TerminalId must be set before Get is
            // called. The other entities are read without a key.
            this._sat = new RalnoRa.Entities.Brazil.SatConfigBE()
            {
                TerminalId = RalnoRa.Utils.IniFile.TerminalConfiguration.Id
            };

            config.Get(this._sat);

            if (this._sat != null)
            {
                satMonthlyCheckBox.Active = this._sat.SendMonthlyExtract;
                satWeeklyCheckBox.Active = this._sat.SendWeeklyExtract;
            }
        }

        /// <summary>
        /// Starts from a successful response and appends one error, then returns immediately, on
        /// the first failing check: either a background process with this id is already running, or
        /// there is no internet connection. The caller tests Success and shows the accumulated
        /// errors.
        /// </summary>
        private RalnoRa.Entities.FunctionResponse CanSendEmail(Guid processId)
        {
            RalnoRa.Entities.FunctionResponse response = new RalnoRa.Entities.FunctionResponse(true);
            response.CanShowErrorMessage = true;

            if (RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.Exists(processId))
            {
                response.AppendError("Um processo de envio de e-mail já está em execução.");
                return response;
            }

            if (!RalnoRa.Utils.NetworkUtils.CheckForInternetConnection(true))
            {
                response.AppendError("Sem conexão com a internet.");
                return response;
            }

            return response;
        }
    }

    /// <summary>
    /// Event data carrying the path of a zipped file and whether it was sent.
    /// </summary>
    public class EmailSentEventArgs : EventArgs
    {
        public string ZippedFilePath { get; set; }

        public bool Sent { get; set; }
    }
}
