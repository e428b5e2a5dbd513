using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduler;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.UI.Views.SchedulerPreferences
{
    /// <summary>
    /// The scheduler's five appointment statuses, as CategoriesView does the labels: each one's name and colour, and,
    /// when the scheduler is linked to the CRM, the CRM state it stands for (-1 for none).
    /// </summary>
    public partial class StatusesView : UserControl
    {
        private const int StatusCount = 5;

        private ObservableCollection<SchedulerCrmStatusesBE> _list;
        private AppointmentStatusCollection _statuses;
        private AppointmentStatusCollection _original;
        private List<CrmState> _crmStatuses;
        private List<int> _tmpCrmStatuses;
        private readonly SchedulerCrmStatusesBE _item = new SchedulerCrmStatusesBE();
        private string _error;

        public StatusesView(AppointmentStatusCollection statuses, ObservableCollection<SchedulerCrmStatusesBE> list, AppointmentStatusCollection original)
        {
            _statuses = statuses;
            _list = list;
            _original = original;

            // The list holds one entry per status; any other size is refilled from the scheduler's defaults.
            if (_list == null || _list.Count != StatusCount)
            {
                if (_list == null)
                    _list = new ObservableCollection<SchedulerCrmStatusesBE>();
                ResetListToDefault(_original);
            }

            if (GlobalVars.GlobalCrmStateList == null || GlobalVars.GlobalCrmStateList.Count < 1)
                GlobalVars.LoadCrmStates();

            // Id -1 is the "no link" entry, as CrmId -1 on reset and on uncheck.
            _crmStatuses = new List<CrmState> { new CrmState { Id = -1, State = Language.Translate(37016) } };
            _crmStatuses.AddRange(GlobalVars.GlobalCrmStateList);

            InitializeComponent();
            if (GlobalVars.XDSpa)
                RestoreDefault.Height = 28;
            UpdateCrmLinkRequest(GlobalVars.GlobalXConfigBE.OtherConfigurations.SchedulerCrmLink, new EventArgs());
        }

        public ObservableCollection<SchedulerCrmStatusesBE> List
        {
            get { return _list; }
            set { _list = value; }
        }

        public List<CrmState> CrmStatuses => _crmStatuses;

        public string Error => _error;

        /// <summary>The CRM link was switched on or off (sender: the new bool value).</summary>
        public void UpdateCrmLinkRequest(object sender, EventArgs e)
        {
            if (sender is bool isActive)
            {
                if (isActive)
                    CrmLink_Checked();
                else
                    CrmLink_Unchecked();
                CrmLink.Visible = isActive;
            }
        }

        private void CrmLink_Checked()
        {
            CrmLink.Visible = true;
            // The links saved when the CRM link was switched off come back.
            if (_tmpCrmStatuses != null && _tmpCrmStatuses.Count == StatusCount)
            {
                for (int i = 0; i < StatusCount; i++)
                    _list[i].CrmId = _tmpCrmStatuses[i];
            }
            RefreshList();
        }

        private void CrmLink_Unchecked()
        {
            CrmLink.Visible = false;
            _tmpCrmStatuses = new List<int>(from x in _list select x.CrmId);
            for (int i = 0; i < StatusCount; i++)
                _list[i].CrmId = -1;
            RefreshList();
        }

        private void RestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            ResetListToDefault(_original);
        }

        private void ResetListToDefault(AppointmentStatusCollection statuses)
        {
            _list.Clear();
            for (int i = 0; i < StatusCount; i++)
            {
                _list.Add(new SchedulerCrmStatusesBE
                {
                    SchedulerId = i,
                    Color = statuses[i].Color.ToString(),
                    DisplayName = statuses[i].DisplayName,
                    CrmId = -1
                });
            }
        }

        /// <summary>Makes the grid read its rows again after their values changed.</summary>
        private void RefreshList()
        {
            _list.Add(_item);
            _list.Remove(_item);
        }

        private void DisplayName_Validate(object sender, GridCellValidationEventArgs e)
        {
            if (e.Value == null || string.IsNullOrEmpty(e.Value.ToString()))
            {
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = _error = Language.Translate(43041);
                e.IsValid = false;
            }
        }
    }
}
