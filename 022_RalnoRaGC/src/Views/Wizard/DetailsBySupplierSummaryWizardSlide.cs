/*
 * Builds a wizard slide that shows a list of supplier lines, with the data kept in a separate
 * wizard object. DetailsBySupplierSummaryWizardObject holds the list of CheckableItemSupplier
 * lines. Its CreateNew gives a new DetailsBySupplierSummaryWizardSlide that reads back through
 * that same object. The slide returns the object's current list, unchanged, as its Result. It
 * allows moving both back and forward, and its two handlers expand or collapse every group of
 * MainGrid.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.GC.Views.Wizard.DetailsBySupplierChooserWizardSlide;

namespace RalnoRa.GC.Views.Wizard
{
    public class DetailsBySupplierSummaryWizardObject : IWizardObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Takes KeyId from barItem, so a null barItem throws a NullReferenceException here.
        /// </summary>
        public DetailsBySupplierSummaryWizardObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        private List<CheckableItemSupplier> _lines;

        public IWizardSlide CreateNew()
        {
            return new DetailsBySupplierSummaryWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(DetailsBySupplierSummaryWizardSlide);
        }

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }

        /// <summary>
        /// Raises PropertyChanged("Lines") only when the whole list is replaced; adding to or
        /// removing from the list already held raises nothing.
        /// </summary>
        public List<CheckableItemSupplier> Lines
        {
            get { return this._lines; }
            set
            {
                this._lines = value;

                this.RaisePropertyChanged("Lines");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public partial class DetailsBySupplierSummaryWizardSlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// Translated once, when the slide is constructed; later language changes do not alter the
        /// caption.
        /// </summary>
        private string _caption = RalnoRa.Utils.Localization.Language.Translate(44387);
        private DetailsBySupplierSummaryWizardObject _obj;

        public DetailsBySupplierSummaryWizardSlide(DetailsBySupplierSummaryWizardObject obj)
        {
            this._obj = obj;

            // Set before InitializeComponent because the property raises no change notification,
            // so anything reading it during initialization sees only the value already assigned;
            // the cast throws if the converter returns another settings type.
            this.QuantityEditSettings = (DevExpress.Xpf.Editors.Settings.TextEditSettings)new CellTemplateAtributeToColumnEditSettings().Convert(new QuantityCellTemplateAttribute());
            this.KeyId = obj.KeyId;
            this.InitializeComponent();
        }

        #region Properties

        public DevExpress.Xpf.Editors.Settings.TextEditSettings QuantityEditSettings { get; private set; }

        public string Caption
        {
            get { return this._caption; }
        }

        public DetailsBySupplierSummaryWizardObject Obj
        {
            get { return this._obj; }
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            // Returns the object's own list reference, so it is null until Lines has been set.
            get { return this._obj.Lines; }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        #endregion Properties

        #region Methods

        public void SlideLoaded()
        {

        }

        public void SlideUnLoaded()
        {

        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            return true;
        }

        /// <summary>
        /// Expands every group row of MainGrid; CollapseAllGroups below does the reverse.
        /// </summary>
        private void ExpandAllGroups(object sender, RoutedEventArgs e)
        {
            this.MainGrid.ExpandAllGroups();
        }

        private void CollapseAllGroups(object sender, RoutedEventArgs e)
        {
            this.MainGrid.CollapseAllGroups();
        }

        #endregion Methods
    }
}
