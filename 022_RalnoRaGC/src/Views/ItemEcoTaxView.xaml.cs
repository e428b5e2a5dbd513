/*
 * Hosts the editing screen for one ItemEcoTax record as a docked document, with the caller's view
 * model serving as both data context and source of the view's id. Show either asks the view model
 * for a fresh entity or hands it an existing one. Close detaches the view from its docking panel
 * and reports the ViewId to listeners. The formula button opens a modal editor whose accepted
 * result is written back through the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Framework;
using DevExpress.Xpf.Docking;
using RalnoRa.ViewModel;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemEcoTaxView.xaml
    /// </summary>
    public partial class ItemEcoTaxView : UserControl, IView
    {
        //Variables

        private ItemEcoTaxViewModel _viewModel;

        public object Ribbon { get { return MainRibbon; } }
        public RalnoRa.Utils.WindowTypes Type { get { return RalnoRa.Utils.WindowTypes.Entity; } }
        public string ViewId { get { return _viewModel.ViewId; } }
        public ViewModelBase ViewModel { get { return _viewModel; } }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public ItemEcoTaxView(ItemEcoTaxViewModel viewModel)
        {
            _viewModel = viewModel;

            InitializeComponent();

            this.DataContext = _viewModel;
        }

        public void Close()
        {
            // Any exception from closing the panel or from a ViewClosed handler is caught and
            // discarded, so Close never throws to its caller.
            try
            {
                // The view is expected inside a ContentPresenter whose parent is a DocumentPanel;
                // if either link is missing, no panel is closed but listeners are still notified
                // below.
                var pane = this.Parent as ContentPresenter;
                if (pane != null)
                {
                    var documentPanel = pane.Parent as DocumentPanel;
                    if (documentPanel != null)
                    {
                        documentPanel.Closed = true;
                    }
                }
                if (ViewClosed != null)
                {
                    this.ViewClosed(this, new ViewClosedEventArgs(ViewId));
                }
            }
            catch (Exception)
            {

            }
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
            _viewModel.NewEntity(new CommandParameter("ItemEcoTax"));
        }

        public void Show(Object Entity)
        {
            this.Visibility = Visibility.Visible;
            // The argument is cast directly, so anything other than an ItemEcoTax throws
            // InvalidCastException here, while null passes through the cast.
            _viewModel.SetEntity((ItemEcoTax)Entity);
        }

        private void OnButtonFunctionEditorClicked(object sender, RoutedEventArgs e)
        {
            var view = new FormulaEditorView();
            view.Formula = _viewModel.Model.Formula;
            DataCategory captioFields = new DataCategory();
            captioFields.DisplayName = "Fields";
            // Each entry pairs a translated label with the name the editor uses for that field;
            // all four go into one category.
            List<FormulaData> fields = new List<FormulaData>() {
                new FormulaData(){ DisplayName = Language.Translate(44137), FunctionName = "Capacity" },
                new FormulaData(){ DisplayName = Language.Translate(44138), FunctionName = "TotalNetAmount" },
                new FormulaData(){ DisplayName = Language.Translate(44139), FunctionName = "ItemTax" },
                new FormulaData(){ DisplayName = Language.Translate(44140), FunctionName = "Tax" }
            };
            captioFields.Data = fields;
            view.Categories.Add(captioFields);
            view.ShowDialog();

            // GetValueOrDefault treats a dialog closed without a result like a cancel, so only an
            // explicit true replaces the formula.
            if (view.DialogResult.GetValueOrDefault())
            {
                _viewModel.SetFormula(view.Formula);
            }
        }
    }
}
