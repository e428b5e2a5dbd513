using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Which of a dynamic report's columns identify the document (or service or production order) a column
    /// links to: its type, series and number (DynamicReportView asks when a column is given such an entity
    /// type). OK keeps them as the column's EntityLink; the dialog's result is false when cancelled.
    /// </summary>
    public partial class DocumentIdentifierView : DXWindow
    {
        private readonly DynamicReportField _field;

        public DocumentIdentifierView(DynamicReportField field, IEnumerable<DynamicReportField> fields)
        {
            InitializeComponent();
            _field = field;
            Title = field.Caption ?? field.Name;
            List<DynamicReportField> others = fields.Where(x => x != field).ToList();
            uiTypeField.ItemsSource = others;
            uiSerieField.ItemsSource = others;
            uiNumberField.ItemsSource = others;
            EntityLinkParameters link = field.EntityLink;
            if (link != null)
            {
                uiTypeField.SelectedItem = others.FirstOrDefault(x => x.Name == link.DocumentTypeField);
                uiSerieField.SelectedItem = others.FirstOrDefault(x => x.Name == link.SerieIdField);
                uiNumberField.SelectedItem = others.FirstOrDefault(x => x.Name == link.NumberField);
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            if (uiTypeField.SelectedItem == null || uiSerieField.SelectedItem == null || uiNumberField.SelectedItem == null)
                return;
            _field.EntityLink = new EntityLinkParameters
            {
                EntityLinkType = _field.EntityType,
                DocumentTypeField = ((DynamicReportField)uiTypeField.SelectedItem).Name,
                DocumentFieldType = DocTypeField.Id,
                SerieIdField = ((DynamicReportField)uiSerieField.SelectedItem).Name,
                NumberField = ((DynamicReportField)uiNumberField.SelectedItem).Name
            };
            DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
