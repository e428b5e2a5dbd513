/*
 * Declares a DevExpress window type whose parameterless constructor has an empty body, so
 * constructing it runs only the base window's setup.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.POS
{
    /// <summary>
    /// Interaction logic for ConfigRubyMaximaPosView.xaml
    /// </summary>
    public partial class ConfigRubyMaximaPosView : DXWindow
    {

        #region Constructors

        public ConfigRubyMaximaPosView()
        {
        }

        #endregion
    }
}
