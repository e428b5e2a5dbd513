/*
 * Displays a FlowDocument parsed from a XAML string in a centered window. The window has one
 * button that prints and then closes, and another that only closes. Errors from parsing and
 * printing are logged through RalnoRa.Utils.Log.
 */
using System;
using System.Windows;
using RalnoRa.GC.Core.ViewModel;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using System.IO;
using System.Xml;
using System.Windows.Documents;
using System.Windows.Markup;

namespace RalnoRa.GC.Views
{
    public partial class CrmPrintPreView : DXWindow
    {
        /// <summary>
        /// Keeps the raw XAML text passed to the constructor.
        /// </summary>
        private string _documentContent;

		/// <summary>
		/// The string must be XAML whose root is a FlowDocument; parse or cast errors are logged
		/// and the window is closed once it has loaded.
		/// </summary>
		public CrmPrintPreView(string document)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
			this._documentContent = document;
            try
            {

                // The string is read through an XmlReader into XamlReader.Load. The result is cast
                // to FlowDocument, so any other root element throws InvalidCastException.
                StringReader _StringReader = new StringReader(_documentContent);
                XmlReader _XMLReader = XmlReader.Create(_StringReader);
                this.flowContent.Document = (FlowDocument)XamlReader.Load(_XMLReader);

            }
            catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
                // Closing is deferred until Loaded, so the caller's Show or ShowDialog call still
                // proceeds and the window shuts as soon as it appears.
                this.Loaded += (s, args) => this.Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any printing error is logged, and the window is closed afterwards in every case.
                flowContent.Print();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes without printing.
            this.Close();
        }
    }
}
