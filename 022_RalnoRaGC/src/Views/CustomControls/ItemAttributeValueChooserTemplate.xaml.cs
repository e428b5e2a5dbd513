using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// The attributes popup of a sales line (the lines grids' AttributesHolder cell): a value for
    /// each attribute of the line's item; OK gives the chosen ones to the line through its manager
    /// (prices and stock follow the variant), writes the line's attributes into the cell and moves
    /// on to the next column to edit.
    /// </summary>
    public partial class ItemAttributeValueChooserTemplate
    {
        private readonly SalesDocumentDetailManager _detailManager;
        private readonly SalesDocumentDetail _detail;
        private readonly PopupBaseEdit _popup;
        private readonly GridControl _grid;
        private readonly Column _col;

        public ItemAttributeValueChooserTemplate(SalesDocumentDetailManager detailManager, SalesDocumentDetail detail, PopupBaseEdit popup, GridControl grid, Column col)
        {
            _detailManager = detailManager;
            _detail = detail;
            _popup = popup;
            _grid = grid;
            _col = col;
            InitializeComponent();
        }

        public string ItemKeyId => _detail.ItemKeyId;

        public string ItemDescription => _detail.Item?.Description;

        public IEnumerable<ItemAttribute> Attributes => _detail.Item?.AttributeInfo?.Attributes ?? new List<ItemAttribute>();

        public double ButtonWidth => GlobalVars.PosInForeground ? 200 : 80;

        public double ButtonHeight => GlobalVars.PosInForeground ? 60 : 22;

        private void OkClick(object sender, RoutedEventArgs e)
        {
            List<ItemAttributeElement> chosen = Attributes.Where(x => x.SelectedValueId != 0)
                .Select(x => new ItemAttributeElement { ItemAttributeId = x.Id, ItemAttributeValueId = x.SelectedValueId }).ToList();
            if (_detailManager.SetItemAttributes(chosen))
            {
                _popup.EditValue = _detail.AttributesHolder;
                CancelClick(sender, e);
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            _popup.CancelPopup();
            if (_grid != null && _col != null)
            {
                _grid.CurrentColumn = _grid.Columns[_col.FieldName];
                _grid.View.ShowEditor();
            }
            else
            {
                _popup.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
