using System;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The dynamic report screen: a report the user writes as SQL (the query, its where clause and
    /// its group/order clauses). Saving checks the query on the database, takes the fields and
    /// parameters it gives (keeping the captions and settings already given to them) and stores
    /// the report through DynamicReportPresenter; it then opens like the program's reports.
    /// </summary>
    public class DynamicReportViewModel : EntityViewModel<DynamicReportData>
    {
        private readonly DynamicReportPresenter _presenter = new DynamicReportPresenter();
        private DynamicReportData _report;
        private bool _isNew;

        public event EventHandler ShowMapConfigEvent;

        public DynamicReportViewModel()
        {
            NewEntity(null);
        }

        public ObservableCollection<DynamicReportField> Fields { get; private set; }

        public ObservableCollection<DynamicReportParameter> Parameters { get; private set; }

        public string SQLQuery
        {
            get { return _report.Query.Sql; }
            set { _report.Query.Sql = value; RaisePropertyChanged(nameof(SQLQuery)); }
        }

        public string SQLQueryWhere
        {
            get { return _report.Query.WhereClause; }
            set { _report.Query.WhereClause = value; RaisePropertyChanged(nameof(SQLQueryWhere)); }
        }

        public string SQLQueryOthers
        {
            get { return _report.Query.OtherClauses; }
            set { _report.Query.OtherClauses = value; RaisePropertyChanged(nameof(SQLQueryOthers)); }
        }

        /// <summary>Edits a stored report (a copy of it).</summary>
        public void EditEntity(DynamicReportData report)
        {
            _isNew = false;
            _report = (DynamicReportData)report.Clone();
            SetModel(_report);
            RaiseProperties();
        }

        /// <summary>A parameter's settings edited in its own screen replace the report's parameter of that name.</summary>
        public void UpdateReportParameter(DynamicReportParameter parameter)
        {
            int index = _report.Parameters.FindIndex(p => p.Name == parameter.Name);
            if (index >= 0)
                _report.Parameters[index] = parameter;
            RaiseProperties();
        }

        /// <summary>
        /// Runs the query on the database (nothing it does is kept): the report's fields and
        /// parameters become those of the query, the ones already there keeping their settings.
        /// </summary>
        public bool CheckQuery(out string error)
        {
            if (!_presenter.ValidSQLQuery(_report.Query, out error, out var fields, out var parameters, _report))
                return false;
            _report.Fields = fields.Select(f => _report.Fields.FirstOrDefault(x => x.Name == f.Name) ?? f).ToList();
            _report.Parameters = parameters.Select(p => _report.Parameters.FirstOrDefault(x => x.Name == p.Name) ?? p).ToList();
            RaiseProperties();
            return true;
        }

        public void ShowMapConfig()
        {
            ShowMapConfigEvent?.Invoke(this, EventArgs.Empty);
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _report = new DynamicReportData { ReportType = (int)GCReportType.DynamicReport, UserId = SystemSettings.CurrentUser?.Id ?? 0 };
            RaiseProperties();
        }

        /// <summary>A report needs a name and a query that runs.</summary>
        public override void SaveEntity(CommandParameter param)
        {
            string error = Language.Translate(37424);
            if (string.IsNullOrWhiteSpace(_report.Name) || !CheckQuery(out error))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, error);
                return;
            }
            if (_presenter.Save(_report, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_report);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew || !_presenter.Delete(_report))
                return;
            RaiseRefreshData();
            SetModel(null);
            CloseView(null);
        }

        protected override void RaiseProperties()
        {
            Fields = new ObservableCollection<DynamicReportField>(_report.Fields);
            Parameters = new ObservableCollection<DynamicReportParameter>(_report.Parameters);
            RaisePropertyChanged("Model");
            RaisePropertyChanged(nameof(Fields));
            RaisePropertyChanged(nameof(Parameters));
            RaisePropertyChanged(nameof(SQLQuery));
            RaisePropertyChanged(nameof(SQLQueryWhere));
            RaisePropertyChanged(nameof(SQLQueryOthers));
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return null; }
        }

        public override DynamicReportData Model
        {
            get { return _report; }
        }

        public override PresenterBase<DynamicReportData> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _report; }
        }

        public override Type ModelType
        {
            get { return typeof(DynamicReportData); }
        }

        public override string Title
        {
            get { return _isNew || string.IsNullOrEmpty(_report?.Name) ? Language.Translate(30362) : _report.Name; }
        }
    }
}
