/*
 * Wraps a MapControlBase, either built by reflection from a type and constructor arguments or
 * passed in ready-made, and exposes it for binding with a selected pushpin location, a location
 * collection and a refresh command. The title starts as a translated text and can be replaced
 * through SetTitle, which raises a change notification. The menu is built lazily on the first read
 * of Menu and holds a single exit button that asks the host to close the view. RefreshData
 * forwards to the map's RefreshDataRequest handler when one is set.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.MapControl;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.ViewModel
{
    public class MapControlViewModel : ViewModelBase
    {
        #region Private Vars  
        MapControlBase _mapControlBase;
        MapPushpinLocation _selectedLocation;
        ObservableCollection<MapPushpinLocation> _locationData;
        DelegateCommand<CommandParameter> _refreshCommand;
        private MenuGroups _menu;
        private string _title;
        #endregion

        #region Constructor
        public MapControlViewModel(Type mapType, params Object[] args)
        {
            // Activator picks the mapType constructor whose parameters match args; the cast throws
            // if the created object is not a MapControlBase.
            _mapControlBase = (MapControlBase)Activator.CreateInstance(mapType, args);
            _title = Language.Translate(32711);
        }

        public MapControlViewModel(MapControlBase mapBase)
        {
            _mapControlBase = mapBase;
            _title = Language.Translate(32711);
        }

        ~MapControlViewModel()
        {
            _refreshCommand = null;
        }
        #endregion

        public override Type ModelType
        {
            get
            {
                return typeof(MapControlBase);
            }
        }

        public override string Title
        {
            get
            {
                return _title;
            }
        }

        public void SetTitle(string title)
        {
            _title = title;
            RaisePropertyChanged("Title");
        }

        public override MenuGroups Menu
        {
            get
            {
                // Built once on first access, so the menu caption keeps whatever Title was at that
                // moment.
                if (_menu == null) { CreateMenu(); }
                return this._menu;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get
            {
                return null;
            }
        }

        public override object BaseModel
        {
            get
            {
                return null;
            }
        }

        #region Properties
        public MapControlBase MapControlBase
        {
            get { return _mapControlBase; }
        }

        public MapPushpinLocation SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                _selectedLocation = value;
                RaisePropertyChanged("SelectedLocation");
            }
        }

        public DelegateCommand<CommandParameter> RefreshCommand
        {
            get { return _refreshCommand; }
            set { _refreshCommand = value; }
        }

        public ObservableCollection<MapPushpinLocation> LocationData
        {
            get { return _locationData; }
            // Assigning a new collection raises no change notification, unlike SelectedLocation;
            // bindings see later additions only through the collection's own events.
            set { _locationData = value; }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Wired to the exit menu button; it closes the view without any confirmation.
        /// </summary>
        private void Cancel(CommandParameter param)
        {
            CloseView(null);
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        public void RefreshData(CommandParameter param)
        {
            // The null check avoids a NullReferenceException when the map has no handler; the
            // handler receives this view model as sender, not the map.
            if (_mapControlBase.RefreshDataRequest != null)
            {
                _mapControlBase.RefreshDataRequest(this, EventArgs.Empty);
            }
        }

        private void CreateMenu()
        {
            _menu = new MenuGroups();
            // Caption is copied here only, so a later SetTitle leaves the menu caption unchanged.
            _menu.Caption = Title;
            MenuGroup exitGroup = new MenuGroup("ExitGroup", Language.Translate(34765));
            // The exit button sits in an inner group nested inside the outer exit group, and only
            // the outer group is added to the menu.
            MenuGroup exitGroup2 = new MenuGroup("ExitGroup2", Language.Translate(34765));
            exitGroup2.Items.Add(CreateMenuButton("exit", "", "cancel",
                "16x16/close_window.png", "32x32/close_window.png", Cancel));
            exitGroup.Items.Add(exitGroup2);
            _menu.Items.Add(exitGroup);
        }
        #endregion
    }
}
