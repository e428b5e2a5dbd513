/*
 * Code-behind for the company list window, where each company is a card in MainListBox. All
 * edit-mode visuals are set by hand on the generated item containers rather than through bindings.
 * OpenEditOption_Click puts one card into edit mode and dims the other cards and the right and
 * footer areas; CloseModal_Click and RestoreAllCompaniesUI walk the containers again to undo this.
 * Up_Click and Down_Click reorder the bound collection, swap DisplayOrder, save both companies and
 * then reapply the edit visuals to the moved card. Add, edit and remove all share one
 * CompanyViewModel, so each handler sets IsNew and Company before it opens a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RENRELOR.MultiCompany.Entities;
using RENRELOR.MultiCompany.ViewModel;
using System.Windows.Controls.Primitives;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using RENRELOR.MultiCompany.Helpers;
using DevExpress.Xpf.Core;
using System.Windows.Media.Animation;
using RENRELOR.MultiCompany.Views;
using RalnoRa.Framework;

namespace RENRELOR.MultiCompany
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXWindow
    {
        /// <summary>
        /// Created once per window and also passed to every MultiCompanyWizar, so the wizard works
        /// on the same instance the list is bound to, with the same Company and IsNew settings.
        /// </summary>
        private readonly CompanyViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            _viewModel = new CompanyViewModel();
            this.DataContext = _viewModel;
            // Subscribed after DataContext is set; the handler resets the card visuals through
            // RestoreAllCompaniesUI.
            _viewModel.RequestRefreshUI += RequestRefreshUI;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the reset on the UI thread and blocks the caller until it
        /// finishes, so the view model may raise RequestRefreshUI from any thread.
        /// </summary>
        private void RequestRefreshUI(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                RestoreAllCompaniesUI();
            }));
        }

        public CompanyViewModel ViewModel => _viewModel;

        private void AddNew_Click(object sender, RoutedEventArgs e)
        {
            // ResetViewModel runs before the wizard opens because Edit_Click and Remove_Click
            // leave IsNew false and a Company set on this shared view model.
            _viewModel.ResetViewModel();
            var multiCompanyWizar = new MultiCompanyWizar(_viewModel);
            multiCompanyWizar.ShowDialog();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void AddConfig_Click(object sender, RoutedEventArgs e)
        {
            // Opens the server configuration modally with ServerViewModel(true), whereas App opens
            // it non-modally with ServerViewModel(false).
            var serverConfigView = new ServerConfigView(new ServerViewModel(true));
            serverConfigView.ShowDialog();
        }

        public void OpenEditOption_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the sender is a Button inside a ListBoxItem whose owning
            // ItemsControl is a ListBox; that ListBox, not MainListBox looked up by name, is the
            // one walked below.
            if (!(sender is Button senderButton) || !(senderButton.FindAncestor<ListBoxItem>() is ListBoxItem parentListItem) || !(ItemsControl.ItemsControlFromItemContainer(parentListItem) is ListBox listView))
            {
                return;
            }

            // Named parts are looked up through Application.Current.MainWindow, so nothing happens
            // if the application's main window is not a MainWindow.
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                var rightContentGrid = mainWindow.FindName("RightContentGrid") as Grid;
                if (rightContentGrid != null)
                {
                    rightContentGrid.Opacity = 0.5;
                }

                var footerContentGrid = mainWindow.FindName("FooterContentGrid") as Border;
                if (rightContentGrid != null)
                {
                    footerContentGrid.Opacity = 0.5;
                    footerContentGrid.IsEnabled = false;
                }

                // Example with cards A, B and C and the edit button pressed on B: B becomes
                // enabled at opacity 1 with CompanyCardEditStyle, its edit and remove buttons show
                // and its tagged text turns #ffffff. A and C are disabled at opacity 0.5 with
                // CompanyCardDefaultStyle and their open buttons visible.
                foreach (var item in listView.Items)
                {
                    // ContainerFromItem returns null for items that have no generated container,
                    // such as ones virtualized out of view; those items are skipped and keep their
                    // current look.
                    var listViewItem = listView.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (listViewItem != null)
                    {
                        Border border = listViewItem.FindChildByName<Border>("CompanyCard");
                        if (border != null)
                        {
                            // The card is matched by comparing its container with the clicked
                            // button's ListBoxItem, so the edit look follows the card that was
                            // clicked, not the ListBox selection.
                            if (listViewItem == parentListItem)
                            {
                                border.IsEnabled = true;
                                border.Opacity = 1;
                                // TryFindResource returns null when the style key is not found,
                                // and the card's current style is then left as it is.
                                var backgroundStyle = mainWindow.TryFindResource("CompanyCardEditStyle") as Style;
                                if (backgroundStyle != null)
                                {
                                    border.Style = backgroundStyle;
                                }
                            }
                            else
                            {
                                border.IsEnabled = false;
                                border.Opacity = 0.5;
                                var backgroundStyle = mainWindow.TryFindResource("CompanyCardDefaultStyle") as Style;
                                if (backgroundStyle != null)
                                {
                                    border.Style = backgroundStyle;
                                }
                            }
                        }

                        var editAndOpenPanel = listViewItem.FindChildByName<Grid>("EditAndOpenButtonsGrid");
                        var editRemovePanel = listViewItem.FindChildByName<Grid>("EditRemoveButtonsGrid");

                        // The two button panels swap: the clicked card shows EditRemoveButtonsGrid
                        // and collapses EditAndOpenButtonsGrid, and the other cards do the
                        // reverse.
                        if (listViewItem == parentListItem)
                        {
                            if (editAndOpenPanel != null)
                            {
                                editAndOpenPanel.Visibility = Visibility.Collapsed;
                            }

                            if (editRemovePanel != null)
                            {
                                editRemovePanel.Visibility = Visibility.Visible;
                            }

                            var targetTextBlocks = listViewItem.FindChildrenByTag<TextBlock>("CompanyInfoTag");
                            foreach (var item2 in targetTextBlocks)
                            {
                                // A new BrushConverter parses the hex string on each pass; the
                                // result is cast to SolidColorBrush, which is what the converter
                                // returns for a plain colour string.
                                item2.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff");
                            }

                            // Aplica o estilo de edição ao nome da empresa neste item específico
                            var companyTitle = listViewItem.FindChildByName<TextBlock>("CompanyTitle");
                            if (companyTitle != null)
                            {
                                var companyNameTextStyle = mainWindow.TryFindResource("CompanyNameEditTextStyle") as Style;
                                if (companyNameTextStyle != null)
                                {
                                    companyTitle.Style = companyNameTextStyle;
                                }
                            }
                        }
                        else
                        {
                            // Other cards only get their buttons and text colour reset here; this
                            // branch does not change their CompanyTitle style.
                            if (editAndOpenPanel != null)
                            {
                                editAndOpenPanel.Visibility = Visibility.Visible;
                            }

                            if (editRemovePanel != null)
                            {
                                editRemovePanel.Visibility = Visibility.Collapsed;
                            }

                            // Aplica a cor aos TextBlocks marcados com a tag "CompanyInfoTag" restaurando Foreground para #005f99 nos não selecionados
                            var targetTextBlocks = listViewItem.FindChildrenByTag<TextBlock>("CompanyInfoTag");
                            foreach (var item2 in targetTextBlocks)
                            {
                                item2.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#005f99");
                            }
                        }
                    }
                }
            }
        }

        private void CloseModal_Click(object sender, RoutedEventArgs e)
        {
            // Same sender guard as OpenEditOption_Click; the walk below restores every realized
            // card in the button's ListBox, not only the card being edited.
            if (!(sender is Button senderButton) || !(senderButton.FindAncestor<ListBoxItem>() is ListBoxItem parentListItem) || !(ItemsControl.ItemsControlFromItemContainer(parentListItem) is ListBox listView))
            {
                return;
            }

            var mainWindow = Application.Current.MainWindow as MainWindow;
            var rightContentGrid = mainWindow.FindName("RightContentGrid") as Grid;
            if (rightContentGrid != null)
            {
                rightContentGrid.Opacity = 1;
            }

            var footerContentGrid = mainWindow.FindName("FooterContentGrid") as Border;
            if (rightContentGrid != null)
            {
                footerContentGrid.Opacity = 1;
                footerContentGrid.IsEnabled = true;
            }

            // Restoration of the aforementioned changes
            foreach (var item in listView.Items)
            {
                var listViewItem = listView.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                if (listViewItem != null)
                {
                    Border border = listViewItem.FindChildByName<Border>("CompanyCard");
                    if (border != null)
                    {
                        border.IsEnabled = true;
                        border.Opacity = 1;
                        var backgroundStyle = mainWindow.TryFindResource("CompanyCardDefaultStyle") as Style;
                        if (backgroundStyle != null)
                        {
                            border.Style = backgroundStyle;
                        }
                    }

                    // Aplica a cor aos TextBlocks restaurando Foreground para #005f99 nos também
                    var targetTextBlocks = listViewItem.FindChildrenByTag<TextBlock>("CompanyInfoTag");
                    foreach (var textBlock in targetTextBlocks)
                    {
                        textBlock.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#005f99");
                    }

                    // Restaura o estilo padrão do nome da empresa
                    var companyTitle = listViewItem.FindChildByName<TextBlock>("CompanyTitle");
                    if (companyTitle != null)
                    {
                        var companyNameTextStyle = mainWindow.TryFindResource("CompanyNameDefaultTextStyle") as Style;
                        if (companyNameTextStyle != null)
                        {
                            companyTitle.Style = companyNameTextStyle;
                        }
                    }

                    var editAndOpenPanel = listViewItem.FindChildByName<Grid>("EditAndOpenButtonsGrid");
                    if (editAndOpenPanel != null)
                    {
                        editAndOpenPanel.Visibility = Visibility.Visible;
                    }

                    var editRemovePanel = listViewItem.FindChildByName<Grid>("EditRemoveButtonsGrid");
                    if (editRemovePanel != null)
                    {
                        // Hidden rather than Collapsed, so the edit and remove panel becomes
                        // invisible but keeps its layout space, unlike the Collapsed state that
                        // OpenEditOption_Click gives the open panel.
                        editRemovePanel.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        public void Edit_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the card's Company; any other DataContext,
            // including null, shows the warning instead.
            if ((sender as Button)?.DataContext is Company company)
            {
                _viewModel.IsNew = false;
                _viewModel.Company = company;
                // LoadServerConfigFromIniFile runs after Company is assigned and before the wizard
                // is created, so whatever it reads is already in place when the wizard receives
                // the view model.
                _viewModel.LoadServerConfigFromIniFile();
                var multiCompanyWizar = new MultiCompanyWizar(_viewModel);
                multiCompanyWizar.ShowDialog();
            }
            else
            {
                MessageDispatcher.Dispatcher.Show("Nenhuma empresa selecionada", "Aviso", MessageButton.OK, MessageImage.Warning);
            }
        }

        public void OpenBackOffice_Click(object sender, RoutedEventArgs e)
        {
            // Each open handler passes the sender, a selector for one of the company's
            // UseBackOffice, UseRetail or UseTouch flags, and the matching execute method;
            // ExecuteCompanyAction decides how these are combined.
            _viewModel.ExecuteCompanyAction(sender, c => c.UseBackOffice, _viewModel.ExecuteUseBackOffice);
        }

        public void OpenRetail_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ExecuteCompanyAction(sender, c => c.UseRetail, _viewModel.ExecuteUseRetail);
        }

        public void OpenTouch_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ExecuteCompanyAction(sender, c => c.UseTouch, _viewModel.ExecuteUseTouch);
        }

        public void Remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((sender as Button)?.DataContext is Company companySelected)
                {
                    // DeleteCompany takes no argument, so the company to delete is handed over
                    // through the view model here.
                    _viewModel.IsNew = false;
                    _viewModel.Company = companySelected;

                    var confirmationView = new DeleteConfirmationView();
                    // ShowDialog returns bool?, and only an explicit true counts as confirmation;
                    // false or null leaves everything unchanged.
                    if (confirmationView.ShowDialog() == true)
                    {
                        // The card leaves Companies only when DeleteCompany returns true, so a
                        // failed delete keeps it in the list; RestoreAllCompaniesUI then clears
                        // the edit look from the remaining cards.
                        if (_viewModel.DeleteCompany())
                        {
                            _viewModel.Companies.Remove(companySelected);
                            RestoreAllCompaniesUI();
                        }
                        else
                        {
                            MessageDispatcher.Dispatcher.Show("Erro ao remover a empresa.", "Erro", MessageButton.OK, MessageImage.Error);
                        }
                    }
                }
                else
                {
                    MessageDispatcher.Dispatcher.Show("Nenhuma empresa selecionada", "Aviso", MessageButton.OK, MessageImage.Warning);

                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, the delete or the list update is shown with its
                // message and is not rethrown.
                MessageDispatcher.Dispatcher.Show("Erro ao tentar remover: " + ex.Message, "Erro", MessageButton.OK, MessageImage.Error);

            }
        }

        /// <summary>
        /// Resets the right and footer areas and every realized card in MainListBox to the normal
        /// look. It is called after a removal and, through RequestRefreshUI, whenever the view
        /// model asks for it. If MainListBox is not found, only the two areas are reset.
        /// </summary>
        public void RestoreAllCompaniesUI()
        {
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                var rightContentGrid = mainWindow.FindName("RightContentGrid") as Grid;
                if (rightContentGrid != null)
                {
                    rightContentGrid.Opacity = 1;
                }

                var footerContentGrid = mainWindow.FindName("FooterContentGrid") as Border;
                if (rightContentGrid != null)
                {
                    footerContentGrid.Opacity = 1;
                    footerContentGrid.IsEnabled = true;
                }

                var listBox = mainWindow.FindName("MainListBox") as ListBox;
                if (listBox == null)
                    return;

                foreach (var item in listBox.Items)
                {
                    // Only items with a generated container are reset; as in the other walks, the
                    // rest are skipped.
                    var listViewItem = listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (listViewItem != null)
                    {
                        Border border = listViewItem.FindChildByName<Border>("CompanyCard");
                        if (border != null)
                        {
                            border.IsEnabled = true;
                            border.Opacity = 1;
                            var backgroundStyle = mainWindow.TryFindResource("CompanyCardDefaultStyle") as Style;
                            if (backgroundStyle != null)
                            {
                                border.Style = backgroundStyle;
                            }
                        }

                        // Restaura cor dos TextBlocks e nome da empresa ao estado padrão (igual ao CloseModal_Click)
                        var targetTextBlocks = listViewItem.FindChildrenByTag<TextBlock>("CompanyInfoTag");
                        foreach (var textBlock in targetTextBlocks)
                        {
                            textBlock.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#005f99");
                        }

                        // Restaura estilo do título da empresa para CompanyNameDefaultTextStyle
                        var companyTitle = listViewItem.FindChildByName<TextBlock>("CompanyTitle");
                        if (companyTitle != null)
                        {
                            var companyNameTextStyle = mainWindow.TryFindResource("CompanyNameDefaultTextStyle") as Style;
                            if (companyNameTextStyle != null)
                            {
                                companyTitle.Style = companyNameTextStyle;
                            }
                        }

                        var editAndOpenPanel = listViewItem.FindChildByName<Grid>("EditAndOpenButtonsGrid");
                        if (editAndOpenPanel != null)
                        {
                            editAndOpenPanel.Visibility = Visibility.Visible;
                        }

                        var editRemovePanel = listViewItem.FindChildByName<Grid>("EditRemoveButtonsGrid");
                        if (editRemovePanel != null)
                        {
                            editRemovePanel.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a company one place up. Example with [A(1), B(2), C(3)] and Up pressed on C: the
        /// index is 2 and B is the previous company. C is removed and reinserted at 1, giving [A,
        /// C, B]; then C takes order 2, B takes order 3, and both are saved.
        /// </summary>
        public void Up_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.DataContext is Company company)
            {
                var collection = MainListBox.ItemsSource as ObservableCollection<Company>;
                // Nothing happens when ItemsSource is not an ObservableCollection<Company>.
                if (collection != null)
                {
                    int index = collection.IndexOf(company);
                    // An index of 0 (already first) or -1 (not in the collection) fails this check
                    // and leaves everything unchanged.
                    if (index > 0)
                    {
                        var previousCompany = collection[index - 1];

                        // Troca as posições na UI
                        collection.RemoveAt(index);
                        collection.Insert(index - 1, company);

                        // Troca os valores de DisplayOrder
                        int tempOrder = company.DisplayOrder;
                        // The two stored DisplayOrder values are exchanged rather than recomputed
                        // from positions, so any gaps or repeats in the numbering stay as they
                        // were.
                        company.DisplayOrder = previousCompany.DisplayOrder;
                        previousCompany.DisplayOrder = tempOrder;

                        // Salva ambos no banco
                        _viewModel.SaveCompanyDisplayOrder(company);
                        _viewModel.SaveCompanyDisplayOrder(previousCompany);

                        // Mantém seleção e atualiza visual
                        MainListBox.SelectedItem = company;
                        // Removing and reinserting the company can give it a new container without
                        // the edit visuals, so they are reapplied to the moved card; the other
                        // cards keep their state.
                        RefreshCompanyCardVisuals(company);
                    }
                }
            }
            else
            {
                MessageDispatcher.Dispatcher.Show("Nenhuma empresa selecionada", "Aviso", MessageButton.OK, MessageImage.Warning);
            }
        }

        /// <summary>
        /// Moves a company one place down. Example with [A(1), B(2), C(3)] and Down pressed on A:
        /// index 0 passes the check and B is the next company. A is reinserted at 1, giving [B, A,
        /// C]; then A takes order 2 and B takes order 1.
        /// </summary>
        public void Down_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.DataContext is Company company)
            {
                var collection = MainListBox.ItemsSource as ObservableCollection<Company>;
                if (collection != null)
                {
                    int index = collection.IndexOf(company);
                    // The upper bound stops the last item from moving, and index >= 0 rejects a
                    // company that IndexOf did not find.
                    if (index < collection.Count - 1 && index >= 0)
                    {
                        var nextCompany = collection[index + 1];

                        // Troca as posições na UI
                        collection.RemoveAt(index);
                        collection.Insert(index + 1, company);

                        // Troca os valores de DisplayOrder
                        int tempOrder = company.DisplayOrder;
                        company.DisplayOrder = nextCompany.DisplayOrder;
                        nextCompany.DisplayOrder = tempOrder;

                        // Salva ambos no banco
                        _viewModel.SaveCompanyDisplayOrder(company);
                        _viewModel.SaveCompanyDisplayOrder(nextCompany);

                        // Mantém seleção e atualiza visual
                        MainListBox.SelectedItem = company;
                        // Same reason as in Up_Click: the moved card may have a new container, so
                        // the edit look is put back on it.
                        RefreshCompanyCardVisuals(company);
                    }
                }
            }
            else
            {
                MessageDispatcher.Dispatcher.Show("Nenhuma empresa selecionada", "Aviso", MessageButton.OK, MessageImage.Warning);
            }
        }

        // Método auxiliar para reaplicar o visual de edição ao card da empresa
        private void RefreshCompanyCardVisuals(Company company)
        {
            // Returns without any change if the main window, MainListBox or the company's
            // container cannot be found.
            if (!(Application.Current.MainWindow is MainWindow mainWindow))
                return;

            var listBox = mainWindow.FindName("MainListBox") as ListBox;
            if (listBox == null)
                return;

            // ScrollIntoView brings the company into view so that a virtualizing panel realizes
            // its container before ContainerFromItem is asked for it.
            listBox.ScrollIntoView(company);
            listBox.UpdateLayout(); // Garante que o container já esteja gerado

            var listViewItem = listBox.ItemContainerGenerator.ContainerFromItem(company) as ListBoxItem;
            if (listViewItem == null)
                return;

            // Ajusta visual do card igual ao método OpenEditOption_Click
            var border = listViewItem.FindChildByName<Border>("CompanyCard");
            // Only this card is switched to the edit look; the other cards are not touched, so
            // they keep the dimmed state that OpenEditOption_Click gave them.
            if (border != null)
            {
                border.IsEnabled = true;
                border.Opacity = 1;
                var backgroundStyle = mainWindow.TryFindResource("CompanyCardEditStyle") as Style;
                if (backgroundStyle != null)
                {
                    border.Style = backgroundStyle;
                }
            }

            var editAndOpenPanel = listViewItem.FindChildByName<Grid>("EditAndOpenButtonsGrid");
            var editRemovePanel = listViewItem.FindChildByName<Grid>("EditRemoveButtonsGrid");
            if (editAndOpenPanel != null)
            {
                editAndOpenPanel.Visibility = Visibility.Collapsed;
            }
            if (editRemovePanel != null)
            {
                editRemovePanel.Visibility = Visibility.Visible;
            }

            // Aplica as cores de texto igual a OpenEditOption_Click
            var targetTextBlocks = listViewItem.FindChildrenByTag<TextBlock>("CompanyInfoTag");
            foreach (var textBlock in targetTextBlocks)
            {
                textBlock.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff");
            }

            // Aplica estilo do título igual a OpenEditOption_Click
            var companyTitle = listViewItem.FindChildByName<TextBlock>("CompanyTitle");
            if (companyTitle != null)
            {
                var companyNameTextStyle = mainWindow.TryFindResource("CompanyNameEditTextStyle") as Style;
                if (companyNameTextStyle != null)
                {
                    companyTitle.Style = companyNameTextStyle;

                }
            }
        }


    }
}
