using System;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The set-up of a cloud dashboard (CloudDashboardView): its owner and its widgets, each of a
    /// kind (a widget factory) with the values chosen for its report's parameters. The dashboard
    /// and its widgets are kept through ConfigHelper (CloudDashboard and CloudWidget, each under
    /// its Id; the dashboard lists its widgets' ids), where the cloud dashboard service reads them.
    /// </summary>
    public class CloudDashboardViewModel : ViewModelBase
    {
        private CloudDashboard _dashboard;
        private CloudWidget _selectedWidgetRecord;
        private MenuGroups _menu;

        /// <summary>The dashboard (and so its owner) changed.</summary>
        public event EventHandler SetOwnerId;
        /// <summary>No widget is being edited any more.</summary>
        public event EventHandler CleanSelectedWidget;
        /// <summary>The widget being edited needs its kind chosen.</summary>
        public event EventHandler SetWidgetTypeFocus;

        public ObservableCollection<CloudWidget> Widgets { get; } = new ObservableCollection<CloudWidget>();

        /// <summary>Setting it shows the dashboard's widgets as they were kept.</summary>
        public CloudDashboard Dashboard
        {
            get { return _dashboard; }
            set
            {
                _dashboard = value;
                Widgets.Clear();
                foreach (var widget in (_dashboard?.Widgets ?? Enumerable.Empty<string>()).Select(id => ConfigHelper.Load<CloudWidget>(id)).Where(x => x != null))
                    Widgets.Add(widget);
                SelectedWidgetRecord = null;
                RaisePropertyChanged(nameof(Dashboard));
                SetOwnerId?.Invoke(this, EventArgs.Empty);
            }
        }

        public CloudWidget SelectedWidgetRecord
        {
            get { return _selectedWidgetRecord; }
            set { SetProperty(ref _selectedWidgetRecord, value, nameof(SelectedWidgetRecord)); }
        }

        /// <summary>A new dashboard of the current user.</summary>
        public void NewEntity(CommandParameter param)
        {
            Dashboard = new CloudDashboard { Id = Guid.NewGuid().ToString(), OwnerId = SystemSettings.CurrentUser?.Id ?? 0 };
        }

        /// <summary>The parameters chosen belong to the widget's former kind: they are dropped.</summary>
        public void SelectedRecordWidgetTypeChanged()
        {
            if (SelectedWidgetRecord != null)
                SelectedWidgetRecord.ParametersConfig = null;
        }

        public void WidgetNew()
        {
            SelectedWidgetRecord = new CloudWidget { Id = Guid.NewGuid().ToString() };
            SetWidgetTypeFocus?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the widget being edited (it needs its kind) and the dashboard that lists it; unless
        /// keepSelection, the widget is then left.
        /// </summary>
        public void WidgetSave(bool keepSelection)
        {
            CloudWidget widget = SelectedWidgetRecord;
            if (widget == null || Dashboard == null)
                return;

            if (string.IsNullOrEmpty(widget.WidgetTypeName))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(40492), Language.Translate(40493));
                SetWidgetTypeFocus?.Invoke(this, EventArgs.Empty);
                return;
            }

            ConfigHelper.Save(widget.Id, widget);
            if (!Dashboard.Widgets.Contains(widget.Id))
            {
                Dashboard.Widgets.Add(widget.Id);
                Widgets.Add(widget);
            }
            ConfigHelper.Save(Dashboard.Id, Dashboard);

            if (!keepSelection)
            {
                SelectedWidgetRecord = null;
                CleanSelectedWidget?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Takes the widget being edited out of the dashboard and deletes it.</summary>
        public void WidgetDelete()
        {
            CloudWidget widget = SelectedWidgetRecord;
            if (widget == null || Dashboard == null)
                return;

            if (Dashboard.Widgets.Remove(widget.Id))
            {
                ConfigHelper.Delete<CloudWidget>(widget.Id);
                ConfigHelper.Save(Dashboard.Id, Dashboard);
            }
            Widgets.Remove(widget);

            SelectedWidgetRecord = null;
            CleanSelectedWidget?.Invoke(this, EventArgs.Empty);
        }

        public override Type ModelType { get { return typeof(CloudDashboardViewModel); } }
        public override string Title { get { return Dashboard?.Name ?? string.Empty; } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return Dashboard; } }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups();
                    var optionsGroup = new MenuGroup("Options", Language.Translate(30326));
                    var editGroup = new MenuGroup("edit", Language.Translate(30320));
                    editGroup.Items.Add(CreateMenuButton("new", Language.Translate(30319), "new", "16x16/new.png", "32x32/new.png", NewEntity));
                    optionsGroup.Items.Add(editGroup);
                    _menu.Items.Add(optionsGroup);
                }
                return _menu;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
    }
}
