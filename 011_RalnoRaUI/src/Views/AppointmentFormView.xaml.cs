/*
 * Code-behind for a DevExpress scheduler dialog that edits one appointment. Almost every bindable
 * property reads and writes straight through to the AppointmentManager passed in, so edits land on
 * the manager and not on the Appointment itself. The constructor must set up state in order: it
 * picks the linked-object type before InitializeComponent and restores the linked object after the
 * named controls exist. The appointment can be linked to an Entity or to one of the XDfree01,
 * XDfree02 or XDfree03 tables, and the search and new-customer handlers put the chosen KeyId into
 * uiEntitySearch. Save validates through the view model before ApplyChanges, and GlobalVars.XDSpa
 * switches to larger controls, the virtual keyboard and WinUIMessageBox messages.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Scheduler;
using DevExpress.Xpf.Scheduler.UI;
using DevExpress.XtraScheduler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.UI.Utils.WaitingDialog;
using RalnoRa.UI.Utils;
using System.ComponentModel;
using System.Windows.Input;
using System.Diagnostics;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using DevExpress.Xpf.WindowsUI;
using RalnoRa.UI.Views.CustomControls;
using Key = System.Windows.Input.Key;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica interna para AppointmentFormView.xaml
    /// </summary>
    public partial class AppointmentFormView : AppointmentFormViewBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Type of object the appointment is linked to: typeof(Entity) or one of the XDfree table
        /// types. SelectedEntityKeyId reads it to decide which list to search, FindEntity reads it
        /// to decide which list to open, and SelectedEntityType exposes it to the form.
        /// </summary>
        private Type _selectedEntityType;
        /// <summary>
        /// Order matters here. The title and the entity type are set before InitializeComponent so
        /// that bindings created there read the chosen type. SetEntity runs afterwards because it
        /// touches NewEntityButton and SelectedEntityName, which exist only once the XAML is
        /// loaded.
        /// </summary>
        public AppointmentFormView(Window window, SchedulerViewModel viewModel, AppointmentManager manager, Appointment appointment)
            : base(window, viewModel, manager, appointment)
        {
            SetWindowTitle();
            LoadEntity();
            InitializeComponent();
            SetEntity();
            // The intervention edit button is shown only when the view model maps this
            // appointment's Id to a non-empty intervention Guid.
            if(IsIntervention)
            {
                Edit_Intervention_bt.Visibility = Visibility.Visible;
            }

            if (GlobalVars.XDSpa)
            {
                EnlargeControls();
            }
            // Focus and the recurrence editor need a loaded window, so that work waits for the
            // Loaded event.
            Loaded += WindowLoaded;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // A brand-new recurring pattern, not a single occurrence of one, opens the recurrence
            // editor straight away so the user defines the pattern first.
            if (AppointmentManager.IsNewAppointment && Appointment.IsRecurring && !Appointment.IsOccurrence)
            {
                AppointmentManager.Control.ShowRecurrenceForm(this, false);
            }
            if (GlobalVars.XDSpa)
            {
                SwitchWindow.ToThis(Process.GetCurrentProcess().MainWindowHandle);
            }
            // Both the logical focus inside Container and the keyboard focus are set, so typing
            // starts in the title box.
            FocusManager.SetFocusedElement(Container, AppointmentTitle);
            Keyboard.Focus(AppointmentTitle);
        }

        /// <summary>
        /// Uses the type stored on the manager unless that is null or points to an XDfree table
        /// whose list the view model has not loaded; then it uses the runtime type of the manager's
        /// Entity. &amp;&amp; binds tighter than ||, so each type is paired with its own list.
        /// Example: EntityType is XDfree02 and ViewModel.XDfree02s is null, so the type becomes
        /// AppointmentManager.Entity.GetType().
        /// </summary>
        private void LoadEntity()
        {
            _selectedEntityType = AppointmentManager.EntityType;
            if (_selectedEntityType == null || (_selectedEntityType == typeof(XDfree01) && ViewModel.XDfree01s == null || (_selectedEntityType == typeof(XDfree02) && ViewModel.XDfree02s == null || _selectedEntityType == typeof(XDfree03) && ViewModel.XDfree03s == null)))
            {
                _selectedEntityType = AppointmentManager.Entity.GetType();
            }
        }

        /// <summary>
        /// Assigning the manager's key through the SelectedEntityKeyId setter looks the object up
        /// in the list for the current type, links it and fills the name label. The button for
        /// creating a new record is shown only when the type is Entity.
        /// </summary>
        private void SetEntity()
        {
            SelectedEntityKeyId = AppointmentManager.EntityKeyId;
            if (_selectedEntityType == typeof(Entity))
            {
                NewEntityButton.Visibility = Visibility.Visible;
            }
            else
            {
                NewEntityButton.Visibility = Visibility.Collapsed;
            }
        }

        #region Form

        public bool XdSpa => GlobalVars.XDSpa;
        public bool CanDelete => !AppointmentManager.IsNewAppointment;
        /// <summary>
        /// False for a single occurrence and for a saved appointment linked to an intervention. An
        /// appointment whose Id is still null may always open the form, unless it is an occurrence.
        /// </summary>
        public bool CanOpenRecurrenceForm => !Appointment.IsOccurrence && (Appointment.Id == null || ViewModel.IsIntervention(Appointment.Id) == Guid.Empty);

        /// <summary>
        /// This and the following pass-through setters raise no PropertyChanged themselves, which
        /// is why Edit_Intervention_bt_click raises each name by hand after changing them.
        /// </summary>
        public string Subject
        {
            get => AppointmentManager.Subject;
            set => AppointmentManager.Subject = value;
        }

        public string Location
        {
            get => AppointmentManager.Location;
            set => AppointmentManager.Location = value;
        }

        /// <summary>
        /// StartDate and StartTime share AppointmentManager.Start. The date setter keeps the
        /// current hour and minute, and seconds are always reset to 0. Example: Start is at 09:15
        /// and a day D is picked, so Start becomes day D at 09:15:00. If the DateTime constructor
        /// throws, Start keeps its previous value.
        /// </summary>
        public DateTime StartDate
        {
            get => AppointmentManager.Start;
            set
            {
                try
                {
                    AppointmentManager.Start = new DateTime(value.Year, value.Month, value.Day, AppointmentManager.Start.Hour, AppointmentManager.Start.Minute, 0);
                }
                catch { }
            }
        }

        /// <summary>
        /// Keeps the day of the current Start and takes only hour and minute from the value.
        /// Example: Start is day D at 09:15 and 14:30 is chosen, so Start becomes day D at
        /// 14:30:00.
        /// </summary>
        public DateTime StartTime
        {
            get => AppointmentManager.Start;
            set
            {
                try
                {
                    AppointmentManager.Start = new DateTime(AppointmentManager.Start.Year, AppointmentManager.Start.Month, AppointmentManager.Start.Day, value.Hour, value.Minute, 0);
                }
                catch { }

            }
        }

        /// <summary>
        /// Same split as StartDate, applied to AppointmentManager.End: the new day keeps End's
        /// current hour and minute.
        /// </summary>
        public DateTime EndDate
        {
            get => AppointmentManager.End;
            set
            {
                try
                {
                    AppointmentManager.End = new DateTime(value.Year, value.Month, value.Day, AppointmentManager.End.Hour, AppointmentManager.End.Minute, 0);

                }
                catch { }

            }
        }

        /// <summary>
        /// Takes hour and minute from the value and keeps End's current day. A failing construction
        /// leaves End unchanged.
        /// </summary>
        public DateTime EndTime
        {
            get => AppointmentManager.End;
            set
            {
                try
                {
                    AppointmentManager.End = new DateTime(AppointmentManager.End.Year, AppointmentManager.End.Month, AppointmentManager.End.Day, value.Hour, value.Minute, 0);

                }
                catch { }

            }
        }

        public bool AllDay
        {
            get => AppointmentManager.AllDay;
            set => AppointmentManager.AllDay = value;
        }

        /// <summary>
        /// Localized caption for the Entity option. The text differs when GlobalVars.XDSpa is set.
        /// </summary>
        public string EntityLabel
        {
            get
            {
                return GlobalVars.XDSpa ? RalnoRa.Utils.Localization.Language.Translate(33381) : RalnoRa.Utils.Localization.Language.Translate(33382);
            }
        }

        /// <summary>
        /// True when any of the three XDfree lists is loaded. The getter has a side effect: with no
        /// list loaded it forces SelectedEntityType to Entity, which clears any link of another
        /// type.
        /// </summary>
        public bool HasFreeTables
        {
            get
            {
                if (ViewModel.XDfree01s != null || ViewModel.XDfree02s != null || ViewModel.XDfree03s != null)
                {
                    return true;
                }
                else
                {
                    SelectedEntityType = typeof(Entity);
                    return false;
                }
            }

        }

        /// <summary>
        /// Rebuilt on every read. Entity is always the first entry, followed by each loaded XDfree
        /// table labelled with its configured name plus a colon. Keys are types, so each type
        /// appears once.
        /// </summary>
        public Dictionary<Type, string> EntityTypes
        {
            get
            {
                var entitiesDictionary = new Dictionary<Type, string> { { typeof(Entity), this.EntityLabel } };
                if (ViewModel.XDfree01s != null)
                {
                    entitiesDictionary.Add(typeof(XDfree01), GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable1 + ":");
                }
                if (ViewModel.XDfree02s != null)
                {
                    entitiesDictionary.Add(typeof(XDfree02), GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable2 + ":");
                }
                if (ViewModel.XDfree03s != null)
                {
                    entitiesDictionary.Add(typeof(XDfree03), GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable3 + ":");
                }
                return entitiesDictionary;
            }
        }

        /// <summary>
        /// Changing the type clears the search editor, both manager links and the name label, so no
        /// link of the previous type survives. Assigning the same type does nothing.
        /// </summary>
        public Type SelectedEntityType
        {
            get => _selectedEntityType;
            set
            {
                if (_selectedEntityType != value)
                {
                    _selectedEntityType = value;
                    uiEntitySearch.EditValue = null;
                    this.Entity = null;
                    this.XDfree = null;
                    SelectedEntityName.Content = null;
                    if (Debugger.IsAttached)
                    {
                        if (_selectedEntityType == typeof(Entity))
                        {
                            NewEntityButton.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            NewEntityButton.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns the KeyId of the linked object for the current type; for Entity an
        /// empty KeyId becomes null. Any type that is neither Entity nor an XDfreeBE subclass
        /// yields null.
        /// </summary>
        public object SelectedEntityKeyId
        {

            get
            {
                if (_selectedEntityType == typeof(Entity))
                {
                    return !string.IsNullOrEmpty(((Entity)Entity).KeyId) ? ((Entity)Entity).KeyId : null;
                }
                else if (_selectedEntityType.IsSubclassOf(typeof(XDfreeBE)))
                {
                    return (XDfree != null) ? XDfree.KeyId : null;
                }
                return null;
            }
            set
            {
                // A non-null value is compared as a string against KeyId in the list for the
                // current type. No match sets the link to null and clears the label; a match
                // without a name also leaves the label empty.
                if (value != null)
                {
                    string strKeyId = value.ToString();
                    if (_selectedEntityType == typeof(Entity))
                    {
                        Entity entity = ViewModel.Entities.FirstOrDefault(x => x.KeyId == strKeyId);
                        this.Entity = entity;
                        if (entity != null && !string.IsNullOrEmpty(entity.Name))
                        {
                            SelectedEntityName.Content = entity.Name;
                        }
                        else
                        {
                            SelectedEntityName.Content = null;
                        }
                    }
                    else if (_selectedEntityType.InheritsFrom(typeof(XDfreeBE)))
                    {
                        // If the selected XDfree table's list is not loaded, xdfree stays null, so
                        // the link is cleared rather than kept.
                        XDfreeBE xdfree = null;
                        if (_selectedEntityType == typeof(XDfree01) && ViewModel.XDfree01s != null)
                        {
                            xdfree = ViewModel.XDfree01s.FirstOrDefault(x => x.KeyId == strKeyId);
                        }
                        else if (_selectedEntityType == typeof(XDfree02) && ViewModel.XDfree02s != null)
                        {
                            xdfree = ViewModel.XDfree02s.FirstOrDefault(x => x.KeyId == strKeyId);
                        }
                        else if (_selectedEntityType == typeof(XDfree03) && ViewModel.XDfree03s != null)
                        {
                            xdfree = ViewModel.XDfree03s.FirstOrDefault(x => x.KeyId == strKeyId);
                        }

                        this.XDfree = xdfree;
                        if (xdfree != null && !string.IsNullOrEmpty(xdfree.Name))
                        {
                            SelectedEntityName.Content = xdfree.Name;
                        }
                        else
                        {
                            SelectedEntityName.Content = null;
                        }
                    }
                }
                else
                {
                    this.Entity = null;
                    this.XDfree = null;
                    SelectedEntityName.Content = null;
                }
            }
        }
        /// <summary>
        /// Entity and XDfree are separate slots on the manager; SelectedEntityType decides which
        /// one the form fills and reads.
        /// </summary>
        public Entity Entity
        {
            get => AppointmentManager.Entity;
            set => AppointmentManager.Entity = value;
        }
        public XDfreeBE XDfree
        {
            get => AppointmentManager.XDfree;
            set => AppointmentManager.XDfree = value;
        }
        /// <summary>
        /// Exposes the manager's own list. FindResources and Edit_Intervention_bt_click change it
        /// in place and then raise ResourceIds so bindings read it again.
        /// </summary>
        public IList ResourceIds
        {
            get => AppointmentManager.AppointmentResourceIds;
            set => AppointmentManager.AppointmentResourceIds = value;
        }

        public AppointmentLabel Label
        {
            get => AppointmentManager.Label;
            set => AppointmentManager.Label = value;
        }

        public AppointmentStatus Status
        {
            get => AppointmentManager.Status;
            set => AppointmentManager.Status = value;
        }

        public IList Reminders => AppointmentManager.ReminderSpans;

        public string Reminder
        {
            get => AppointmentManager.ReminderSpan;
            set => AppointmentManager.ReminderSpan = value;
        }

        public string Description
        {
            get => AppointmentManager.Description;
            set => AppointmentManager.Description = value;        
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The only place PropertyChanged fires; callers pass the property name as a literal
        /// string, so a renamed property needs its string changed too.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// The view model maps the appointment Id to an intervention Guid; Guid.Empty means the
        /// appointment has no intervention.
        /// </summary>
        public bool IsIntervention
        {
            get
            {
                return ViewModel.IsIntervention(Appointment.Id) == Guid.Empty ? false : true;
            }
        }

        #endregion
        #region EnlargeControls
        /// <summary>
        /// Sets the form font size to 15, which inheriting child elements pick up. The all-day
        /// check box, which the font size does not enlarge, is scaled by 1.3 on both axes through
        /// LayoutTransform, so surrounding layout makes room for it.
        /// </summary>
        private void EnlargeControls()
        {
            this.FontSize = 15;
            CheckBoxAllDay.LayoutTransform = new ScaleTransform(1.3, 1.3);
        }

        #endregion
        /// <summary>
        /// Builds the title from a localized prefix plus the subject, with a localized placeholder
        /// used when the subject is empty. A new appointment, recurring or not, gets the prefix
        /// alone; the recurring case returns early to skip the subject. Existing appointments get a
        /// prefix that depends on whether they are an occurrence, a recurring pattern or a plain
        /// appointment.
        /// </summary>
        private void SetWindowTitle()
        {
            string subject;
            if (string.IsNullOrEmpty(Appointment.Subject))
            {
                subject = RalnoRa.Utils.Localization.Language.Translate(33402); 
            }
            else
            {
                subject = Appointment.Subject;
            }
            if (Appointment.IsRecurring)
            {
                if (AppointmentManager.IsNewAppointment)
                {
                    Container.Title = RalnoRa.Utils.Localization.Language.Translate(33413);
                    return;
                }
                else if (Appointment.IsOccurrence)
                {
                    Container.Title = RalnoRa.Utils.Localization.Language.Translate(33414);
                }
                else
                {
                    Container.Title = RalnoRa.Utils.Localization.Language.Translate(33415);
                }
                Container.Title += subject;
            }
            else
            {
                if (AppointmentManager.IsNewAppointment)
                {
                    Container.Title = RalnoRa.Utils.Localization.Language.Translate(33403);
                }
                else
                {
                    Container.Title = RalnoRa.Utils.Localization.Language.Translate(33416) + subject;
                }
            }
        }

        #region Events
        /// <summary>
        /// Cancelling from inside PopupOpening could run while the popup is still opening, so the
        /// call is queued on the Dispatcher and runs once the current work is done.
        /// </summary>
        private void ComboResources_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Combo_Resources.CancelPopup();
            }));
        }

        /// <summary>
        /// Enter acts like Tab. Focus moves forward and keeps moving while it lands on a TextBox
        /// that is disabled, read-only or not visible. The loop ends on the first element that is
        /// not such a TextBox.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                do
                {
                    MoveFocusNextControl();

                } while (Keyboard.FocusedElement is TextBox t && (!t.IsEnabled || t.IsReadOnly || t.Visibility != Visibility.Visible));


                // Marking the key handled stops Enter from routing on to other handlers after
                // focus has moved.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves from whatever element has keyboard focus to the next one in tab order; nothing
        /// happens if focus is not on a UIElement.
        /// </summary>
        private void MoveFocusNextControl()
        {
            if (Keyboard.FocusedElement is UIElement currentTextBox)
                currentTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Picks the list, caption and icon for the current type. For any other type, or when the
        /// chosen list is not loaded, entities stays null and no dialog opens.
        /// </summary>
        private void FindEntity(object sender, RoutedEventArgs e)
        {
            IList entities = null;
            string caption = string.Empty;
            string imgCode = string.Empty;

            if (_selectedEntityType == typeof(Entity))
            {
                entities = ViewModel.Entities;
                caption = GlobalVars.XDSpa ? RalnoRa.Utils.Localization.Language.Translate(33417) : RalnoRa.Utils.Localization.Language.Translate(33418);
                imgCode = "customer";
            }
            else if (_selectedEntityType == typeof(XDfree01))
            {
                entities = ViewModel.XDfree01s;
                caption = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable1;
                imgCode = "xdfree";
            }
            else if (_selectedEntityType == typeof(XDfree02))
            {
                entities = ViewModel.XDfree02s;
                caption = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable2;
                imgCode = "xdfree";
            }
            else if (_selectedEntityType == typeof(XDfree03))
            {
                entities = ViewModel.XDfree03s;
                caption = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable3;
                imgCode = "xdfree";
            }

            if (entities != null)
            {
                FindObjectEventArgs args = new FindObjectEventArgs(entities, GlobalVars.XDSpa);
                var findCustomerDialog = new ToolWindow { Title = caption };
                findCustomerDialog.SetIcon(imgCode);
                findCustomerDialog.SetContent(new FindObject(findCustomerDialog, args));
                // The dialog is modal; the selection is read from args.Obj only when it returns
                // true with a non-null object.
                var result = findCustomerDialog.ShowDialog();


                if (result == true && args.Obj != null)
                {
                    if (_selectedEntityType == typeof(Entity))
                    {
                        // Only the KeyId is put into the search editor, and focus then moves past
                        // it to the next control.
                        uiEntitySearch.EditValue = ((Entity)args.Obj).KeyId;


                        MoveFocusNextControl();


                    }
                    else if (_selectedEntityType.InheritsFrom(typeof(XDfreeBE)))
                    {
                        uiEntitySearch.EditValue = ((XDfreeBE)args.Obj).KeyId;


                        MoveFocusNextControl();
                    }
                }

            }
        }
        /// <summary>
        /// Adds a resource to the appointment, chosen from the scheduler's resources in the search window (the
        /// resources' dropdown stays closed).
        /// </summary>
        private void FindResources(object sender, RoutedEventArgs e)
        {
            // The search runs over a copied list of all scheduler resources. A resource whose Id
            // is already on the appointment is not added again, so each Id appears once.
            FindObjectEventArgs args = new FindObjectEventArgs(ViewModel.ResourceData.ToList(), GlobalVars.XDSpa);
            var findResourceDialog = new ToolWindow { Title = RalnoRa.Utils.Localization.Language.Translate(33391) };
            findResourceDialog.SetIcon("appointments");
            findResourceDialog.SetContent(new FindObject(findResourceDialog, args));
            if (findResourceDialog.ShowDialog() == true && args.Obj is SchedulerResourceBE resource && !AppointmentManager.AppointmentResourceIds.Contains(resource.Id))
            {
                AppointmentManager.AppointmentResourceIds.Add(resource.Id);
                RaisePropertyChanged("ResourceIds");
            }
        }

        /// <summary>
        /// Opens the customer form in a manually sized tool window, with the virtual keyboard when
        /// GlobalVars.XDSpa is set. Any waiting dialog is closed before the modal window is shown.
        /// </summary>
        private void NewEntity(object sender, RoutedEventArgs e)
        {
            var toolWindow = new ToolWindow
            {
                Title = RalnoRa.Utils.Localization.Language.Translate(45134),
                SizeToContent = SizeToContent.Manual
            };
            toolWindow.SetIcon("customer");
            var customerView = new CustomerView(toolWindow, this.ViewModel);
            toolWindow.SetContent(customerView);
            if (GlobalVars.XDSpa)
            {
                VirtualKeyboard.Open();
            }
            Utils.WaitingDialog.WaitingDialogTask.Close();

            var result = toolWindow.ShowDialog();

            // On success the customer list is reloaded before the new KeyId is put into the search
            // editor, and focus then moves to the next control.
            if (result == true)
            {
                ViewModel.LoadCustomers(false);
                uiEntitySearch.EditValue = customerView.KeyId;
                MoveFocusNextControl();
            }
        }

        private void Recurrence_button_Click(object sender, RoutedEventArgs e)
        {
            AppointmentManager.Control.ShowRecurrenceForm(this, false);
        }

        private void Keyboard_button_Click(object sender, MouseButtonEventArgs e)
        {
            VirtualKeyboard.Open();
        }

        private void Save_button_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Validation uses a temporary AppointmentBE carrying only subject, location, start
                // and end. It returns one message per invalid field, and these are joined with
                // newlines for display.
                List<string> invalidFields = ViewModel.VerifyAppointment(new AppointmentBE { Subject = AppointmentManager.Subject, Location = AppointmentManager.Location, StartTime = AppointmentManager.Start, EndTime = AppointmentManager.End });
                // With any invalid field the message is shown and the dialog stays open, so
                // nothing is applied.
                if (invalidFields != null && invalidFields.Count > 0)
                {
                    string result = string.Join("\n", invalidFields);
                    if (GlobalVars.XDSpa)
                    {
                        WinUIMessageBox.Show(
                            owner: Container.Owner,
                            messageBoxText: RalnoRa.Utils.Localization.Language.Translate(37083) + "\n" + result,
                            caption: RalnoRa.Utils.Localization.Language.Translate(33420),
                            button: System.Windows.MessageBoxButton.OK,
                            icon: System.Windows.MessageBoxImage.Exclamation);
                    }
                    else
                    { 
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(33420), RalnoRa.Utils.Localization.Language.Translate(37083) + "\n" + result);
                    }
                }
                else
                {
                    VirtualKeyboard.Close();
                    // Changes are applied only after validation passes; DialogResult true then
                    // tells the caller the appointment was saved.
                    AppointmentManager.ApplyChanges();
                    Container.DialogResult = true;
                    Container.Close();
                }
                // Focus returns to the main window on both paths, whether or not the dialog
                // closed.
                Application.Current.MainWindow.Focus();
            }
            catch (Exception e1)
            {
                Log.Write(e1);
                if (GlobalVars.XDSpa)
                {
                    WinUIMessageBox.Show(
                        owner: Container.Owner,
                        messageBoxText: RalnoRa.Utils.Localization.Language.Translate(2060) + "\n" + e1.Message,
                        caption: RalnoRa.Utils.Localization.Language.Translate(33420),
                        button: System.Windows.MessageBoxButton.OK,
                        icon: System.Windows.MessageBoxImage.Exclamation);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(33420), RalnoRa.Utils.Localization.Language.Translate(2060) + "\n" + e1.Message);
                }
            }
        }
        /// <summary>
        /// Deletes through the manager, drops any cached intervention and closes with DialogResult
        /// true, the same result as a save.
        /// </summary>
        private void Delete_button_Click(object sender, RoutedEventArgs e)
        {
            VirtualKeyboard.Close();
            AppointmentManager.DeleteAppointment();
            ViewModel.Intervention = null;
            Container.DialogResult = true;
            Container.Close();
        }

        /// <summary>
        /// Clears the cached intervention so a later edit loads it fresh, then closes with
        /// DialogResult false. No changes are applied.
        /// </summary>
        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            VirtualKeyboard.Close();
            ViewModel.Intervention = null;
            Container.DialogResult = false;
            Container.Close();
            Application.Current.MainWindow.Focus();
        }

        /// <summary>
        /// Runs only when GlobalVars.XDSpa is not set. It uses the intervention cached on the view
        /// model if there is one, otherwise loads it by Guid through InterventionProvider, then
        /// hands it to the view model's edit request.
        /// </summary>
        private void Edit_Intervention_bt_click(object sender, RoutedEventArgs e)
        {
            if (!GlobalVars.XDSpa)
            {
                try
                {
                    Guid interventionId = ViewModel.IsIntervention(Appointment.Id);
                    if (interventionId != Guid.Empty)
                    {
                        InterventionProvider provider = new InterventionProvider();
                        Intervention intervention = null;
                        if (ViewModel.Intervention == null)
                        { 
                            intervention = provider.Get(interventionId);
                        }
                        else
                        {
                            intervention = ViewModel.Intervention;
                        }
                        InterventionEditEventArgs args = ViewModel.RaiseInterventionEditRequest(intervention);
                        if (args != null && args.Intervention != null)
                        {
                            // The form is refilled only when the edit reports changes; otherwise
                            // the appointment stays as it was.
                            if (args.HasChanges)
                            {
                                this.Subject = string.Format(RalnoRa.Utils.Localization.Language.Translate(45136) + ": {0} ({1}) ",
                                    args.Intervention.Id.ToString(),
                                    args.Intervention.Type);

                                this.Description = string.Format("{0}\n\n{1}", args.Intervention.Description, args.Intervention.Problem);

                                // Each time is set before its date. Each setter keeps the other
                                // half from the current value, so after both calls Start holds
                                // OpeningTime's day, hour and minute, and End holds
                                // EstimatedConclusion's.
                                this.StartTime = args.Intervention.OpeningTime;
                                this.StartDate = args.Intervention.OpeningTime;
                                this.EndTime = args.Intervention.EstimatedConclusion;
                                this.EndDate = args.Intervention.EstimatedConclusion;

                                // The linked entity is looked up by the intervention's EntityKeyId
                                // in the global entity dictionary.
                                Entity entity = GlobalVars.GlobalDictionaryEntities[args.Intervention.EntityKeyId];
                                this.Entity = entity;

                                // If the intervention's user is a scheduler resource present in
                                // the global list, that resource's Id is added to the appointment.
                                // Otherwise every resource is removed and the combo shows a
                                // localized placeholder.
                                if(args.Intervention.User.IsSchedulerResource &&
                                    GlobalVars.GlobalListSchedulerResources.Any(x=>x.KeyId == args.Intervention.User.SchedulerResource))
                                {
                                    Combo_Resources.EditValue = args.Intervention.User.Id.ToString() + "(" + args.Intervention.User.Name + ")";
                                    var schedulerRes = GlobalVars.GlobalListSchedulerResources.FirstOrDefault(x => x.KeyId == args.Intervention.User.SchedulerResource);

                                    AppointmentManager.AppointmentResourceIds.Add(schedulerRes.Id);
                                }
                                else
                                {
                                    AppointmentManager.AppointmentResourceIds.Clear();
                                    Combo_Resources.EditValue = "("+RalnoRa.Utils.Localization.Language.Translate(45140) + ")" ;
                                }

                                // The pass-through setters raise no notifications, so every
                                // property changed above is announced here for the bindings to
                                // refresh.
                                RaisePropertyChanged("Subject");
                                RaisePropertyChanged("Description");
                                RaisePropertyChanged("StartTime");
                                RaisePropertyChanged("StartDate");
                                RaisePropertyChanged("EndTime");
                                RaisePropertyChanged("EndDate");
                                RaisePropertyChanged("Entity");
                                RaisePropertyChanged("ResourceIds");
                                // The edited intervention is cached on the view model, so opening
                                // the edit again reuses it instead of reloading it.
                                this.ViewModel.Intervention = args.Intervention;
                            }
                            
                        }
                    }                   
                }
                catch (Exception)
                { 
                }
            }
        }




        #endregion
    }
}
