/*
 * Holds a CrmPreferences object for a view with the id "CrmPreferences". The view has no menu and
 * no presenter, allows every command, and exposes the preferences as its model.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class CrmPreferencesViewModel : ViewModelBase
    {
        private CrmPreferences _preferences;
       
        public CrmPreferences Preferences
        {
            // Plain property with no change notification, so bindings are not told when the object
            // is replaced.
            get { return _preferences; }
            set { _preferences = value; }
        }

        public CrmPreferencesViewModel()
        {
            ViewId = "CrmPreferences";
           
        }
        public override Type ModelType
        {
            get { return typeof(CrmPreferences); }
        }
        public override string Title
        {
            get { return Language.Translate(34630); }
        }
        public override MenuGroups Menu
        {
            get { return null; }
        }
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        public override PresenterBase BasePresenter
        {
            get { return null; }
        }
        public override object BaseModel
        {
            get { return _preferences; }
        }
    }
}
