using System;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The CRM panels dialog (ribbon "CrmViewConfig"): the stored dynamic reports and charts on
    /// one side, the panels the CRM screen shows on the other, moved across and ordered; saving
    /// stores the panels in that order and marks the CRM screen's saved layout as outdated
    /// ("CrmViewConfigChanged" 1: the screen then builds its panels anew instead of restoring it).
    /// </summary>
    public class CrmViewConfigViewModel : BindableBase
    {
        private CrmViewPanel _selectedAvailableNode;
        private CrmViewPanel _selectedVisibleNode;

        public event EventHandler<EventArgs> OrderChanged;
        public event EventHandler<EventArgs> PanelMoved;

        public CrmViewConfigViewModel()
        {
            CrmViewConfig = ConfigHelper.Load<CrmViewConfig>(SecondaryIdMode.Type) ?? new CrmViewConfig();
            VisiblePanels = new ObservableCollection<CrmViewPanel>(CrmViewConfig.Panels.OrderBy(x => x.Order));
            var reports = new DynamicReportProvider<DynamicReportData>();
            var stored = reports.GetAll((int)GCReportType.DynamicReport).Select(x => new CrmViewPanel { Guid = x.Guid, Caption = x.Name, PanelType = CrmViewPanelType.DynamicReport, ViewModel = typeof(ReportViewModel) })
                .Concat(reports.GetAll((int)GCReportType.DynamicChart).Select(x => new CrmViewPanel { Guid = x.Guid, Caption = x.Name, PanelType = CrmViewPanelType.DynamicChart, ViewModel = typeof(ChartTableReportViewModel) }));
            AvailablePanels = new ObservableCollection<CrmViewPanel>(stored.Where(x => !VisiblePanels.Any(v => v.Guid == x.Guid)));
        }

        public CrmViewConfig CrmViewConfig { get; private set; }

        public ObservableCollection<CrmViewPanel> AvailablePanels { get; private set; }

        public ObservableCollection<CrmViewPanel> VisiblePanels { get; private set; }

        public CrmViewPanel SelectedAvailableNode
        {
            get { return _selectedAvailableNode; }
            set { _selectedAvailableNode = value; RaisePropertyChanged("SelectedAvailableNode"); }
        }

        public CrmViewPanel SelectedVisibleNode
        {
            get { return _selectedVisibleNode; }
            set { _selectedVisibleNode = value; RaisePropertyChanged("SelectedVisibleNode"); }
        }

        public void MoveOrderUp()
        {
            MoveOrder(-1);
        }

        public void MoveOrderDown()
        {
            MoveOrder(1);
        }

        private void MoveOrder(int step)
        {
            int index = _selectedVisibleNode == null ? -1 : VisiblePanels.IndexOf(_selectedVisibleNode);
            if (index < 0 || index + step < 0 || index + step >= VisiblePanels.Count)
                return;
            VisiblePanels.Move(index, index + step);
            OrderChanged?.Invoke(this, EventArgs.Empty);
        }

        public void MoveToVisiblePanels()
        {
            Move(_selectedAvailableNode, AvailablePanels, VisiblePanels);
            SelectedAvailableNode = null;
        }

        public void MoveToAvailablePanels()
        {
            Move(_selectedVisibleNode, VisiblePanels, AvailablePanels);
            SelectedVisibleNode = null;
        }

        private void Move(CrmViewPanel panel, ObservableCollection<CrmViewPanel> from, ObservableCollection<CrmViewPanel> to)
        {
            if (panel == null || !from.Remove(panel))
                return;
            to.Add(panel);
            PanelMoved?.Invoke(this, EventArgs.Empty);
        }

        public bool Save()
        {
            int order = 1;
            foreach (CrmViewPanel panel in VisiblePanels)
                panel.Order = order++;
            CrmViewConfig.Panels = VisiblePanels.ToList();
            ConfigHelper.Save(CrmViewConfig, SecondaryIdMode.Type);
            ConfigHelper.Save("CrmViewConfigChanged", 1, SecondaryIdMode.Type);
            return true;
        }
    }
}
