/*
 * Code-behind for the task scheduler's frequency step. It turns the month and day checkbox
 * selections into 1-based index lists on the shared view model. For an existing task, it restores
 * the saved selections into the editors when they load. Whether the slide can move forward depends
 * on the scheduling mode (recurrent, weekly or monthly). Each mode asks the slide object's
 * ValidateFieldRequest callback to validate that mode's editors, then reads their validation
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Interaction logic for XDTaskSchedulerFrequencySlide.xaml
    /// </summary>
    public partial class XDTaskSchedulerFrequencySlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// Owns the shared view model and validation callback; every handler below reads or writes
        /// through it.
        /// </summary>
        private XDTaskSchedulerFrequencyObject _obj;

        public XDTaskSchedulerFrequencySlide(XDTaskSchedulerFrequencyObject obj)
        {
            _obj = obj;
            InitializeComponent();

            // Handlers are wired after InitializeComponent because the editors they attach to are
            // created there.
            CheckComboBoxEvents();
        }

        private void CheckComboBoxEvents()
        {
            MonthsCheckComboBox.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(MonthComboBox_EditValueChanged);
            DaysCheckComboBox.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(DaysCheckComboBox_EditValueChanged);

            // Do not fill selected months and days over new task
            if (!_obj.ViewModel.IsNew)
            {
                DaysCheckComboBox.Loaded += GetSelectedDaysInCheckComboBox;
                MonthsCheckComboBox.Loaded += GetSelectedMonthsInCheckComboBox;    
            }
        }

        /// <summary>
        /// Rebuilds SelectedDayIndexes from the editor's selection by finding each selected item's
        /// 1-based position in ItemsSource using Equals. For example, with source A,B,C and
        /// selection C then A, this collects 3 and 1, reverses them to 1,3 and stores them.
        /// Selected items not found in the source are skipped.
        /// </summary>
        private void DaysCheckComboBox_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // The list is cleared before the sender is checked, so a sender that is not a
            // ComboBoxEdit leaves it empty and no validation runs.
            _obj.ViewModel.SelectedDayIndexes.Clear();

            ComboBoxEdit checkComboBoxEditor = sender as ComboBoxEdit;
            if (checkComboBoxEditor != null)
            {
                ObservableCollection<object> selectedItems = checkComboBoxEditor.SelectedItems;
                IEnumerable<object> itemsSource = checkComboBoxEditor.ItemsSource as IEnumerable<object>;

                if (selectedItems != null && itemsSource != null)
                {
                    List<int> indexList = new List<int>();

                    foreach (var item in selectedItems)
                    {
                        int elementIndex = -1;
                        // Counting starts at 1, so stored indexes are 1-based; the load handlers
                        // undo this with index - 1.
                        int iteratorPosition = 1;

                        foreach (var sourceItem in itemsSource)
                        {
                            if (sourceItem.Equals(item))
                            {
                                elementIndex = iteratorPosition;
                                break;
                            }
                            iteratorPosition++;
                        }
                        if (elementIndex != -1)
                        {
                            indexList.Add(elementIndex);
                        }
                    }

                    // Day indexes are stored in reverse of the order they were collected; month
                    // indexes keep their order.
                    indexList.Reverse();

                    foreach (var index in indexList)
                    {
                        _obj.ViewModel.SelectedDayIndexes.Add(index);
                    }
                }

                // Validation is requested for this editor whether or not the source and selection
                // were available.
                Validate(sender, e);
            }
        }

        /// <summary>
        /// Same position search as for days, written to SelectedMonthIndexes without reversing. For
        /// example, selecting the second and then the fifth item stores 2,5.
        /// </summary>
        private void MonthComboBox_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            _obj.ViewModel.SelectedMonthIndexes.Clear();

            ComboBoxEdit checkComboBoxEditor = sender as ComboBoxEdit;
            if (checkComboBoxEditor != null)
            {
                ObservableCollection<object> selectedItems = checkComboBoxEditor.SelectedItems;
                IEnumerable<object> itemsSource = checkComboBoxEditor.ItemsSource as IEnumerable<object>;

                if (selectedItems != null && itemsSource != null)
                {
                    List<int> indexList = new List<int>();

                    foreach (var item in selectedItems)
                    {
                        int elementIndex = -1;
                        int iteratorPosition = 1;

                        foreach (var sourceItem in itemsSource)
                        {
                            if (sourceItem.Equals(item))
                            {
                                elementIndex = iteratorPosition;
                                break;
                            }
                            iteratorPosition++;
                        }
                        if (elementIndex != -1)
                        {
                            indexList.Add(elementIndex);
                        }
                    }

                    foreach (var index in indexList)
                    {
                        _obj.ViewModel.SelectedMonthIndexes.Add(index);
                    }
                }
                Validate(sender, e);
            }
        }

        /// <summary>
        /// Selects in the days editor the items matching the view model's saved days of the month.
        /// Each saved index must be between 1 and the source count, or ElementAt throws, and a null
        /// ItemsSource also makes ElementAt throw.
        /// </summary>
        private void GetSelectedDaysInCheckComboBox(object sender, RoutedEventArgs e)
        {
            ComboBoxEdit checkComboBoxEditor = sender as ComboBoxEdit;
            // The name check keeps this handler from acting on any other editor.
            if (checkComboBoxEditor != null && checkComboBoxEditor.Name == "DaysCheckComboBox")
            {
                IEnumerable<object> itemsSource = checkComboBoxEditor.ItemsSource as IEnumerable<object>;

                foreach (var index in _obj.ViewModel.GetSelectedDaysOfMonth(_obj.ViewModel.TaskScheduler.DaysOfMonth))
                {
                    var item = itemsSource.ElementAt(index - 1);
                    checkComboBoxEditor.SelectedItems.Add(item);
                }
            }
        }
        /// <summary>
        /// Month counterpart of the days loader, with the same 1-based range rule on the returned
        /// indexes.
        /// </summary>
        private void GetSelectedMonthsInCheckComboBox(object sender, RoutedEventArgs e)
        {
            ComboBoxEdit checkComboBoxEditor = sender as ComboBoxEdit;
            if (checkComboBoxEditor != null && checkComboBoxEditor.Name == "MonthsCheckComboBox")
            {
                IEnumerable<object> itemsSource = checkComboBoxEditor.ItemsSource as IEnumerable<object>;
                foreach (var index in _obj.ViewModel.GetSelectedMonthsInCheckComboBox(_obj.ViewModel.TaskScheduler.Months))
                {
                    var item = itemsSource.ElementAt(index - 1);
                    checkComboBoxEditor.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// The setter ignores assignments; the key always comes from the slide object.
        /// </summary>
        public string KeyId
        {
            get
            {
                return _obj.KeyId;
            }
            set
            {
                // do nothing
            }
        }

        public XDTaskSchedulerFrequencyObject Obj
        {
            get
            {
                return _obj;
            }
        }

        public string NextButtonText
        {
            get { return null; }
        }

        /// <summary>
        /// The wizard receives the shared view model itself as this step's result.
        /// </summary>
        public object Result { get { return _obj.ViewModel; } }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        /// <summary>
        /// Each active mode first triggers validation on its editors so HasValidationError reflects
        /// current values. Recurrent checks start date, start time and minutes-to-repeat. Weekly
        /// checks the dates and time and also needs at least one weekday checked. Monthly adds the
        /// months and days editors. The flags are checked independently, so every flag that is set
        /// adds its checks, and when none is set the result is true.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            if (_obj.ViewModel.IsRecurrent)
            {
                Validate(DateInitial, null);
                Validate(StartTime, null);
                Validate(MinToRepeat, null);

                if (DateInitial.HasValidationError
                    || StartTime.HasValidationError
                    || MinToRepeat.HasValidationError)
                {
                    return false;
                }
            }
            if (_obj.ViewModel.IsWeekly)
            {
                Validate(DateInitial, null);
                Validate(StartTime, null);
                Validate(DateFinal, null);

                if (DateInitial.HasValidationError
                    || DateFinal.HasValidationError
                    || StartTime.HasValidationError
                    || !_obj.ViewModel.IsAnyDayOfWeekChecked())
                {
                    return false;
                }
            }
            if (_obj.ViewModel.IsMonthly)
            {
                Validate(DateInitial, null);
                Validate(StartTime, null);
                Validate(DateFinal, null);
                Validate(MonthsCheckComboBox, null);
                Validate(DaysCheckComboBox, null);

                if (DateInitial.HasValidationError
                    || DateFinal.HasValidationError
                    || StartTime.HasValidationError
                    || MonthsCheckComboBox.HasValidationError
                    || DaysCheckComboBox.HasValidationError)
                {
                    return false;
                }
            }

            return true;
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        /// <summary>
        /// Sets the group title and whether the weekly/monthly section shows. The final branch
        /// covers every case that is neither recurrent nor weekly. Notifications are raised
        /// afterwards so the bound title and visibility refresh.
        /// </summary>
        public void SlideLoaded()
        {
            if (_obj.ViewModel.IsRecurrent)
            {
                _obj.IsWeeklyOrMonthly = false;
                _obj.GroupTitle = RalnoRa.Utils.Localization.Language.Translate(46160);
            }
            else if (_obj.ViewModel.IsWeekly)
            {
                _obj.IsWeeklyOrMonthly = true;
                _obj.GroupTitle = RalnoRa.Utils.Localization.Language.Translate(30118);
            }
            else 
            {
                _obj.IsWeeklyOrMonthly = true;
                _obj.GroupTitle = RalnoRa.Utils.Localization.Language.Translate(30116);
            }
            _obj.RaisePropertyChanged("SlideTitle");
            _obj.RaisePropertyChanged("GroupTitle");
            _obj.RaisePropertyChanged("IsWeeklyOrMonthly");
        }

        public void SlideUnLoaded()
        {
        }

        /// <summary>
        /// Forwards to the object's callback; with no handler attached, validation requests are
        /// silently dropped.
        /// </summary>
        private void Validate(object sender, RoutedEventArgs e)
        {
            if (_obj.ValidateFieldRequest != null)
            {
                _obj.ValidateFieldRequest(sender, e);
            }
        }

        /// <summary>
        /// Adapts editor EditValueChanged events to the same validation path.
        /// </summary>
        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }
    }
}
