/*
 * Sets itself as DataContext before InitializeComponent, so the bindings in its markup resolve
 * against the settings object's own properties.
 */
using System;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Mvvm;
using System.Windows;
using DevExpress.Xpf.Docking;

namespace RalnoRa.GC.Views.CustomControls
{
    public partial class CustomDateEditSettings : PopupBaseEditSettings
    {
        public CustomDateEditSettings()
        {
            this.DataContext = this;
            InitializeComponent();
          
        }


    }
}
