using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The entity wizards' advanced filter step: a filter editor over the entity's columns (the editor of each column
    /// from its cell template, else from its type), starting from the criteria handed on; its result is the criteria.
    /// </summary>
    public partial class EntityAdvancedFilterComposerWizardSlide : UserControl, IWizardSlide
    {
        private readonly EntityAdvancedFilterComposerWizardObject _obj;

        public EntityAdvancedFilterComposerWizardSlide(EntityAdvancedFilterComposerWizardObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();

            var helper = new CellTemplateAtributeToColumnEditSettings();
            filterControl.FilterColumns = typeof(Entity).GetColumns().Select(column =>
            {
                Type columnType = column.GetColumnFieldType(typeof(Entity));
                var editSettings = helper.Convert(column.CellTemplateAttribute) as BaseEditSettings ?? helper.GetEditSettingsByPropertyType(columnType);
                return new FilterColumn { FieldName = column.FieldName, ColumnCaption = column.FieldCaption, ColumnType = columnType, EditSettings = editSettings };
            }).ToList();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => filterControl.ActualFilterCriteria;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            // Each time the step is shown it starts from the criteria handed on.
            filterControl.FilterCriteria = _obj.FilterCriteria;
            filterControl.ActualFilterCriteria = _obj.FilterCriteria;
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => true;
    }
}
