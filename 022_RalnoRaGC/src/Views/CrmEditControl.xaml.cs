/*
 * Code-behind for an editing user control whose click handler shows the txObs text in a modal
 * TextViewerView.
 */
#region prolog
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Views.CRM;
using RalnoRa.Framework;
using DevExpress.Xpf.Editors;
#endregion
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para Documents.xaml
    /// </summary>
    public partial class CrmEditControl : UserControl
    {
        public CrmEditControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The text is read at click time, so the viewer shows current edits; ShowDialog blocks
            // until it closes.
            TextViewerView textViewer = new TextViewerView(txObs.Text);
            textViewer.ShowDialog();
        }
    }
}
