/*
 * Lets the user edit scheduler preferences in a dialog: view type, grouping, resource and entity
 * type, the resource-image flag, and which appointment fields are shown and in what order. The
 * constructor works on a clone of the view model's SchedulerUserSettings, and bindings write into
 * that copy. Each field's order is an int property of AppointmentPreferencesBE, read by reflection
 * through the field key; a positive value means shown at that position and a negative value means
 * available. LoadData fills the two list boxes from those numbers, the Add, Remove and Move
 * handlers rearrange them, and OkButton_Click writes the positions back and hands the copy to the
 * view model.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Core;

namespace RalnoRa.UI.Views
{
    public partial class UserPreferencesView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Computed once when the view is built. It is Collapsed when XDSpa is set, so elements
        /// bound to XdSpa are hidden in that mode.
        /// </summary>
        private Visibility _xdSpaVisibility = GlobalVars.XDSpa ? Visibility.Collapsed : Visibility.Visible;
        private SchedulerViewModel _viewModel;
        private SchedulerUserSettings _schedulerUserSettings;
        List<EntityTypes> _entitiesTypes = new EntityTypesProvider().GetAll();
        private bool _showSchedulerResourceImage;
        Window _window;

        public UserPreferencesView(Window window, SchedulerViewModel viewModel)
        {
            _window = window;
            _viewModel = viewModel;
            _showSchedulerResourceImage = SystemSettings.CurrentUser.Preferences.ShowSchedulerResourceImage;
            // Edits go to this copy. The view model receives it only in OkButton_Click, and
            // CancelButton_Click closes without assigning it.
            _schedulerUserSettings = _viewModel.SchedulerUserSettings.Clone();
            // AppointmentPreferences gets its own clone assigned here, so the positions that
            // OkButton_Click writes go to that object.
            _schedulerUserSettings.AppointmentPreferences = _viewModel.SchedulerUserSettings.AppointmentPreferences.Clone();
            // The localized entry with Id -1 goes first in the entity type choices.
            _entitiesTypes.Insert(0, new EntityTypes { Id = -1, Description = Language.Translate(45161) });

            InitializeComponent();

            // Enlarging touches controls created by the XAML, which is why it follows
            // InitializeComponent.
            if (GlobalVars.XDSpa)
                EnlargeControls();
            LoadData();
        }

        private void EnlargeControls()
        {
            ShowInCalendar.FontSize = 15;
            ShowInCalendar.HeaderTemplate = (DataTemplate)ShowInCalendar.FindResource("HeaderTemplate");
            ShowInToolTip.FontSize = 15;
            ShowInToolTip.HeaderTemplate = (DataTemplate)ShowInToolTip.FindResource("HeaderTemplate");

            CheckBoxResourceImage.LayoutTransform = new System.Windows.Media.ScaleTransform(1.3, 1.3);
            Ok.Width = 100;
            Ok.Height = 30;
            Ok.FontSize = 15;
            Cancel.Width = 100;
            Cancel.Height = 30;
            Cancel.FontSize = 15;
        }

        private void LoadData()
        {
            // A null or empty value leaves the combo with whatever the XAML gives it.
            if (!string.IsNullOrEmpty(_schedulerUserSettings.AppointmentPreferences.FieldVisibleInCalendar))
            {
                ComboFieldVisibleInCalendar.EditValue = _schedulerUserSettings.AppointmentPreferences.FieldVisibleInCalendar;
            }

            // There are 14 slots, one per position, so stored positions must lie between -13 and
            // 13 or the assignments below throw IndexOutOfRangeException. Slots that are never
            // filled stay default(KeyValuePair), whose Key is null.
            KeyValuePair<string, string>[] keyValuePairDicOrder = new KeyValuePair<string, string>[14];
            KeyValuePair<string, string>[] keyValuePairFinalOrder = new KeyValuePair<string, string>[14];

            for (int i = 0; i < _viewModel.AppointmentFields.Count; i++)
            {
                // The field key must name an int property of AppointmentPreferencesBE, and that
                // property's value is the field's position. Example: a value of -3 puts the field
                // in slot 3 of the available array, and a value of 2 puts it in slot 2 of the
                // shown array. A value of 0 counts as shown. When two fields have the same
                // position, the later one replaces the earlier in that slot.
                int pos = (int)typeof(AppointmentPreferencesBE).GetProperty(_viewModel.AppointmentFields[i].Key).GetValue(_schedulerUserSettings.AppointmentPreferences, null);
                if (pos < 0)
                {
                    keyValuePairDicOrder[(pos * -1)] = _viewModel.AppointmentFields[i];
                }
                else
                {
                    keyValuePairFinalOrder[pos] = _viewModel.AppointmentFields[i];
                }
            }


            // FindAll drops the empty slots and returns new Lists in slot order, which closes any
            // gaps in the numbering. These List instances are the ones the handlers below cast and
            // edit in place.
            var lisAvaibleFields = keyValuePairDicOrder.ToList().FindAll(x => !string.IsNullOrEmpty(x.Key));
            var listFieldsToShow = keyValuePairFinalOrder.ToList().FindAll(x => !string.IsNullOrEmpty(x.Key));


            // Plain List sources raise no change notifications, so every handler that edits them
            // calls Items.Refresh afterwards.
            ListBox_AvailableFields.ItemsSource = lisAvaibleFields;
            ListBox_FieldsToShow.ItemsSource = listFieldsToShow;

            // Preselecting the first item lets the handlers, which need a non-null SelectedItem,
            // act without a click first.
            if (lisAvaibleFields != null && lisAvaibleFields.Count > 0)
            {
                ListBox_AvailableFields.SelectedItem = lisAvaibleFields[0];
            }
            if (listFieldsToShow != null && listFieldsToShow.Count > 0)
            {
                ListBox_FieldsToShow.SelectedItem = listFieldsToShow[0];
            }
        }

        public Visibility XdSpa
        {
            get
            {
                return _xdSpaVisibility;
            }
        }

        #region General

        /// <summary>
        /// Starts from the current user's preference and reaches the view model only in
        /// OkButton_Click.
        /// </summary>
        public bool ShowSchedulerResourceImage
        {
            get
            {
                return _showSchedulerResourceImage;
            }
            set
            {
                _showSchedulerResourceImage = value;
            }
        }

        /// <summary>
        /// A new list with localized labels for the five view types is built on every read.
        /// </summary>
        public List<KeyValuePair<SchedulerViewType, string>> ViewTypes
        {
            get
            {
                return new List<KeyValuePair<SchedulerViewType, string>>
                {
                    new KeyValuePair<SchedulerViewType, string>(SchedulerViewType.Day, Language.Translate(36852)),
                    new KeyValuePair<SchedulerViewType, string>(SchedulerViewType.WorkWeek, Language.Translate(36853)),
                    new KeyValuePair<SchedulerViewType, string>(SchedulerViewType.Week, Language.Translate(36854)),
                    new KeyValuePair<SchedulerViewType, string>(SchedulerViewType.Month, Language.Translate(36855)),
                    new KeyValuePair<SchedulerViewType, string>(SchedulerViewType.Timeline, Language.Translate(36856))
                };
            }
        }

        public SchedulerViewType ViewType
        {
            get
            {
                return _schedulerUserSettings.ViewType;
            }
            set
            {
                _schedulerUserSettings.ViewType = value;
            }
        }

        public List<KeyValuePair<SchedulerGroupType, string>> GroupTypes
        {
            get
            {
                var result = new List<KeyValuePair<SchedulerGroupType, string>>
                {
                    new KeyValuePair<SchedulerGroupType, string>(SchedulerGroupType.Resource, Language.Translate(45163)),
                    new KeyValuePair<SchedulerGroupType, string>(SchedulerGroupType.EntityGroup, Language.Translate(45164))
                };
                // The None grouping is offered only outside XDSpa mode, and it is inserted first.
                if (!GlobalVars.XDSpa)
                    result.Insert(0, new KeyValuePair<SchedulerGroupType, string>(SchedulerGroupType.None, Language.Translate(45165)));

                return result;
            }
        }

        public SchedulerGroupType GroupType
        {
            get
            {
                return _schedulerUserSettings.GroupType;
            }
            set
            {
                _schedulerUserSettings.GroupType = value;
                // Both visibility properties read GroupType, so both are announced. The
                // ResourceType setter announces only the one that also reads ResourceType.
                RaisePropertyChanged("GroupTypeResourceSelected");
                RaisePropertyChanged("GroupTypeEntityResourceSelected");
            }
        }

        public Visibility GroupTypeResourceSelected
        {
            get
            {
                if (_schedulerUserSettings.GroupType == SchedulerGroupType.EntityGroup)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public ResourcesTypes ResourceType
        {
            get
            {
                return _schedulerUserSettings.ResourceType;
            }
            set
            {
                _schedulerUserSettings.ResourceType = value;
                RaisePropertyChanged("GroupTypeEntityResourceSelected");
            }
        }

        public Visibility GroupTypeEntityResourceSelected
        {
            get
            {
                // Visible only when the grouping is EntityGroup and ResourceType is All; any other
                // combination collapses it.
                if (_schedulerUserSettings.GroupType != SchedulerGroupType.EntityGroup || _schedulerUserSettings.ResourceType != ResourcesTypes.All)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public List<EntityTypes> EntitiesTypes
        {
            get
            {
                return _entitiesTypes;
            }
        }

        public int EntityType
        {
            get
            {
                return _schedulerUserSettings.EntityType;
            }
            set
            {
                // Writes into the settings copy; -1 selects the entry inserted first in the
                // constructor.
                _schedulerUserSettings.EntityType = value;
                RaisePropertyChanged("GroupTypeEntitiesResourceSelected");
            }
        }

        #endregion

        #region Appointment fields

        public List<KeyValuePair<string, string>> AppointmentFields
        {
            get
            {
                return _viewModel.AppointmentFields;
            }
        }

        public string FieldVisibleInCalendar
        {
            get
            {
                return _schedulerUserSettings.AppointmentPreferences.FieldVisibleInCalendar;
            }
            set
            {
                _schedulerUserSettings.AppointmentPreferences.FieldVisibleInCalendar = value;
            }
        }

        private void AddField(object sender, RoutedEventArgs e)
        {
            // Acts only when the available list is non-empty and has a selection. The item moves
            // to the end of the shown list and becomes that list's selection.
            if (ListBox_AvailableFields.ItemsSource != null && ((IList)ListBox_AvailableFields.ItemsSource).Count > 0 && ListBox_AvailableFields.SelectedItem != null)
            {
                var selectedOption = (KeyValuePair<string, string>)ListBox_AvailableFields.SelectedItem;

                var temporalListAvailableOption = (IList)ListBox_AvailableFields.ItemsSource;

                ((IList)ListBox_FieldsToShow.ItemsSource).Add(selectedOption);
                ListBox_FieldsToShow.SelectedItem = selectedOption;

                temporalListAvailableOption.Remove(selectedOption);
                // The available selection falls back to the first remaining field.
                if (temporalListAvailableOption.Count > 0)
                {
                    ListBox_AvailableFields.SelectedItem = temporalListAvailableOption[0];
                }

                ListBox_AvailableFields.Items.Refresh();
                ListBox_AvailableFields.ScrollIntoView(ListBox_AvailableFields.SelectedItem);

                ListBox_FieldsToShow.Items.Refresh();
                ListBox_FieldsToShow.ScrollIntoView(selectedOption);
            }
        }

        private void RemoveField(object sender, RoutedEventArgs e)
        {
            if (ListBox_FieldsToShow.ItemsSource != null && ((IList)ListBox_FieldsToShow.ItemsSource).Count > 0 && ListBox_FieldsToShow.SelectedItem != null)
            {
                var selectedOption = (KeyValuePair<string, string>)ListBox_FieldsToShow.SelectedItem;

                var temporalListFieldsToShow = (IList)ListBox_FieldsToShow.ItemsSource;

                // At least one field must stay shown, so with a single shown field the click does
                // nothing. A removed field goes to the end of the available list, and the shown
                // selection returns to the first field.
                if (temporalListFieldsToShow.Count > 1)
                {
                    ((IList)ListBox_AvailableFields.ItemsSource).Add(selectedOption);
                    ListBox_AvailableFields.SelectedItem = selectedOption;

                    temporalListFieldsToShow.Remove(selectedOption);
                    ListBox_FieldsToShow.SelectedItem = temporalListFieldsToShow[0];

                    ListBox_FieldsToShow.Items.Refresh();
                    ListBox_FieldsToShow.ScrollIntoView(ListBox_FieldsToShow.SelectedItem);

                    ListBox_AvailableFields.Items.Refresh();
                    ListBox_AvailableFields.ScrollIntoView(selectedOption);
                }
            }
        }

        private void MoveFieldUp(object sender, RoutedEventArgs e)
        {
            if (ListBox_FieldsToShow.ItemsSource != null && ((IList)ListBox_FieldsToShow.ItemsSource).Count > 1 && ListBox_FieldsToShow.SelectedItem != null)
            {
                var selectedOption = (KeyValuePair<string, string>)ListBox_FieldsToShow.SelectedItem;

                var temporalListFieldsToShow = (IList)ListBox_FieldsToShow.ItemsSource;

                int SelectedOptionIndex = temporalListFieldsToShow.IndexOf(selectedOption);

                // The first item cannot move up. Example: an item selected at index 2 is removed
                // and reinserted at index 1, so it trades places with its neighbor.
                if (SelectedOptionIndex > 0)
                {
                    temporalListFieldsToShow.RemoveAt(SelectedOptionIndex);
                    temporalListFieldsToShow.Insert(SelectedOptionIndex - 1, selectedOption);
                    ListBox_FieldsToShow.SelectedItem = selectedOption;

                    ListBox_FieldsToShow.Items.Refresh();
                    ListBox_FieldsToShow.ScrollIntoView(selectedOption);
                }
            }
        }

        private void MoveFieldDown(object sender, RoutedEventArgs e)
        {
            if (ListBox_FieldsToShow.ItemsSource != null && ((IList)ListBox_FieldsToShow.ItemsSource).Count > 1 && ListBox_FieldsToShow.SelectedItem != null)
            {
                var selectedOption = (KeyValuePair<string, string>)ListBox_FieldsToShow.SelectedItem;

                var temporalListFieldsToShow = (IList)ListBox_FieldsToShow.ItemsSource;

                int SelectedOptionIndex = temporalListFieldsToShow.IndexOf(selectedOption);

                // The last item cannot move down; any other item is reinserted one index later.
                if (SelectedOptionIndex + 1 < temporalListFieldsToShow.Count)
                {
                    temporalListFieldsToShow.RemoveAt(SelectedOptionIndex);
                    temporalListFieldsToShow.Insert(SelectedOptionIndex + 1, selectedOption);
                    ListBox_FieldsToShow.SelectedItem = selectedOption;

                    ListBox_FieldsToShow.Items.Refresh();
                    ListBox_FieldsToShow.ScrollIntoView(selectedOption);
                }
            }
        }

        #endregion

        #region Buttons

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Positions are 1-based and follow list order. Example: shown [A, B] and available [C,
            // D] store A=1, B=2, C=-1, D=-2, and LoadData reads these back into the same two
            // lists.
            if (ListBox_FieldsToShow.ItemsSource != null)
            {
                // The cast holds because LoadData assigned a List produced by FindAll.
                var temporalListFieldsToShow = (List<KeyValuePair<string, string>>)ListBox_FieldsToShow.ItemsSource;
                for (int i = 0; i < temporalListFieldsToShow.Count; i++)
                {
                    typeof(AppointmentPreferencesBE).GetProperty(temporalListFieldsToShow[i].Key).SetValue(_schedulerUserSettings.AppointmentPreferences, i + 1, null);
                }
            }
            if (ListBox_AvailableFields.ItemsSource != null)
            {
                var temporalListFieldsToShow = (List<KeyValuePair<string, string>>)ListBox_AvailableFields.ItemsSource;
                for (int i = 0; i < temporalListFieldsToShow.Count; i++)
                {
                    typeof(AppointmentPreferencesBE).GetProperty(temporalListFieldsToShow[i].Key).SetValue(_schedulerUserSettings.AppointmentPreferences, (i + 1) * -1, null);
                }
            }

            // The edited copy replaces the view model's settings, together with the resource-image
            // flag, only here.
            _viewModel.SchedulerUserSettings = _schedulerUserSettings;
            _viewModel.ShowResourceImage = _showSchedulerResourceImage;
            // Setting DialogResult to true gives the caller of ShowDialog the OK result.
            _window.DialogResult = true;
            _window.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _window.DialogResult = false;
            _window.Close();
        }

        #endregion

        /// <summary>
        /// Allow modify fields
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Change fields
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
