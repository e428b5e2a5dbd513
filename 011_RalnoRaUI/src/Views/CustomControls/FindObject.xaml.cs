/*
 * Runs a single-item search dialog. FindObjectEventArgs carries the list to search, optional
 * columns, optional search text and the Obj slot for the result. FindObject is the control that
 * binds to these values through itself and closes its DXWindow with a dialog result. After the
 * window returns, the caller reads the chosen item from the same event args object. In XdSpa mode
 * the virtual keyboard opens when the search panel gets focus.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using RalnoRa.Framework;
using RalnoRa.UI.Utils;
using RalnoRa.Utils;

namespace RalnoRa.UI.Views.CustomControls
{
    public class FindObjectEventArgs : EventArgs
    {
        /// <summary>
        /// Explicit columns take priority. Otherwise the columns are built from the runtime type of
        /// the first element, using its in-detail columns, and each one is reset to its default
        /// visibility. For example, a list of two customer objects with no columns gives the
        /// customer type's in-detail columns. If the list is null or empty and no columns are
        /// given, Columns stays null.
        /// </summary>
        public FindObjectEventArgs(IList list, bool xdSpa, ObservableCollection<Column> columns = null, string stringToSearch = null)
        {
            _list = list;
            _xdSpa = xdSpa;
            _stringToSearch = stringToSearch;
            if (columns != null)
            {
                _columns = columns;
            }
            else if (_list != null && _list.Count > 0)
            {
                _columns = _list[0].GetType().GetColumns(BrowsableFlagTypes.InDetail);

                foreach (Column c in _columns)
                {
                    c.Visible = c.VisibleDefault;
                }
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
        /// This is the result slot. It is written through FindObject.Obj and read by the caller
        /// once the dialog has closed.
        /// </summary>
        public Object Obj { get; set; }

        public bool XdSpa
        {
            get { return _xdSpa; }
        }

		private string _stringToSearch;

		public string StringToSearch
		{
			get { return _stringToSearch; }
		}

	}

    public partial class FindObject : UserControl
    {
        private DXWindow _window;
        private FindObjectEventArgs _evt;

        /// <summary>
        /// The search of evt's list shown in window: the row chosen (OK or a double-click) goes back in evt.Obj and
        /// the window closes with true; Cancel closes it with false.
        /// </summary>
        public FindObject(DXWindow window, FindObjectEventArgs evt)
        {
            _window = window;
            _evt = evt;
            // The DataContext is set before InitializeComponent, so markup bindings resolve
            // against this control's forwarding properties as soon as they are created.
            DataContext = this;
            InitializeComponent();
        }

        public IList List
        {
            get { return _evt.List; }
        }

        public ObservableCollection<Column> Columns
        {
            get { return _evt.Columns; }
        }

        public bool XdSpa
        {
            get { return _evt.XdSpa; }
        }

		public string StringToSearch
		{
			get { return _evt.StringToSearch; }
		}

		/// <summary>
		/// Get and set both go straight to _evt, so a value stored here is the one the event args'
		/// owner sees.
		/// </summary>
		public Object Obj
        {
            get { return _evt.Obj; }
            set { _evt.Obj = value; }
        }



        /// <summary>
        /// A double-click on a row confirms in the same way as the OK button.
        /// </summary>
        private void Row_DoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            _window.DialogResult = true;
            _window.Close();
        }

        /// <summary>
        /// The keyboard opens automatically only in XdSpa mode.
        /// </summary>
        private void SearchPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_evt.XdSpa)
            {
                VirtualKeyboard.Open();
            }
        }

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
        /// The explicit keyboard button opens the keyboard whether or not XdSpa is set.
        /// </summary>
        private void Keyboard_button_Click(object sender, MouseButtonEventArgs e)
		{
            VirtualKeyboard.Open();
		}
	}
}
