/*
 * A WPF user control that takes the AvalonTextEditor declared among its resources and exposes it
 * both through a read-only property and through a registered dependency property.
 */
using DevExpress.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.HtmlEngine.EditorHTML;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.HtmlEngine
{
    public partial class MyEditorDev : UserControl
    {
        private AvalonTextEditor _avalonTextEditorControl;
        public AvalonTextEditor AvalonTextEditorControl
        {
            get { return _avalonTextEditorControl; }
        }


        #region Dependency properties

        /// <summary>
        /// Registered without metadata. The constructor sets it once, to the same instance the
        /// property returns.
        /// </summary>
        public static DependencyProperty AvalonTextEditorControlProperty = DependencyProperty.Register("AvalonTextEditorControl", typeof(AvalonTextEditor), typeof(MyEditorDev));

        #endregion

        public MyEditorDev()
        {
            InitializeComponent();
            // FindResource throws if the key is missing, so InitializeComponent must run first to
            // load the resources.
            _avalonTextEditorControl = (AvalonTextEditor)FindResource("AvalonTextEditor");
            SetValue(AvalonTextEditorControlProperty, AvalonTextEditorControl);
        }
    }
}
