using System;
using System.Collections.Generic;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// The panels the CRM screen adds, in their order, to its default views for every customer
    /// (one setting for the installation, ConfigHelper under the type's name).
    /// </summary>
    public class CrmViewConfig
    {
        public List<CrmViewPanel> Panels { get; set; } = new List<CrmViewPanel>();
    }

    /// <summary>A panel of the CRM screen: a stored report or chart (Guid) shown by its view model, at its Order.</summary>
    public class CrmViewPanel
    {
        public string Guid { get; set; }

        public string Caption { get; set; }

        public CrmViewPanelType PanelType { get; set; }

        public Type ViewModel { get; set; }

        public int Order { get; set; }
    }
}
