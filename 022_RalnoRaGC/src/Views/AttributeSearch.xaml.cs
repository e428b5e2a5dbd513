/*
 * User control for building a list of attribute filters through an AttributeSearchViewModel. It
 * adds and removes filters and puts keyboard focus back on the attribute combo box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RalnoRa.ViewModel;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
  /// <summary>
  /// Interaction logic for AttributeSearchView.xaml
  /// </summary>
  public partial class AttributeSearchView : UserControl
  {
    private AttributeSearchViewModel _viewModel;
    public AttributeSearchView(AttributeSearchViewModel viewModel)
    {
      _viewModel = viewModel;

      // DataContext is set before InitializeComponent so the XAML bindings resolve against the
      // view model from the start.
      this.DataContext = _viewModel;

      InitializeComponent();

      ItemAttributeCombo.Focus();
      System.Windows.Input.FocusManager.SetFocusedElement(this, ItemAttributeCombo);
      System.Windows.Input.Keyboard.Focus(ItemAttributeCombo);
    }

    private void AddButtonClick(object sender, RoutedEventArgs e)
    {
      _viewModel.AddNewFilter();
      ItemAttributeCombo.Focus();
    }

    private void RemoveButtonClick(object sender, RoutedEventArgs e)
    {
      // Each remove button carries its ItemAttributeValue in Tag. A Tag of any other type reaches
      // RemoveFilter as null.
      _viewModel.RemoveFilter(((FrameworkElement)sender).Tag as ItemAttributeValue);

      itemAttributeElemtnList.UpdateLayout();
    }
  }
}
