using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>The standard dashboard as it is kept (ConfigHelper "DashboardPreferences"): its panels' widgets by panel id, its palette.</summary>
    public class DashboardPreferences
    {
        public Guid DashboardId { get; set; }

        public string Name { get; set; }

        public int ChartPalette { get; set; }

        public object Thumbnail { get; set; }

        /// <summary>The widget kind (WidgetID) of each panel.</summary>
        public Dictionary<Guid, int> PanelGuids { get; set; } = new Dictionary<Guid, int>();
    }
}

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The standard dashboard (the back office's start panel): its view keeps its panels itself.</summary>
    public class DashboardViewModel : ViewModelBase<Dashboard>
    {
        private readonly Dashboard _dashboard = new Dashboard();

        public DashboardViewModel()
        {
            ViewId = "dashboard";
        }

        public override Dashboard Model => _dashboard;

        public override PresenterBase<Dashboard> Presenter => null;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => _dashboard;

        public override Type ModelType => typeof(Dashboard);

        public override MenuGroups Menu => null;

        public override string Title => "Dashboard";

        public override void ViewClosed()
        {
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
    }
}
