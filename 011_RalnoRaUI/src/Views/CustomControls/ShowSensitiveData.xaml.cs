/*
 * Shows a read-only window for one PersonalDataFile and lets the user copy, print or export its
 * contents. The text shown and copied is taken once from the object's ToString in the constructor.
 * Printing and PDF export go through a TableView that is built on first use by the ViewDummy
 * getter. Building it loads the print styles into _resources and binds an off-screen grid to the
 * object's Fields with name and value columns. JSON export skips the grid and serializes the whole
 * object.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.UI.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.UI.Views.CustomControls
{
    /// <summary>
    /// Janela para mostrar dados que estão criptografados e que o usuário tem permissão de consultar.
    /// </summary>
    public partial class ShowSensitiveData : DXWindow
    {
        /// <summary>
        /// Stays null until GenerateView runs, and only the ViewDummy getter calls that, so code
        /// reading it must touch ViewDummy first.
        /// </summary>
        private ResourceDictionary _resources;
        private TableView _viewDummy;
        private PersonalDataFile _obj;

        private void GenerateView()
        {
            // The print styles and the page header and footer templates used below all come from
            // this one dictionary.
            _resources = new ResourceDictionary() { Source = new Uri("/RalnoRa.GC;component/DataTemplates/PrintTemplates.xaml", UriKind.RelativeOrAbsolute) };

            // Only the print styles are set, so this view matters for printing and PDF export, not
            // for on-screen display.
            _viewDummy = new TableView
            {
                PrintColumnHeaderStyle = (Style) _resources["HeaderStyle"],
                PrintGroupRowStyle = (Style) _resources["GroupRowStyle"],
                PrintGroupFooterStyle = (Style) _resources["GroupFooterStyle"],
                PrintCellStyle = (Style) _resources["CellStyle"],
                PrintTotalSummaryStyle = (Style) _resources["TotalSummaryStyle"],
                PrintFixedTotalSummaryStyle = (Style) _resources["FixedTotalSummaryStyle"],
            };

            // The grid is never placed in the window; it exists so the view has rows and columns
            // to print, and the view keeps it reachable.
            var grid = new GridControl();
            grid.ItemsSource = _obj.Fields;
            grid.View = _viewDummy;
            // Rows come from Fields and the two columns read each item's Name and Value
            // properties; the headers are localized text.
            grid.ColumnsSource = new List<GridColumn>()
            {
                new GridColumn(){FieldName = "Name", Header = Language.Translate(45146)},
                new GridColumn(){FieldName = "Value", Header = Language.Translate(45147)}
            };
        }

        /// <summary>
        /// Formulário usado para exibir e exportar as informações em modo leitura.
        /// </summary>
        /// <param name="obj">Os dados que serão exibidos.</param>
        public ShowSensitiveData(PersonalDataFile obj)
        {
            _obj = obj;
            // Snapshot of the text taken at construction; later changes to the object do not reach
            // DataToShow or the clipboard.
            _dataToShow = obj.ToString();
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/protection_show.png", IconPathType = UriKind.Absolute });
            this.InitializeComponent();
        }

        private string _dataToShow;

        /// <summary>
        /// Os dados que serão exibidos.
        /// </summary>
        public string DataToShow
        {
            get { return _dataToShow; }
        }

        private TableView ViewDummy
        {
            get
            {
                if (_viewDummy == null)
                {
                    GenerateView();
                }
                return _viewDummy;
            }
        }

        private void CopyToClipBoard(object sender, ItemClickEventArgs e)
        {
            Clipboard.SetText(_dataToShow);
        }

        [Obsolete]
        private void PrintData(object sender, ItemClickEventArgs e)
        {
            var preview = new DocumentPreviewWindow { Title = "Imprimir dados pessoais", ShowInTaskbar = true, WindowState = WindowState.Maximized };
            // The constructor argument is evaluated before the initializer, so ViewDummy has
            // already loaded _resources when the templates are read from it.
            var showPrintDialog = new PrintableControlLink(ViewDummy)
            {
                ReportHeaderTemplate = (DataTemplate) _resources["pageHeader"],
                PageFooterTemplate = (DataTemplate) _resources["pageFooter"],
                PaperKind = PaperKind.A4,
                Margins = new Margins(50, 50, 45, 20)
            };
            preview.PreviewControl.DocumentSource = showPrintDialog;
            showPrintDialog.CreateDocument(true);
            preview.ShowDialog();
        }

        private void ExportToPDF(object sender, ItemClickEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog() { RestoreDirectory = true, DefaultExt = "pdf", Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*" };
            // Exports only when the user confirms and a file name was given; cancelling does
            // nothing.
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK && !String.IsNullOrEmpty(sfd.FileName))
            {
                ViewDummy.ExportToPdf(sfd.FileName);
            }
        }

        private void ExportToJson(object sender, ItemClickEventArgs e)
        {
            var sfd = new SaveFileDialog() { RestoreDirectory = true, Filter = "json files (*.json)|*.json|All files (*.*)|*.*" };
            if (sfd.ShowDialog() == true)
            {
                using (var stream = sfd.OpenFile())
                {
                    using (var sw = new StreamWriter(stream))
                    {
                        // Writes the whole PersonalDataFile as indented JSON, not just the grid
                        // rows; disposing the writer flushes it and closes the file stream.
                        sw.Write(JsonConvert.SerializeObject(_obj, Newtonsoft.Json.Formatting.Indented));
                    }
                }
            }
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
