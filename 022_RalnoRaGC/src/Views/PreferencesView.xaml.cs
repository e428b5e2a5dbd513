/*
 * Loads the current user's Preferences into a view model, lets the user edit them in this dialog,
 * and on OK turns the view model's string and int choices back into the Preferences entity, saves
 * it and notifies subscribers. From construction until Closed the window is a provider registered
 * with SubscriberManager, pushing Preferences updates to subscribers that ask for that type.
 * LoadSettings keeps a clone of what was loaded so SaveSettings can detect a LockViewPanels change
 * and raise a refresh request. A second class wraps a generic dialog for picking print layout
 * options and writes the choice back into the request's event args.
 */
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Configuration;
using DevExpress.Xpf.Core;
using RalnoRa.Utils;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.GC.Views {
    public partial class PreferencesView : DXWindow, IProvider {
        /// <summary>
        /// Serves as DataContext; holds the UI-bound choices (dashboard string, welcome choice and
        /// path) alongside the Preferences entity that actually gets saved.
        /// </summary>
        PreferencesViewModel _viewModel = new PreferencesViewModel();
        /// <summary>
        /// Every path through LoadSettings sets this clone; SaveSettings reads its LockViewPanels
        /// as the load-time baseline.
        /// </summary>
        RalnoRa.Entities.Preferences _oldPreferences;

        /// <summary>
        /// A new GUID per window instance, so each opened dialog is a distinct provider.
        /// </summary>
        private String _providerKey = Guid.NewGuid().ToString();
        public String ProviderKey { get { return _providerKey; } }

        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        public IList<ISubscriber> Subscribers {
            get { return _subscribers; }
            // The setter requires a List<ISubscriber>; any other IList implementation makes the
            // cast throw InvalidCastException.
            set { _subscribers = (List<ISubscriber>)value; }
        }

        /// <summary>
        /// Preferences is the only type this window advertises as provided.
        /// </summary>
        private List<Type> _providingTypes = new List<Type>() { typeof(Preferences) };
        public IEnumerable<Type> ProvidingTypes { get { return _providingTypes; } }

        public PreferencesView() {
            // The DXToolWindow instance is not kept; it is created with this window and the gear
            // icon style before the XAML is initialized.
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", IconPathType = UriKind.Absolute });
            InitializeComponent();
            DataContext = _viewModel;
            // LoadSettings must run before SaveSettings can be used, since SaveSettings reads
            // _oldPreferences.
            LoadSettings();
            Closed += PreferencesView_Closed;
            VerifySpyPlugin();
            // Paired with the Detach in the Closed handler.
            SubscriberManager.Attach(this);
            // Visibility.Hidden hides these three options but keeps their layout space.
            if(SolroMex.IsActiveProtectionExpired) {
                uiLockViewPanels.Visibility = Visibility.Hidden;
                uiKeepFilterTextOnLists.Visibility = Visibility.Hidden;
                uiKeepFilterTextOnQuicksearch.Visibility = Visibility.Hidden;
            }
        }

        private void PreferencesView_Closed(object sender, EventArgs e) {
            // Unhooking the handler and detaching means a closed window no longer receives or
            // sends notifications.
            Closed -= PreferencesView_Closed;
            SubscriberManager.Detach(this);
        }

        /// <summary>
        /// A missing "Spy Enable" key or a value Convert.ToBoolean cannot parse leaves spy off. The
        /// "plugins" path is relative, so it resolves against the process's current directory.
        /// </summary>
        private void VerifySpyPlugin() {
            System.Configuration.Configuration appconfig = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Boolean spyActive = false;
            try {
                if(appconfig.AppSettings.Settings.AllKeys.Contains("Spy Enable")) {
                    spyActive = Convert.ToBoolean(appconfig.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch {
                spyActive = false;
            }
            if(spyActive) {
                string pluginsFolderPath = "plugins";
                if(File.Exists(pluginsFolderPath + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll")) {
                    // The main window's DataContext is cast to MainWindowViewModel on every
                    // right-click.
                    this.MouseRightButtonDown +=
                        (a, b) => ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                }
            }
        }

        /// <summary>
        /// Returns false without saving when a custom welcome file has an empty path, or when any
        /// save step throws; otherwise true.
        /// </summary>
        public Boolean SaveSettings() {
            Guid dashboardDesignOID = Guid.Empty;
            // The two enum names map directly; any other string counts as a dynamic dashboard only
            // if it parses to a non-empty GUID. Otherwise, for example "abc" or an all-zero GUID,
            // Preferences.DashboardOption is left as it was.
            if(_viewModel.DashboardOption == RalnoRa.Utils.DashboardOption.DashboardStandard.ToString()) _viewModel.Preferences.DashboardOption = RalnoRa.Utils.DashboardOption.DashboardStandard;
            else if(_viewModel.DashboardOption == RalnoRa.Utils.DashboardOption.DashboardXtraGridsOnly.ToString()) _viewModel.Preferences.DashboardOption = RalnoRa.Utils.DashboardOption.DashboardXtraGridsOnly;
            else if(Guid.TryParse(_viewModel.DashboardOption, out dashboardDesignOID) && dashboardDesignOID != Guid.Empty) {
                _viewModel.Preferences.DashboardOption = RalnoRa.Utils.DashboardOption.DynamicDashboard;
                _viewModel.Preferences.DefaultDynamicDashboard = dashboardDesignOID;
            }
            // WelcomePanel stores "true", "false" or the custom path or URL itself; LoadSettings
            // decodes the same three forms.
            if(_viewModel.WelcomeChoice==(int)WelcomeChoice.Visible) _viewModel.Preferences.WelcomePanel = "true";
            else if(_viewModel.WelcomeChoice == (int)WelcomeChoice.Hide) _viewModel.Preferences.WelcomePanel = "false";
            else if(_viewModel.WelcomeChoice == (int)WelcomeChoice.CustomFile) {
                // Returning false keeps the dialog open, because ButtonOk_Click sets DialogResult
                // only on success.
                if(String.IsNullOrEmpty(_viewModel.WelcomeHtmlPath)) {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32275), RalnoRa.Utils.Localization.Language.Translate(38515));
                    return false;
                }
                else _viewModel.Preferences.WelcomePanel = _viewModel.WelcomeHtmlPath;
            }

            try {
                // Steps run in order and an exception in any of them shows the message and returns
                // false; steps already completed are not undone.
                RalnoRa.Framework.ConfigHelper.Save(_viewModel.Preferences, SecondaryIdMode.User);
                RalnoRa.Utils.ViewHelper.LoadCacheInfo(true);
                Notify(typeof(Preferences), _viewModel.Preferences, NotifyingAction.Update);
                SystemSettings.CurrentUser.Preferences.LockViewPanels = _viewModel.Preferences.LockViewPanels;
                // The refresh request fires only when LockViewPanels differs from the load-time
                // value, and does nothing when the event has no handlers.
                if(_viewModel.Preferences.LockViewPanels != _oldPreferences.LockViewPanels)
                    RalnoRa.GC.Core.ViewModel.MainWindowViewModel.UpdateLockViewPanelsInLoadedViewsRequest?.Invoke(null, null);
            }
            catch(Exception ex) {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32275), RalnoRa.Utils.Localization.Language.Translate(34062) + ex.Message);
                return false;
            }

            return true;
        }

        public void LoadSettings() {
            try {
                // A null result falls to the defaults in the else branch.
                var p = RalnoRa.Framework.ConfigHelper.Load<Preferences>(SecondaryIdMode.User, false);

                if(p != null) {
                    // "true" leaves WelcomeChoice at the view model's current value. A null
                    // WelcomePanel reaches StartsWith and throws, which the catch turns into
                    // defaults.
                    if(p.WelcomePanel == "false")
                        _viewModel.WelcomeChoice = (int)WelcomeChoice.Hide;
                    else if(p.WelcomePanel != "true") {
                        _viewModel.WelcomeChoice = (int)WelcomeChoice.CustomFile;
                        if(p.WelcomePanel.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                            _viewModel.WelcomeHtmlType = (int)WelcomeHtmlType.WebPath;
                        else
                            _viewModel.WelcomeHtmlType = (int)WelcomeHtmlType.LocalPath;
                        _viewModel.WelcomeHtmlPath = p.WelcomePanel;
                    }
                    _viewModel.Preferences = p;
                    _viewModel.Preferences.DashboardOption = p.DashboardOption;
                    _viewModel.Preferences.DefaultDynamicDashboard = p.DefaultDynamicDashboard;

                    // The clone is taken before the edit-mode colour default is filled in, so the
                    // baseline keeps the stored value.
                    _oldPreferences = _viewModel.Preferences.Clone();
                    if(String.IsNullOrEmpty(_viewModel.Preferences.EditModeColorBackground))
                        _viewModel.Preferences.EditModeColorBackground = "#FFD1BC36";
                }
                else {
                    _viewModel.Preferences = new Preferences() { CanColapseMenu = false, ShowDocumentsByNature = false, ShowWebHyperLink = true, ShowMailToLink = true, AnimateCharts = true, EditModeColorBackground= "#FFD1BC36" };
                    _oldPreferences = _viewModel.Preferences.Clone();
                }
            }
            catch(Exception) {
                // When loading throws, the defaults below also become the baseline that
                // SaveSettings compares LockViewPanels against.
                _viewModel.Preferences = new Preferences() { CanColapseMenu = false, ShowDocumentsByNature = false, ShowWebHyperLink = true, ShowMailToLink = true, AnimateCharts = true, EditModeColorBackground= "#FFD1BC36" };
                _oldPreferences = _viewModel.Preferences.Clone();
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the modal window; on failure it stays open for
            // correction.
            if(SaveSettings()) DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        /// <summary>
        /// Browse button: a local path opens a WinForms file picker, a web path opens a small
        /// window built from the "WelcomeHtmlPathWindow" resource.
        /// </summary>
        private void WelcomeHtmlPath_DefaultButtonClick(object sender, RoutedEventArgs e) {
            if(_viewModel.WelcomeHtmlType == (int)WelcomeHtmlType.LocalPath) {
                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.Multiselect = false;
                ofd.Filter = "Html files (*.html;*.htm)|*.html;*.htm|All files (*.*)|*.*";
                ofd.FileName = _viewModel.WelcomeHtmlPath;
                // CheckFileExists is the dialog's option flag (true by default), so in practice
                // the chosen name is taken whenever OK is pressed.
                if(ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK && ofd.CheckFileExists) {
                    _viewModel.WelcomeHtmlPath = ofd.FileName;
                }
            }
            else if(_viewModel.WelcomeHtmlType == (int)WelcomeHtmlType.WebPath) {
                StackPanel panel = TryFindResource("WelcomeHtmlPathWindow") as StackPanel;
                if(panel != null) {
                    DXWindow win = new DXWindow() {
                        Title = RalnoRa.Utils.Localization.Language.Translate(36441),
                        Content = panel,
                        DataContext = _viewModel,
                        SizeToContent = System.Windows.SizeToContent.WidthAndHeight
                    };
                    new DXToolWindow(win, new DXToolWindowStyle());
                    // The OK, Cancel and Enter handlers below expect the sender's Tag to be this
                    // window in order to close it.
                    panel.Tag = win;
                    // On OK the URL typed in the panel becomes the path; otherwise the URL field
                    // is reset so an abandoned edit does not linger for the next opening.
                    if(win.ShowDialog() == true) {
                        _viewModel.WelcomeHtmlPath = _viewModel.WelcomeHtmlUrlPath;
                    }
                    else {
                        _viewModel.WelcomeHtmlUrlPath = _viewModel.WelcomeHtmlPath;
                    }
                }
            }
        }

        /// <summary>
        /// DialogResult is set before Close so ShowDialog returns true; Cancel only closes, which
        /// makes it return false.
        /// </summary>
        private void WelcomeHtmlPathWindowOk(object sender, RoutedEventArgs e) {
            if(sender is Button && (sender as Button).Tag is DXWindow) {
                DXWindow win = (sender as Button).Tag as DXWindow;
                win.DialogResult = true;
                win.Close();
            }
        }
        private void WelcomeHtmlPathWindowCancel(object sender, RoutedEventArgs e) {
            if(sender is Button && (sender as Button).Tag is DXWindow) {
                DXWindow win = (sender as Button).Tag as DXWindow;
                win.Close();
            }
        }
        private void WelcomeHtmlPathWindowKeyDown(object sender, KeyEventArgs e) {
            // Enter behaves like the OK button; other keys pass through.
            if(e.Key == Key.Enter && sender is FrameworkElement && (sender as FrameworkElement).Tag is DXWindow) {
                DXWindow win = (sender as FrameworkElement).Tag as DXWindow;
                win.DialogResult = true;
                win.Close();
            }
        }

        /// <summary>
        /// Only subscribers whose SubscribingTypes contain notifyingType get Update.
        /// </summary>
        public void Notify(Type notifyingType, object entity, NotifyingAction action) {
            foreach(ISubscriber subscriber in _subscribers) {
                if(subscriber.SubscribingTypes.Contains(notifyingType))
                    subscriber.Update(notifyingType, entity, action);
            }
        }

        public void Attach(ISubscriber subscriber) {
            // Duplicates are detected by SubscriberKey, not by reference.
            if(!_subscribers.Exists((x) => x.SubscriberKey == subscriber.SubscriberKey))
                _subscribers.Add(subscriber);
        }

        public void Detach(ISubscriber subscriber) {
            // Removal uses the list's equality, not SubscriberKey as Attach does.
            _subscribers.Remove(subscriber);
        }
    }

    public class PrintingOptionsView {
        private Views.CustomControls.GenericDialogView _view;
        public PrintingOptionsView(RalnoRa.Utils.PrintLayoutOptsRequestEventArgs e) {
            var control = new Views.CustomControls.PrintingOptionsControl(e, false);
            // OK copies the chosen layouts into e and sets Handled; cancel sets Handled false. The
            // caller reads e after ShowDialog returns.
            _view = new Views.CustomControls.GenericDialogView(control, Language.Translate(34042), dialog =>
           {
               e.PrintLayoutOpts = control.PrintLayoutOpts.ToList();
               e.Handled = true;
               dialog.Close();
           }, dialog =>
           {
               e.Handled = false;
               dialog.Close();
           }, new DXToolWindowStyle() {
               IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/print.png", IconPathType = UriKind.Absolute,Topmost=true
           }, true, false
          ) { SizeToContent = System.Windows.SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize };
        }

        public bool? ShowDialog() => _view.ShowDialog();
        /// <summary>
        /// Set before ShowDialog for the owner to apply.
        /// </summary>
        public Window Owner { set => _view.Owner = value; }
    }
}
