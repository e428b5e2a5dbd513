/*
 * A lookup text box that searches one of three sources when its button is clicked, Enter is
 * pressed on an empty value, or Ctrl+Enter is pressed. The sources are an entity through
 * Presenter, an extra-field table through an ExtraFieldsRegistryPresenter, or a dynamic report.
 * SearchExtraTable is checked first, then SearchDynamicReport, and entity mode applies when
 * neither is set. Each path first calls UpdateBindings so the bound inputs hold current source
 * values. It then stores the chosen record in ReturnEntity and fills Text and EntityDescription
 * from it. Descriptions are refreshed again when the edit value changes or keyboard focus leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using RalnoRa.Core.ViewModels;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Dialogs;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.UI.Utils
{
    public class TextButtonBoxSearch : TextButtonBox
    {
        public override void OnApplyTemplate()
        {
            // The base template is applied first, then the button click is wired to the search
            // dispatcher and value changes to the entity description refresh.
            base.OnApplyTemplate();

            this.EventButtonClick += EventSearchClick;
            this.EditValueChanged += SetEntityDescription;
        }

        // entity code field
        public string EntityField
        {
            get { return (string)GetValue(EntityFieldProperty); }
            set { SetValue(EntityFieldProperty, value); }
        }

        /// <summary>
        /// Names the property whose value becomes EntityDescription. It is resolved on
        /// Presenter.BaseType or on the returned record's runtime type.
        /// </summary>
        public string EntityDescriptionField
        {
            get { return (string)GetValue(EntityDescriptionFieldProperty); }
            set { SetValue(EntityDescriptionFieldProperty, value); }
        }

        /// <summary>
        /// Written by the searches and description refreshes, and set to null when no matching
        /// record or value is found.
        /// </summary>
        public string EntityDescription
        {
            get { return (string)GetValue(EntityDescriptionProperty); }
            set { SetValue(EntityDescriptionProperty, value); }
        }

        /// <summary>
        /// `new` hides the base member with this class's own dependency property. When it is set,
        /// it is the parent passed to the entity search and the GlobalList lookup is skipped.
        /// </summary>
        public new object CurrentEntity
        {
            get { return GetValue(CurrentEntityProperty); }
            set { SetValue(CurrentEntityProperty, value); }
        }

        /// <summary>
        /// Candidate records matched by the string form of their EntityField value against Text,
        /// for the parent lookup, verification and description refresh.
        /// </summary>
        public new IEnumerable<object> GlobalList
        {
            get { return (IEnumerable<object>)GetValue(GlobalListProperty); }
            set { SetValue(GlobalListProperty, value); }
        }

        /// <summary>
        /// Its BaseType supplies the reflected code and description properties. Extra-table mode
        /// also requires it to be an ExtraFieldsRegistryPresenter.
        /// </summary>
        public new PresenterBase Presenter
        {
            get { return (PresenterBase)GetValue(PresenterProperty); }
            set { SetValue(PresenterProperty, value); }
        }

        public bool NewEntityButtonVisible
        {
            get { return (bool)GetValue(NewEntityButtonVisibleProperty); }
            set { SetValue(NewEntityButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Holds the last record found. An entity search clears it first, while an extra-table
        /// search replaces it only when a record comes back.
        /// </summary>
        public object ReturnEntity
        {
            get { return GetValue(ReturnEntityProperty); }
            set { SetValue(ReturnEntityProperty, value); }
        }

        /// <summary>
        /// Gates the Ctrl+Enter filtered search and defaults to true.
        /// </summary>
        public bool AllowFilteredSearch
        {
            get { return (bool)GetValue(AllowFilteredSearchProperty); }
            set { SetValue(AllowFilteredSearchProperty, value); }
        }

        /// <summary>
        /// Defaults to true. It moves focus onward after Enter on a filled value and after an
        /// entity search that returns a code.
        /// </summary>
        public bool FocusNextEnabled
        {
            get { return (bool)GetValue(FocusNextEnabledProperty); }
            set { SetValue(FocusNextEnabledProperty, value); }
        }

        /// <summary>
        /// Makes a Text of "0" count as empty even without a numeric mask, so Enter opens a search
        /// instead of moving on.
        /// </summary>
        public bool SearchWhenZero
        {
            get { return (bool)GetValue(SearchWhenZeroProperty); }
            set { SetValue(SearchWhenZeroProperty, value); }
        }

        public bool SearchExtraTable
        {
            get { return (bool)GetValue(SearchExtraTableProperty); }
            set { SetValue(SearchExtraTableProperty, value); }
        }

        public bool SearchDynamicReport
        {
            get { return (bool)GetValue(SearchDynamicReportProperty); }
            set { SetValue(SearchDynamicReportProperty, value); }
        }

        public string DynamicReportGuid
        {
            get { return (string)GetValue(DynamicReportGuidProperty); }
            set { SetValue(DynamicReportGuidProperty, value); }
        }

        /// <summary>
        /// Registrations without metadata take the type's default: null for strings and objects,
        /// false for bools. Only AllowFilteredSearch and FocusNextEnabled are registered with true.
        /// </summary>
        public static DependencyProperty EntityFieldProperty = DependencyProperty.Register("EntityField", typeof(string), typeof(TextButtonBoxSearch));
        public static DependencyProperty EntityDescriptionFieldProperty = DependencyProperty.Register("EntityDescriptionField", typeof(string), typeof(TextButtonBoxSearch));
        public static DependencyProperty EntityDescriptionProperty = DependencyProperty.Register("EntityDescription", typeof(string), typeof(TextButtonBoxSearch));
        public static DependencyProperty CurrentEntityProperty = DependencyProperty.Register("CurrentEntity", typeof(object), typeof(TextButtonBoxSearch));
        public static DependencyProperty GlobalListProperty = DependencyProperty.Register("GlobalList", typeof(IEnumerable<object>), typeof(TextButtonBoxSearch));
        public static DependencyProperty PresenterProperty = DependencyProperty.Register("Presenter", typeof(PresenterBase), typeof(TextButtonBoxSearch));
        public static DependencyProperty NewEntityButtonVisibleProperty = DependencyProperty.Register("NewEntityButtonVisible", typeof(bool), typeof(TextButtonBoxSearch));
        public static DependencyProperty ReturnEntityProperty = DependencyProperty.Register("ReturnEntity", typeof(object), typeof(TextButtonBoxSearch));
        public static DependencyProperty AllowFilteredSearchProperty = DependencyProperty.Register("AllowFilteredSearch", typeof(bool), typeof(TextButtonBoxSearch), new PropertyMetadata(true));
        public static DependencyProperty SearchWhenZeroProperty = DependencyProperty.Register("SearchWhenZero", typeof(bool), typeof(TextButtonBoxSearch));
        public static DependencyProperty SearchExtraTableProperty = DependencyProperty.Register("SearchExtraTable", typeof(bool), typeof(TextButtonBoxSearch));
        public static DependencyProperty SearchDynamicReportProperty = DependencyProperty.Register("SearchDynamicReport", typeof(bool), typeof(TextButtonBoxSearch));
        public static DependencyProperty DynamicReportGuidProperty = DependencyProperty.Register("DynamicReportGuid", typeof(string), typeof(TextButtonBoxSearch));
        public static DependencyProperty FocusNextEnabledProperty = DependencyProperty.Register("FocusNextEnabled", typeof(bool), typeof(TextButtonBoxSearch), new PropertyMetadata(true));

        /// <summary>
        /// When focus leaves, the description of an extra table or dynamic report is refreshed. An
        /// entity search refreshes its description through SetEntityDescription.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // The IsKeyboardFocusWithin check skips the entity refresh while focus has only moved
            // to an element inside this control.
            if (this.SearchExtraTable)
                this.SetExtraTableDescription();
            else if (this.SearchDynamicReport)
                this.SetDynamicReportDescription();
            else if (!this.IsKeyboardFocusWithin)
                this.SetEntityDescription(this, null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+Enter falls to the plain Enter
            // branch. The boxed true sender makes EventSearchClick pass Text as the filter.
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control && !string.IsNullOrEmpty(this.Text) && this.AllowFilteredSearch)
            {
                this.EventSearchClick(true, null);
            }
            else if (e.Key == Key.Enter)
            {
                // Enter opens an unfiltered search on empty Text, or on "0" under a numeric mask
                // or SearchWhenZero. For example, Text "0" with no numeric mask and SearchWhenZero
                // false is accepted and focus moves on.
                if (string.IsNullOrEmpty(this.Text) || (this.Text == "0" && (this.MaskType == DevExpress.Xpf.Editors.MaskType.Numeric || this.SearchWhenZero)))
                    this.EventSearchClick(null, e);
                else
                {
                    if (this.FocusNextEnabled)
                        Utils.FocusNext();
                }

            }

        }

        /// <summary>
        /// Pulls source values into the six input properties so the lookups see current bound data.
        /// Properties without a binding keep their value.
        /// </summary>
        private void UpdateBindings()
        {
            DependencyProperty[] propertiesList = new DependencyProperty[] { EntityFieldProperty, EntityDescriptionFieldProperty, EntityDescriptionProperty, PresenterProperty,
                                                                             CurrentEntityProperty, GlobalListProperty };
            foreach (DependencyProperty dp in propertiesList)
            {
                var b = GetBindingExpression(dp);
                if (b != null)
                    b.UpdateTarget();
            }
        }

        /// <summary>
        /// This event is rised when is clicked the handler's button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EventSearchClick(object sender, RoutedEventArgs e)
        {
            //Search is being used with filter
            if (sender != null && sender is bool && (bool)sender)
            {
                // Only a boxed true sender, sent by Ctrl+Enter, reaches this branch, and it passes
                // the current Text as the search filter.
                if (this.SearchExtraTable)
                    this.SearchExtraTableEvent(this.Text);
                else if (this.SearchDynamicReport)
                    this.SearchDynamicReportEvent(this.Text);
                else
                    this.SearchEntityEvent(this.Text);
            }
            else
            {
                // Any other sender, including null, runs the search with no filter string.
                if (this.SearchExtraTable)
                    this.SearchExtraTableEvent();
                else if (this.SearchDynamicReport)
                    this.SearchDynamicReportEvent();
                else
                    this.SearchEntityEvent();
            }
        }

        /// <summary>
        /// This function is invoked when is searching by an entity
        /// </summary>
        /// <param name="searchString">Additional search string</param>
        private void SearchEntityEvent(string searchString = null)
        {
            UpdateBindings();

            // Cleared before searching, so a failed or cancelled search leaves ReturnEntity null.
            ReturnEntity = null;

            // Without both EntityField and Presenter, or with no matching property on BaseType,
            // the search ends with only ReturnEntity cleared.
            if (this.EntityField != null && this.Presenter != null)
            {
                PropertyInfo pi = this.Presenter.BaseType.GetProperty(this.EntityField);

                if (pi != null)
                {
                    object parentEntity = this.CurrentEntity;

                    // With no CurrentEntity, the parent is taken from GlobalList by matching the
                    // code's string form to Text. An entry with a null code does not match.
                    if (this.CurrentEntity == null && this.GlobalList != null)
                        parentEntity = this.GlobalList.FirstOrDefault(x => pi.GetValue(x, null)?.ToString() == this.Text);

                    ReturnEntity = Search.FindEntity(Presenter, parentEntity, searchString, NewEntityButtonVisible, false);

                    if (ReturnEntity != null)
                    {
                        // The code is read back from the result. Text, the description and focus
                        // change only when that code is not null.
                        object propertyValue = pi.GetValue(ReturnEntity, null);

                        if (propertyValue != null)
                        {
                            this.Text = propertyValue.ToString();

                            if (EntityDescriptionField != null)
                            {
                                // If EntityDescriptionField names no property on BaseType, the
                                // existing description is left as it is.
                                PropertyInfo piDescription = this.Presenter.BaseType.GetProperty(this.EntityDescriptionField);

                                if (piDescription != null)
                                {
                                    object descriptionValue = piDescription.GetValue(ReturnEntity, null);

                                    if (descriptionValue != null)
                                        this.EntityDescription = descriptionValue.ToString();
                                    else
                                        this.EntityDescription = null;
                                }
                            }

                            if (this.FocusNextEnabled)
                                Utils.FocusNext();
                        }
                    }
                }
            }
        }

        private void SearchExtraTableEvent(string searchString = null)
        {
            UpdateBindings();

            // Extra-table search needs an ExtraFieldsRegistryPresenter. Any other presenter, or
            // none, shows a translated warning and searches nothing.
            if (this.Presenter != null && this.Presenter is ExtraFieldsRegistryPresenter)
            {
                ExtraFieldsRegistryPresenter extraPresenter = (ExtraFieldsRegistryPresenter)this.Presenter;

                object parentEntity;
                Type parentEntityType;

                // When GetEntity returns false, nothing is searched and ReturnEntity keeps its
                // previous value.
                if (extraPresenter.GetEntity(out parentEntity, out parentEntityType))
                {
                    // Only a type whose immediate base is XDfreeBE takes this branch. A type
                    // deriving further down goes to the key-based table path.
                    if (parentEntityType.BaseType.Equals(typeof(XDfreeBE)))
                    {
                        // The picked record becomes an ExtraFieldsRegistry carrying its Id, the
                        // IsXDfree flag and the type name, and its Name becomes the description.
                        // Text is not changed here.
                        XDfreeBE XDfreeSelected = (XDfreeBE)Search.FindEntity<XDfreeBE>(new XDfreePresenter(parentEntityType.Name), XDfreeBE.CreateNew(parentEntityType.Name), false, searchString);

                        if (XDfreeSelected != null)
                        {
                            this.ReturnEntity = new ExtraFieldsRegistry { Id = XDfreeSelected.Id, IsXDfree = true, FieldName = parentEntityType.Name };
                            this.EntityDescription = XDfreeSelected.Name;
                        }
                    }
                    else
                    {
                        // Key names come from the parent type. Key values are added only when a
                        // parent instance exists, otherwise GetValues receives null values.
                        string[] keys = parentEntityType.GetKeys(true).ToArray();
                        object[] keysValues = null;
                        if (parentEntity != null)
                            keysValues = parentEntityType.GetKeysValues(parentEntity, true);

                        System.Data.DataTable extraData = extraPresenter.GetValues(keys, keysValues);
                        var columns = extraPresenter.GetColumns(parentEntityType);

                        // ReturnEntity is replaced only when GetRegistry returns a row, so an
                        // empty result keeps the previous record.
                        object record = extraData.GetRegistry(typeof(ExtraFieldsRegistry), columns, new DataRowViewToExtraFieldsRegistry(), searchString);

                        if (record != null)
                            this.ReturnEntity = record;
                    }
                }
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33860), RalnoRa.Utils.Localization.Language.Translate(33862));
        }

        private void SearchDynamicReportEvent(string searchString = null)
        {
        }

        private bool ValidateValue(out string error)
        {
            // Picks the verifier in the same priority order as the searches, and each verifier
            // reports its message through error.
            if (this.SearchExtraTable)
                return this.VerifyExtraTableValue(out error);
            else if (this.SearchDynamicReport)
                return this.VerifyDynamicReportValue(out error);
            else
                return this.VerifyEntityValue(out error);
        }

        private bool VerifyEntityValue(out string error)
        {
            error = null;

            // Verification applies only when EntityField, Presenter and EntityDescriptionField are
            // all set. Otherwise the value counts as valid.
            if (this.EntityField != null && this.Presenter != null && this.EntityDescriptionField != null)
            {
                this.UpdateBindings();

                PropertyInfo pi = this.Presenter.BaseType.GetProperty(this.EntityField);

                if (pi != null)
                {

                    // Valid only when a GlobalList entry's code string equals Text, and the
                    // description is then taken from that entry. With no GlobalList or no code
                    // property, the method returns false.
                    if (this.GlobalList != null)
                    {
                        var entityFound = this.GlobalList.FirstOrDefault(x => pi.GetValue(x, null)?.ToString() == this.Text);

                        if (entityFound != null)
                        {
                            if (EntityDescriptionField != null)
                            {
                                PropertyInfo piDescription = this.Presenter.BaseType.GetProperty(this.EntityDescriptionField);

                                if (piDescription != null)
                                    this.EntityDescription = piDescription.GetValue(entityFound, null)?.ToString();
                            }

                            return true;
                        }
                        else
                        {
                            //Update source to clear keycode value
                            var b = GetBindingExpression(DevExpress.Xpf.Editors.TextEditBase.TextProperty);
                            // After the source is updated, the method falls through and returns
                            // false.
                            if (b != null)
                                b.UpdateSource();
                        }
                    }
                }
            }
            else
                return true;

            return false;
        }
        private bool VerifyExtraTableValue(out string error)
        {
            error = null;

            this.UpdateBindings();

            // With no presenter, only empty Text or an accepted "0" is valid. Anything else raises
            // the translated warning and returns false.
            if (this.Presenter == null && !string.IsNullOrEmpty(this.Text) && !(this.Text == "0" && (this.MaskType == DevExpress.Xpf.Editors.MaskType.Numeric || this.SearchWhenZero)))
            {
                error = RalnoRa.Utils.Localization.Language.Translate(33862);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(33860), error);
            }
            else if (this.Presenter != null && this.Presenter is ExtraFieldsRegistryPresenter)
            {
                ExtraFieldsRegistryPresenter extraPresenter = (ExtraFieldsRegistryPresenter)this.Presenter;
                object parentEntity;
                Type parentEntityType = null;

                if (extraPresenter.GetEntity(out parentEntity, out parentEntityType))
                {
                    // This tests the instance, not the type, so a null parentEntity goes to the
                    // key-based branch. Text must parse as an int whose record exists.
                    if (parentEntity is XDfreeBE)
                    {
                        int id = 0;

                        if (int.TryParse(this.Text, out id))
                        {
                            if (new XDfreePresenter(parentEntityType.Name).GetXDfreeById(id) != null)
                                return true;
                        }

                        error = "O valor selecionado não consta na tabela selecionada.";
                    }
                    else
                    {
                        string[] keys = parentEntityType.GetKeys(true).ToArray();
                        object[] keysValues = null;
                        if (parentEntity != null)
                            keysValues = parentEntityType.GetKeysValues(parentEntity, true);

                        System.Data.DataTable dataFound = extraPresenter.GetValues(keys, keysValues);

                        // A row matches when its first column's string equals Text. It is
                        // converted with the table's column names and values, and becomes
                        // ReturnEntity. No match returns false.
                        if (dataFound != null)
                        {
                            foreach (System.Data.DataRow record in dataFound.Rows)
                            {
                                if (record[0].ToString() == this.Text)
                                {
                                    ExtraFieldsRegistry entityFound;
                                    ExtraFieldsRegistry.TryParse(record.Table.Columns.Cast<System.Data.DataColumn>().Select(dc => dc.ColumnName).ToArray(), record.ItemArray, out entityFound);

                                    this.ReturnEntity = entityFound;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            else
                return true;

            return false;
        }

        private bool VerifyDynamicReportValue(out string error)
        {
            error = null;
            // Dynamic-report values are accepted without any check.
            return true;
        }

        private void SetEntityDescription(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Only entity mode refreshes here. Extra tables and dynamic reports refresh through
            // their own methods when focus is lost.
            if (!this.SearchExtraTable && !this.SearchDynamicReport)
            {
                this.UpdateBindings();

                // While focus is inside the control, or with no EntityDescriptionField, the
                // description is cleared. So it stays blank while the user is typing.
                if (!this.IsKeyboardFocusWithin && EntityDescriptionField != null)
                {
                    if (EntityDescriptionField != null)
                    {
                        // A record that was returned, while its code still matches Text, has
                        // priority over a GlobalList lookup, using the record's own runtime type.
                        // A null description value clears the description.
                        if (this.ReturnEntity != null && this.ReturnEntityMatchesText())
                        {
                            var piDescription = this.ReturnEntity.GetType().GetProperty(this.EntityDescriptionField);

                            if (piDescription != null)
                            {
                                object descriptionValue = piDescription.GetValue(this.ReturnEntity, null);
                                this.EntityDescription = descriptionValue != null ? descriptionValue.ToString() : null;
                            }

                        }
                        else if (this.Presenter != null && this.GlobalList != null)
                        {
                            // The GlobalList fallback skips entries with a null code, and clears
                            // the description when nothing matches. Without Presenter, GlobalList
                            // or both properties, the description is left unchanged.
                            PropertyInfo pi = this.Presenter.BaseType.GetProperty(this.EntityField);
                            PropertyInfo piDescription = this.Presenter.BaseType.GetProperty(this.EntityDescriptionField);

                            if (pi != null && piDescription != null)
                            {
                                var entityFound = this.GlobalList.FirstOrDefault(x => { object code = pi.GetValue(x, null); return code != null && code.ToString() == this.Text; });

                                if (entityFound != null)
                                {
                                    object descriptionValue = piDescription.GetValue(entityFound, null);
                                    this.EntityDescription = descriptionValue != null ? descriptionValue.ToString() : null;
                                }
                                else
                                    this.EntityDescription = null;
                            }
                        }
                    }
                }
                else
                    this.EntityDescription = null;
            }
        }

        private void SetExtraTableDescription()
        {
            this.UpdateBindings();

            // Any presenter that is not an ExtraFieldsRegistryPresenter clears the description.
            if (this.Presenter != null && this.Presenter is ExtraFieldsRegistryPresenter)
            {
                ExtraFieldsRegistryPresenter extraPresenter = (ExtraFieldsRegistryPresenter)this.Presenter;

                object parentEntity = null;
                Type parentEntityType = null;

                // A failed GetEntity, a missing parent or type, or empty Text clears the
                // description.
                if (extraPresenter.GetEntity(out parentEntity, out parentEntityType) && parentEntity != null && parentEntityType != null && !string.IsNullOrEmpty(this.Text))
                {
                    // Only types inheriting from XDfreeBE get a description, from the record's
                    // Name. Other types that pass the checks leave the description unchanged.
                    if (parentEntityType.InheritsFrom(typeof(XDfreeBE)))
                    {
                        int id = 0;

                        // Text "12" looks up the record with id 12, while Text "A1" fails to parse
                        // and clears the description.
                        if (int.TryParse(this.Text, out id))
                        {
                            XDfreeBE selectedXDfree = new XDfreePresenter(parentEntityType.Name).GetEntity<int>(id);

                            if (selectedXDfree != null && !string.IsNullOrEmpty(selectedXDfree.Name))
                                this.EntityDescription = selectedXDfree.Name;
                            else
                                this.EntityDescription = null;
                        }
                        else
                            this.EntityDescription = null;
                    }
                }
                else
                    this.EntityDescription = null;
            }
            else
                this.EntityDescription = null;
        }

        private void SetDynamicReportDescription()
        {
            // In dynamic-report mode, the description is cleared on every focus loss.
            this.EntityDescription = null;
        }

        private bool ReturnEntityMatchesText()
        {
            // With no EntityField, or no such property on the record's runtime type, the record is
            // accepted without a code check.
            if (this.EntityField == null)
                return true;

            PropertyInfo piCode = this.ReturnEntity.GetType().GetProperty(this.EntityField);
            if (piCode == null)
                return true;

            object code = piCode.GetValue(this.ReturnEntity, null);
            // A null code never matches. For example, code 42 matches Text "42" but not "042".
            return code != null && code.ToString() == this.Text;
        }
    }
}
