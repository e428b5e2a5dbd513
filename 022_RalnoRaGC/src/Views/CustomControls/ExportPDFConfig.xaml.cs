/*
 * A user control whose constructor only loads its XAML; its handlers for document type and series
 * selection changes have empty bodies, so changing either selection runs no code here.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica de interacción para DocIdentifierMenuItem.xaml
    /// </summary>
    public partial class DocIdentifierMenuItem : UserControl
    {
        public DocIdentifierMenuItem()
        {
            this.InitializeComponent();
        }

        private void DocumentType_SelectionChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }

        private void DocumentSeries_SelectionChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }
    }
}
