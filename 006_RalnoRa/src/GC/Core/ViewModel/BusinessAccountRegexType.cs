/*
 * Adds to each regex row the window type text that the view model stamps on it.
 */
using System;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class BusinessAccountRegexType : BusinessAccountRegex
    {
        string _windowType;

        public string WindowType
        {
            get { return _windowType; }
            set { _windowType = value; }
        }
    }
}
