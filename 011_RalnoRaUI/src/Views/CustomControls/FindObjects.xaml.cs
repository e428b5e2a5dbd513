/*
 * Runs a multi-item picker. FindObjectsEventArgs carries a source list, the Objs list of chosen
 * items and the grid columns. FindObjects moves rows between a search grid and a selected grid,
 * then closes its DXWindow with true on OK or false on Cancel. Columns, XdSpa and Objs are
 * forwarded to the event args, so the caller reads the outcome there.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.UI.Utils;
using RalnoRa.Utils;

namespace RalnoRa.UI.Views.CustomControls
{
    public class FindObjectsEventArgs : EventArgs
    {
        /// <summary>
        /// Columns are resolved in this order: the explicit columns, then the in-detail columns of
        /// objType, then those of the first element's runtime type. Passing objType lets an empty
        /// list still have columns. Unlike FindObjectEventArgs, column visibility is left as it is.
        /// With none of the three available, Columns stays null.
        /// </summary>
        public FindObjectsEventArgs(IList list, IList objs, bool xdSpa, ObservableCollection<Column> columns = null, Type objType = null)
        {
            _list = list;
            Objs = objs;
            _xdSpa = xdSpa;
            if (columns != null)
            {
                _columns = columns;
            }
            else if (objType != null)
            {
                _columns = objType.GetColumns(BrowsableFlagTypes.InDetail);
            }
            else if (_list != null && _list.Count > 0)
            {
                _columns = _list[0].GetType().GetColumns(BrowsableFlagTypes.InDetail);
            }
        }

        private IList _list;
        private ObservableCollection<Column> _columns;

        private bool _xdSpa;

        public IList List
        {
            get { return _list; }
        }

        public ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Objs can be set, so the same list can go in as the starting selection and come back as
        /// the result.
        /// </summary>
        public IList Objs { get; set; }

        public bool XdSpa
        {
            get { return _xdSpa; }
        }
    }

    public partial class FindObjects : UserControl
    {
        private DXWindow _window;
        private FindObjectsEventArgs _evt;

        /// <summary>
        /// List is an auto-property held by the control itself. It is not forwarded to _evt the way
        /// the other properties are.
        /// </summary>
        public IList List { get; set; }

        public ObservableCollection<Column> Columns
        {
            get { return _evt.Columns; }
        }

        public bool XdSpa
        {
            get { return _evt.XdSpa; }
        }

        public IList Objs
        {
            get { return _evt.Objs; }
            set { _evt.Objs = value; }
        }

        /// <summary>
        /// Both ItemsSource values must be mutable IList instances. Add runs before Remove because
        /// Remove can change SearchGrid.SelectedItem, and in the other order the Add would pick up
        /// a different row. RefreshData makes both grids redraw after the in-place list edits.
        /// </summary>
        private void AddField(object sender, RoutedEventArgs e)
        {
            if (SearchGrid.SelectedItem != null)
            {
                ((IList)SelectedGrid.ItemsSource).Add(SearchGrid.SelectedItem);
                ((IList)SearchGrid.ItemsSource).Remove(SearchGrid.SelectedItem);

                SearchGrid.RefreshData();
                SelectedGrid.RefreshData();
            }
        }

        /// <summary>
        /// This mirrors AddField in the opposite direction, with the same ordering between Add and
        /// Remove.
        /// </summary>
        private void RemoveField(object sender, RoutedEventArgs e)
        {
            if (SelectedGrid.SelectedItem != null)
            {
                ((IList)SearchGrid.ItemsSource).Add(SelectedGrid.SelectedItem);
                ((IList)SelectedGrid.ItemsSource).Remove(SelectedGrid.SelectedItem);

                SearchGrid.RefreshData();
                SelectedGrid.RefreshData();
            }
        }

        /// <summary>
        /// The keyboard opens on focus only in XdSpa mode.
        /// </summary>
        private void SearchPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_evt.XdSpa)
            {
                VirtualKeyboard.Open();
            }
        }

        /// <summary>
        /// Closing with true signals acceptance. Cancel closes with false.
        /// </summary>
        private void Ok_button_Click(object sender, RoutedEventArgs e)
        {
            _window.DialogResult = true;
            _window.Close();
        }

        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            _window.DialogResult = false;
            _window.Close();
        }

        /// <summary>
        /// The explicit keyboard button opens the keyboard regardless of XdSpa.
        /// </summary>
        private void Keyboard_button_Click(object sender, MouseButtonEventArgs e)
        {
            VirtualKeyboard.Open();
        }
    }
}
