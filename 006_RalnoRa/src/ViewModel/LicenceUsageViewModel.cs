/*
 * Shows the licence usage records for the current licence number and saves the chosen record for
 * this terminal. The list is loaded once in the constructor, with its first entry preselected when
 * any exist.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class LicenceUsageViewModel : BindableBase
    {
        private List<LicenceUsage> _usageList;
        public List<LicenceUsage> UsageList
        {
            get { return _usageList; }
            set
            {
                _usageList = value;
                RaisePropertyChanged("UsageList");
            }
        }
        
        private LicenceUsage _selected;
        public LicenceUsage Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public LicenceUsageViewModel()
        {
            var manager = new LicenceManager();
            UsageList = manager.GetAllForLicence(SolroMex.Number);
            if (UsageList.Count > 0)
                Selected = UsageList[0];
        }

        /// <summary>
        /// Saves Selected only when the terminal is not already assigned, and still returns true if
        /// that step is skipped. Exceptions are logged and give false.
        /// </summary>
        public bool SaveChanges()
        {
            try
            {
                var manager = new LicenceManager();
                if (!manager.IsAlreadyAssigned(IniFile.Terminal))
                    manager.Save(Selected);
                return true;
            }
            catch (Exception error)
            {
                Log.Write("Error saving terminal");
                Log.Write(error);
            }
            return false;
        }
    }
}
