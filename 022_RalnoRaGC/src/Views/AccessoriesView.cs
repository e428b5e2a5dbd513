using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The S.A.T. accessories list (the ribbon's Accessories, an equipment type's accessories):
    /// each accessory's description and whether every equipment has it. New and changed ones are
    /// stored on OK (a changed description replaces the stored one, its key), a deleted one at
    /// once; then the screens that show accessories read them again (RefreshAccessories).
    /// </summary>
    public class AccessoriesView : DevExpress.Xpf.Core.DXWindow
    {
        public static event EventHandler RefreshAccessories;

        private readonly SimpleObjectProvider<Accessory> _provider = new SimpleObjectProvider<Accessory>();
        private readonly List<Accessory> _accessories;
        private readonly Dictionary<Accessory, string> _stored = new Dictionary<Accessory, string>();
        private readonly GridControl _grid = new GridControl();

        public AccessoriesView()
        {
            Title = "Accessories";
            Width = 480;
            Height = 420;
            Owner = Application.Current?.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _accessories = _provider.GetAll();
            foreach (Accessory accessory in _accessories)
                _stored.Add(accessory, accessory.Description);

            _grid.Columns.Add(new GridColumn { FieldName = nameof(Accessory.Description) });
            _grid.Columns.Add(new GridColumn { FieldName = nameof(Accessory.IsCommon) });
            _grid.View = new TableView { ShowGroupPanel = false, AutoWidth = true };
            _grid.ItemsSource = _accessories;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(NewButton("New", NewClick));
            buttons.Children.Add(NewButton("Delete", DeleteClick));
            buttons.Children.Add(NewButton("OK", OkClick));
            buttons.Children.Add(NewButton("Cancel", Close));
            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_grid);
            Content = panel;
        }

        private static Button NewButton(string caption, Action action)
        {
            var button = new Button { Content = caption, MinWidth = 80, Margin = new Thickness(2) };
            button.Click += (sender, e) => action();
            return button;
        }

        private void Refresh(object current)
        {
            _grid.ItemsSource = null;
            _grid.ItemsSource = _accessories;
            _grid.CurrentItem = current;
        }

        private void NewClick()
        {
            var accessory = new Accessory();
            _accessories.Add(accessory);
            Refresh(accessory);
        }

        private void DeleteClick()
        {
            if (!(_grid.CurrentItem is Accessory accessory))
                return;
            if (_stored.TryGetValue(accessory, out string description))
            {
                _provider.Delete(new Accessory { Description = description });
                _stored.Remove(accessory);
                RefreshAccessories?.Invoke(this, EventArgs.Empty);
            }
            _accessories.Remove(accessory);
            Refresh(null);
        }

        private void OkClick()
        {
            try
            {
                foreach (Accessory accessory in _accessories.Where(x => !string.IsNullOrEmpty(x.Description)))
                {
                    if (!_stored.TryGetValue(accessory, out string description))
                        _provider.Save(accessory, true);
                    else if (description != accessory.Description)
                    {
                        _provider.Delete(new Accessory { Description = description });
                        _provider.Save(accessory, true);
                    }
                    else
                        _provider.Save(accessory, false);
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, ex.Message);
                return;
            }
            RefreshAccessories?.Invoke(this, EventArgs.Empty);
            DialogResult = true;
        }
    }
}
