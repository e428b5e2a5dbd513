using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report: its parameters (ParameterGroups), its query (GetQuery, run with the parameters by
    /// ReportDataProvider.ExecuteQuery on the current database), the rows it makes of the query's table (Values, of
    /// ValuesType) and their columns. Refresh runs it and raises ReportRefreshed.
    /// </summary>
    public abstract class ReportBase : INotifyPropertyChanged
    {
        /// <summary>Raised by Refresh once the values are read.</summary>
        public EventHandler ReportRefreshed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when what the report's view shows (besides its rows) changed.</summary>
        public event EventHandler ViewModelPropertyChanged;

        /// <summary>Raised when the report asks its view to run it again.</summary>
        public event EventHandler RefreshDataRequest;

        /// <summary>Raised when the report gives its columns other captions (captions that follow its parameters).</summary>
        public event EventHandler<ColumnCaptionRefreshEventArgs> ColumnCaptionRefresh;

        /// <summary>The user may select several of the report's rows (the view hands them to the view model).</summary>
        public virtual bool AllowMultipleSelection => false;

        /// <summary>The fields of the report's pivot grid: amounts in the data area, the year and month across, the others down.</summary>
        public virtual List<PivotGridField> Fields => ValuesType.GetColumns().Select(c => new PivotGridField
        {
            Name = "field" + c.FieldName, FieldName = c.FieldName, Caption = c.FieldCaption,
            Area = c.PropertyType == typeof(decimal) ? PivotFieldArea.DataArea : c.FieldName == "Year" || c.FieldName == "Month" ? PivotFieldArea.Column : PivotFieldArea.RowArea
        }).ToList();

        /// <summary>The object whose data the report shows (the screen it is opened from).</summary>
        public virtual object BindingObject { get; set; }

        /// <summary>The report has parameters the user can see.</summary>
        /// <summary>True when a parameter of any group is shown (HasParameters also asks its group to be shown).</summary>
        public bool HasVisibleParameters()
        {
            return ParameterGroups.Any(g => g?.Parameters != null && g.Parameters.Any(p => p.IsVisible));
        }

        public bool HasParameters()
        {
            return ParameterGroups.Any(g => g?.Parameters != null && g.IsVisible && g.Parameters.Any(p => p.IsVisible));
        }

        protected void OnViewModelPropertyChanged()
        {
            ViewModelPropertyChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnRefreshDataRequest()
        {
            RefreshDataRequest?.Invoke(this, EventArgs.Empty);
        }

        public List<ReportParameterGroup> ParameterGroups { get; set; } = new List<ReportParameterGroup>();

        public abstract string Name { get; }

        private string _title;

        /// <summary>The report's title: its name unless one is given (a dashboard widget's own title).</summary>
        public virtual string Title
        {
            get { return _title ?? Name; }
            set { _title = value; }
        }

        public virtual string Description => null;

        /// <summary>Identifies the report in saved settings; by default the report type's GUID.</summary>
        public virtual string ReportGuid => GetType().GUID.ToString();

        public abstract IList Values { get; }

        public abstract Type ValuesType { get; }

        /// <summary>The grid columns; by default those of ValuesType.</summary>
        public virtual ObservableCollection<Column> Columns => ValuesType?.GetColumns();

        /// <summary>The rows of the last run as a table (reports whose rows are tables fill it).</summary>
        public DataTable ValuesTable { get; set; }

        /// <summary>The columns are made from ValuesType when the grid is shown.</summary>
        public bool AutoGenerate { get; set; }

        public virtual string ColumnGenerator => null;

        public virtual object SelectedItem { get; set; }

        /// <summary>The rows selected in the report's grid.</summary>
        public IList SelectedItems { get; set; }

        public virtual object ReportSummaryData => null;

        public virtual string ReportSummaryDataURI => null;

        public virtual string ReportSummaryDataTemplate => null;

        /// <summary>Variables the layouts of the report can print beside its rows.</summary>
        public virtual Dictionary<string, string> ExtraReportVars => null;

        public virtual bool HasMenuOptions => false;

        public virtual MenuGroup GetMenuOptions(string viewId)
        {
            return null;
        }

        /// <summary>Descriptors of the detail rows of each value, when the layout shows them under it.</summary>
        public virtual ObservableCollection<DetailDescriptor> BindingDetailDescriptor { get; set; }

        public virtual bool HasGenericReport => false;

        public virtual GenericReport GetGenericReport()
        {
            return null;
        }

        /// <summary>The rows the report's grid shows (filtered and sorted), as its screen last read them; null before.</summary>
        public IEnumerable VisibleData { get; set; }

        /// <summary>Makes the rows the grid shows (VisibleData, once read) the report's values.</summary>
        public void UpdateValuesWithVisibleData()
        {
            if (VisibleData == null || ValuesType == null)
                return;
            var values = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ValuesType));
            foreach (object value in VisibleData)
                values.Add(value);
            SetValues(values);
        }

        /// <summary>Orders Values by the column sort of Columns, as the grid shows them.</summary>
        public virtual void SortValues()
        {
        }

        /// <summary>Runs the query with the parameters on the current database and takes its rows as the values.</summary>
        public virtual void Refresh()
        {
            DataTable data = ReportDataProvider.GetInstance().ExecuteQuery(GetQuery(), ParameterGroups);
            if (data != null)
                SetValues(GetValuesFromDataTable(data));
            ReportRefreshed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The screen the report is shown in asks for its data again (an entity's screen: its RefreshReport): the report
        /// follows the screen's entity and refreshes.
        /// </summary>
        public void RefreshRequest(object sender, EventArgs e)
        {
            if (sender is ViewModelBase screen && screen.BaseModel != null)
                BindingObject = screen.BaseModel;
            Refresh();
        }

        public abstract ReportQuery GetQuery();

        public abstract IList GetValuesFromDataTable(DataTable data);

        public abstract void SetValues(IList values);

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
