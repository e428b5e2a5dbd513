/*
 * Event data for saving a dynamic dashboard. The constructor copies the name, description,
 * permission type and ribbon flag from a DynamicDashboardData, which must not be null, and takes
 * the default flag from its argument. PermissionGroups, ChartPalette and Thumbnail keep their
 * default values until a caller sets them.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel {
    public class DynamicDashboardSaveDetailsArgs : EventArgs {

        public DynamicDashboardSaveDetailsArgs(DynamicDashboardData _dynamicDashboardData, bool isDefault = false) {
            AddToRibbon = _dynamicDashboardData.AddToRibbon;
            Description = _dynamicDashboardData.Description;
            Name = _dynamicDashboardData.Name;
            PermissionType = _dynamicDashboardData.PermissionType;
            DefaultDynamicDashboard = isDefault;
            Handled = false;
        }

        /// <summary>
        /// The constructor sets this to false. Receivers of the event can set it.
        /// </summary>
        public bool Handled { get; set; }
        public List<UserGroupBE> PermissionGroups { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public int PermissionType { get; set; }
        public bool AddToRibbon { get; set; }
        public int ChartPalette { get; set; }
        public string Thumbnail { get; set; }
        public bool DefaultDynamicDashboard { get; set; }
    }
}
