using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The find (Ctrl+F) and replace (Ctrl+H) window of a script or query editor: finds the next
    /// match after the selection (from the start again at the end), replaces the selected match,
    /// or every match. One replace window is open at a time (TheDialog).
    /// </summary>
    public class FindReplaceTextEditorView : Window
    {
        private readonly AvalonTextEditor _editor;
        private readonly TextBox _find = new TextBox();
        private readonly TextBox _replace = new TextBox();
        private readonly CheckBox _matchCase = new CheckBox { Content = "Match case", Margin = new Thickness(0, 6, 0, 0) };

        public FindReplaceTextEditorView(AvalonTextEditor editor) : this(editor, false)
        {
        }

        private FindReplaceTextEditorView(AvalonTextEditor editor, bool replace)
        {
            _editor = editor;
            Title = replace ? "Replace" : "Find";
            Owner = GetWindow(editor);
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new Label { Content = "Find" });
            panel.Children.Add(_find);
            if (replace)
            {
                panel.Children.Add(new Label { Content = "Replace with" });
                panel.Children.Add(_replace);
            }
            panel.Children.Add(_matchCase);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(NewButton("Find next", FindNext));
            if (replace)
            {
                buttons.Children.Add(NewButton("Replace", ReplaceSelected));
                buttons.Children.Add(NewButton("Replace all", ReplaceAll));
            }
            panel.Children.Add(buttons);
            Content = panel;
        }

        public static FindReplaceTextEditorView TheDialog { get; private set; }

        /// <summary>
        /// Opens the replace window over this editor, closing the one already open.
        /// </summary>
        public static void ShowForReplace(AvalonTextEditor editor)
        {
            CloseTheDialog();
            TheDialog = new FindReplaceTextEditorView(editor, true);
            TheDialog.Show();
        }

        public static void CloseTheDialog()
        {
            TheDialog?.Close();
            TheDialog = null;
        }

        private static Button NewButton(string caption, Action action)
        {
            var button = new Button { Content = caption, MinWidth = 80, Margin = new Thickness(2) };
            button.Click += (sender, e) => action();
            return button;
        }

        private StringComparison Comparison => _matchCase.IsChecked == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        private void FindNext()
        {
            string text = _editor.Text;
            if (string.IsNullOrEmpty(_find.Text))
                return;
            int index = text.IndexOf(_find.Text, Math.Min(_editor.SelectionStart + _editor.SelectionLength, text.Length), Comparison);
            if (index < 0)
                index = text.IndexOf(_find.Text, Comparison);
            if (index >= 0)
                _editor.Select(index, _find.Text.Length);
        }

        private void ReplaceSelected()
        {
            int start = _editor.SelectionStart;
            if (_editor.SelectionLength > 0 && string.Equals(_editor.Text.Substring(start, _editor.SelectionLength), _find.Text, Comparison))
            {
                _editor.Text = _editor.Text.Remove(start, _editor.SelectionLength).Insert(start, _replace.Text);
                _editor.Select(start, _replace.Text.Length);
            }
            FindNext();
        }

        private void ReplaceAll()
        {
            if (!string.IsNullOrEmpty(_find.Text))
                _editor.Text = Regex.Replace(_editor.Text, Regex.Escape(_find.Text), _replace.Text.Replace("$", "$$"), _matchCase.IsChecked == true ? RegexOptions.None : RegexOptions.IgnoreCase);
        }
    }
}
