/*
 * Lets the user reorder the retail command buttons and save that order. On construction the saved
 * XDRetailCommandsConfig is loaded, or a default list holding every XDRetailCommands value in enum
 * order is built, and values missing from a saved list are appended and persisted at once. The
 * window is its own DataContext, so the grid binds to ListCommands and RaisePropertyChanged
 * refreshes it after moves or a reset. Selecting a row dims the matching rCommand1 to rCommand20
 * preview element; other changes are written only when Save succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.POS
{
    /// <summary>
    /// Interaction logic for XDRetailCommandsConfigView.xaml
    /// </summary>
    public partial class XDRetailCommandsConfigView : DXWindow, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Filled in place by ConfigProvider.Get; the same instance is what Save writes.
        /// </summary>
        private XDRetailCommandsConfig _commandsConfig = new XDRetailCommandsConfig();
        private ConfigProvider _configProvider = new ConfigProvider();
        private List<int> _listOptionsMainMenu = new List<int>();
        /// <summary>
        /// Tracked by hand instead of read from the grid; the move buttons and the highlight use
        /// this value.
        /// </summary>
        private XDRetailCommands _selectedCommand;

        #endregion

        #region Constructors

        public XDRetailCommandsConfigView()
        {
            // Wraps the window in a tool-window style that sets its gear icon.
            DXToolWindow dxWindow = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/slide-gear.png",
                IconPathType = UriKind.Absolute
            });

            // Runs before InitializeComponent so the list already exists when the grid first reads
            // it.
            LoadConfigurations();

            InitializeComponent();
            DataContext = this;
            uiGridControlCommands.Focus();
            FocusManager.SetFocusedElement(this, uiGridControlCommands);
            Keyboard.Focus(uiGridControlCommands);
        }

        #endregion

        #region Properties

        public XDRetailCommandsConfig CommandsConfig
        {
            get { return _commandsConfig; }
            set { _commandsConfig = value; }
        }

        /// <summary>
        /// Passes straight through to the config object, so replacing the list here replaces what
        /// gets saved.
        /// </summary>
        public ObservableCollection<XDRetailCommands> ListCommands
        {
            get
            {
                return _commandsConfig.ListCommands;
            }
            set
            {
                _commandsConfig.ListCommands = value;
            }
        }

        public XDRetailCommands SelectedCommand
        {
            get { return _selectedCommand; }
            set { _selectedCommand = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// When Get reports failure the defaults are built and nothing is saved; a saved list that
        /// is empty, or already as long as the enum, is kept as loaded.
        /// </summary>
        private void LoadConfigurations()
        {
            if (!_configProvider.Get(_commandsConfig))
            {
                BaseConfiguration();
                return;
            }

            //if new item in config
            if (_commandsConfig != null && _commandsConfig.ListCommands != null && _commandsConfig.ListCommands.Count > 0 && _commandsConfig.ListCommands.Count != Enum.GetValues(typeof(XDRetailCommands)).Length)
            {
                // Appends only missing enum values, at the end, leaving the user's order intact.
                // Example: a saved list of 18 commands against a 20-value enum gets the 2 absent
                // ones added as rows 19 and 20, then the config is saved immediately.
                foreach (XDRetailCommands retailCommand in Enum.GetValues(typeof(XDRetailCommands)))
                {
                    if (!_commandsConfig.ListCommands.Contains(retailCommand))
                    {
                        _commandsConfig.ListCommands.Add(retailCommand);
                    }
                }
                _configProvider.Save(_commandsConfig);
            }
        }

        /// <summary>
        /// Replaces ListCommands with a fresh collection of every enum value in declaration order,
        /// discarding the current order; it does not save.
        /// </summary>
        private void BaseConfiguration()
        {
            // Default configuration
            if (_commandsConfig != null)
            {
                _commandsConfig.ListCommands = new ObservableCollection<XDRetailCommands>();
                foreach (XDRetailCommands retailCommand in Enum.GetValues(typeof(XDRetailCommands)))
                {
                    _commandsConfig.ListCommands.Add(retailCommand);
                }
            }
        }
        #endregion

        private void uiGridControlCommands_Loaded(object sender, RoutedEventArgs e)
        {

            // With a non-empty list, selecting the first command highlights rCommand1.
            if (_commandsConfig.ListCommands.Count == 0)
            {
                return;
            }
            _selectedCommand = _commandsConfig.ListCommands[0];
            uiGridControlCommands.SelectedItem = _selectedCommand;
            uiGridControlCommands.CurrentItem = _selectedCommand;
        }

        private void uiGridControlCommands_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            SetButtonsDefault();
            // Converts the zero-based list index to the one-based preview number. Example: the
            // command at index 4 gives 5 and dims rCommand5 to 0.3; a command not found gives 0
            // and positions past 20 are ignored, so in both cases every preview is left at full
            // opacity.
            int currCommand = _commandsConfig.ListCommands.IndexOf(_selectedCommand) + 1;
            if (currCommand > 0 && currCommand <= 20)
            {
                switch (currCommand)
                {
                    case 1:
                        rCommand1.Opacity = 0.3;
                        break;
                    case 2:
                        rCommand2.Opacity = 0.3;
                        break;
                    case 3:
                        rCommand3.Opacity = 0.3;
                        break;
                    case 4:
                        rCommand4.Opacity = 0.3;
                        break;
                    case 5:
                        rCommand5.Opacity = 0.3;
                        break;
                    case 6:
                        rCommand6.Opacity = 0.3;
                        break;
                    case 7:
                        rCommand7.Opacity = 0.3;
                        break;
                    case 8:
                        rCommand8.Opacity = 0.3;
                        break;
                    case 9:
                        rCommand9.Opacity = 0.3;
                        break;
                    case 10:
                        rCommand10.Opacity = 0.3;
                        break;
                    case 11:
                        rCommand11.Opacity = 0.3;
                        break;
                    case 12:
                        rCommand12.Opacity = 0.3;
                        break;
                    case 13:
                        rCommand13.Opacity = 0.3;
                        break;
                    case 14:
                        rCommand14.Opacity = 0.3;
                        break;
                    case 15:
                        rCommand15.Opacity = 0.3;
                        break;
                    case 16:
                        rCommand16.Opacity = 0.3;
                        break;
                    case 17:
                        rCommand17.Opacity = 0.3;
                        break;
                    case 18:
                        rCommand18.Opacity = 0.3;
                        break;
                    case 19:
                        rCommand19.Opacity = 0.3;
                        break;
                    case 20:
                        rCommand20.Opacity = 0.3;
                        break;
                    default:
                        break;
                }
            }
        }       

        /// <summary>
        /// Resets all twenty preview elements so only the newly selected one is dimmed afterwards.
        /// </summary>
        private void SetButtonsDefault()
        {
            rCommand1.Opacity = 1;
            rCommand2.Opacity = 1;
            rCommand3.Opacity = 1;
            rCommand4.Opacity = 1;
            rCommand5.Opacity = 1;
            rCommand6.Opacity = 1;
            rCommand7.Opacity = 1;
            rCommand8.Opacity = 1;
            rCommand9.Opacity = 1;
            rCommand10.Opacity = 1;
            rCommand11.Opacity = 1;
            rCommand12.Opacity = 1;
            rCommand13.Opacity = 1;
            rCommand14.Opacity = 1;
            rCommand15.Opacity = 1;
            rCommand16.Opacity = 1;
            rCommand17.Opacity = 1;
            rCommand18.Opacity = 1;
            rCommand19.Opacity = 1;
            rCommand20.Opacity = 1;
        }       

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when the selection is not already first; the entry just above it is
            // swapped with the selection.
            int index = _commandsConfig.ListCommands.IndexOf(_selectedCommand);

            if (index > 0)
            {
                var next = _commandsConfig.ListCommands.ElementAt(--index);
                var currCommand = _selectedCommand;

                _commandsConfig.ListCommands.Swap(_selectedCommand, next);
                // Restores the moved command as the selection before the grid is pointed back at
                // it, so repeated clicks keep moving the same command.
                _selectedCommand = currCommand;

                // Raised so the grid re-reads ListCommands and shows the new order.
                RaisePropertyChanged("ListCommands");

                uiGridControlCommands.SelectedItem = _selectedCommand;
                uiGridControlCommands.CurrentItem = _selectedCommand;
            }
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            int index = _commandsConfig.ListCommands.IndexOf(_selectedCommand);

            // Stops at the last row; the entry just below is swapped with the selection.
            if (index < _commandsConfig.ListCommands.Count - 1)
            {
                var next = _commandsConfig.ListCommands.ElementAt(++index);
                var currCommand = _selectedCommand;

                _commandsConfig.ListCommands.Swap(_selectedCommand, next);
                _selectedCommand = currCommand;

                RaisePropertyChanged("ListCommands");

                uiGridControlCommands.SelectedItem = _selectedCommand;
                uiGridControlCommands.CurrentItem = _selectedCommand;
            }
        }

        private void btReset_Click(object sender, RoutedEventArgs e)
        {
            // Restores enum order in memory only; the reset is kept only if Save is clicked
            // afterwards. The selected command is an enum value that the new list also contains,
            // so it can be re-selected.
            BaseConfiguration();

            RaisePropertyChanged("ListCommands");
            uiGridControlCommands.SelectedItem = _selectedCommand;
            uiGridControlCommands.CurrentItem = _selectedCommand;
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            // On a failed save the window stays open with the edits intact and a warning is shown.
            if (_configProvider.Save(_commandsConfig))
            {
                this.Close();
                return;
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41402), Language.Translate(41466));
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving; edits made in this window are dropped with it, while anything
            // LoadConfigurations already saved stays saved.
            this.Close();
        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Standard change notification, used here for ListCommands after the list or its order
        /// changes.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
