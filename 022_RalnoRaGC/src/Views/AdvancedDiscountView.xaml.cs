/*
 * Hosts the editing of an advanced discount. A static map from template type to view type chooses
 * which user control is created inside TemplateContent when the discount object changes. The
 * filter control's columns are built once in the constructor from the view model's FilterColumns.
 * View-model change notifications rebind the template area or apply the filter. ForceCommitEditing
 * is passed on only when the hosted control is a campaign template view. As an IView, Show sets or
 * clears the discount, and Close marks the docking panel closed and raises ViewClosed.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

using RalnoRa.Framework;
using RalnoRa.GC.Views.AdvancedDiscountTemplatesViews;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{

    public partial class AdvancedDiscountView : UserControl, IView<AdvancedDiscountViewModel>
    {
        #region Internal Members

        private AdvancedDiscountViewModel _viewModel;

        #endregion



        /// <summary>
        /// A static map shared by all instances. Values are view types that
        /// Activator.CreateInstance builds with their parameterless constructor. Entries added at
        /// run time stay for the life of the process.
        /// </summary>
        static readonly Dictionary<Type, Type> _discountTamplatesToUserControl = new Dictionary<Type, Type>
        {
            { typeof(OffersTemplate), typeof(OffersTemplateView) },
            { typeof(DiscountInDocumentTotalTemplate), typeof(DiscountInDocumentTotalTemplateView) },
            { typeof(DiscountInDocumentLineTemplate), typeof(DiscountInDocumentLineTemplateView) },
            { typeof(CampaignTemplate), typeof(global::Views.AdvancedDiscountTemplatesViews.CampaignTemplateView) }
        };

        /// <summary>
        /// Registers the custom template view.
        /// </summary>
        /// <param name="TemplateType">Type of the template.</param>
        /// <param name="TemplateViewType">Type of the template view.</param>
        public static void RegisterCustomTemplateView(Type TemplateType, Type TemplateViewType)
        {
            // Duplicate keys are ignored, so the first registration wins, including the four
            // built-in ones. A later call cannot replace an existing mapping.
            if (!_discountTamplatesToUserControl.ContainsKey(TemplateType))
            {
                _discountTamplatesToUserControl.Add(TemplateType, TemplateViewType);
            }
        }


        List<Column> _filterColumns;



        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedDiscountView" /> class.
        /// </summary>
        public AdvancedDiscountView(AdvancedDiscountViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.ForceCommitEditing += new EventHandler(OnForceCommitEditing);
            this.DataContext = _viewModel;

                        
            InitializeComponent();    
           

            // Runs after InitializeComponent, because filterControl exists only from then on.
            // PropertyChanged is subscribed last, once the controls are ready.
            FillFilterControl(_viewModel.FilterColumns);
            _viewModel.PropertyChanged += new PropertyChangedEventHandler(ProcessPropertyChanges);
        }

        ~AdvancedDiscountView()
        {
            // Removing a newly created delegate works because delegates compare equal by target
            // and method.
            _viewModel.ForceCommitEditing -= new EventHandler(OnForceCommitEditing);
        }

        private void OnForceCommitEditing(object sender, EventArgs e)
        {
            // Only a hosted CampaignTemplateView gets the forwarded call. Empty content and other
            // template views ignore it.
            global::Views.AdvancedDiscountTemplatesViews.CampaignTemplateView c = TemplateContent.Content as global::Views.AdvancedDiscountTemplatesViews.CampaignTemplateView;
            if (c != null) {
                c.OnForceCommitEditing(sender, e);
            }                                
        }

        private void ProcessPropertyChanges(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "AdvancedDiscountObject")
                {
                    // Setting DataContext to null and back to the same view model forces every
                    // binding inside TemplateContent to re-evaluate. Assigning the same instance
                    // again would not trigger this. Any exception from either branch is swallowed.
                    TemplateContent.DataContext = null;
                    TemplateContent.DataContext = _viewModel;
                }
                else if (e.PropertyName == "ApplyFilter")
                {
                    filterControl.ApplyFilter();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each column's field type is resolved against AdvancedDiscountTarget. Edit settings come
        /// from the column's cell template attribute. When that conversion gives null or something
        /// that is not a BaseEditSettings, the settings are chosen by the property type instead.
        /// </summary>
        private void FillFilterControl(List<Column> filterColumns)
        {
            CellTemplateAtributeToColumnEditSettings customEditSettingsConverter = new Utils.CellTemplateAtributeToColumnEditSettings();
            this._filterColumns = filterColumns;

            BaseEditSettings editSettigns;
            var columns = new List<FilterColumn>();
            foreach (var column in filterColumns)
            {
                Type columnType = column.GetColumnFieldType(typeof(AdvancedDiscountTarget));

                editSettigns = customEditSettingsConverter.Convert(column.CellTemplateAttribute) as BaseEditSettings;
                if (editSettigns == null)
                {
                    editSettigns = customEditSettingsConverter.GetEditSettingsByPropertyType(columnType);
                }

                FilterColumn c = new FilterColumn();
                c.FieldName = column.FieldName;
                c.ColumnCaption = column.FieldCaption;
                c.ColumnType = columnType;
                c.EditSettings = editSettigns;
                columns.Add(c);
            }

            // The whole list is assigned in one step, after every column has been built.
            filterControl.FilterColumns = columns;
        }
        

        #endregion



        #region Controls Members
                
        public AdvancedDiscountViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        #endregion



        #region Events
        
        /// <summary>
        /// The view has been closed
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        #endregion



        #region Events Methods

        private void AdvancedDiscountObjectChanged(object sender, EditValueChangedEventArgs e)
        {
            // The content is cleared first. A value that is not a Type, or a type with no
            // registered view, therefore leaves the template area empty.
            TemplateContent.Content = null;
            if (e.NewValue != null && e.NewValue is Type)
            {
                Type objectType = (Type)e.NewValue;
                if (_discountTamplatesToUserControl.ContainsKey(objectType))
                {
                    TemplateContent.Content = Activator.CreateInstance(_discountTamplatesToUserControl[objectType]);
                }
            }
        }

        private void Filter_Changed(object sender, EventArgs e)
        {
            try
            {
                // The filter is applied only when the edited criteria differ from the criteria
                // already in effect. Failures are logged and not rethrown.
                if (!object.Equals(filterControl.ActualFilterCriteria, filterControl.FilterCriteria))
                {
                    filterControl.ApplyFilter();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        
        #endregion



        #region IView implementation

        /// <summary>
        /// Gets the ribbon.
        /// </summary>
        public object Ribbon { get { return MainRibbon; } }
        public string ViewId { get { return _viewModel.ViewId; } }

        public void Show()
        {
            // Showing without an entity clears the displayed discount.
            _viewModel.AdvancedDiscount = null;
        }

        /// <summary>
        /// Shows this view, when the Entity is an advanced discount it is set as the discount to display.
        /// </summary>
        /// <param name="Entity">The entity.</param>
        public void Show(object Entity)
        {
            // Any entity that is not an AdvancedDiscount, including null, also clears the
            // discount.
            if (Entity != null && Entity is AdvancedDiscount)
            {
                _viewModel.AdvancedDiscount = (AdvancedDiscount)Entity;
            }
            else
            {
                _viewModel.AdvancedDiscount = null;
            }
        }

        /// <summary>
        /// Closes this view.
        /// </summary>
        public void Close()
        {
            // When the view sits in a ContentPresenter inside a DocumentPanel, that panel is
            // marked closed. Errors here are ignored, so the view model is still notified and
            // ViewClosed is still raised.
            try
            {
                var documentPanel = this.Parent as ContentPresenter;
                if (documentPanel != null)
                {
                    var c = documentPanel.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (c != null)
                    {
                        c.Closed = true;
                    }
                }
            }
            catch (Exception)
            {

            }

            _viewModel.OnViewClosed();
            // Skipped when there are no subscribers. The event arguments carry the view model's
            // ViewId.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        /// <summary>
        /// Gets the viewmodel of the view.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }


        #endregion
    }
}
