/*
 * Code-behind for a user control pairing a button editor with an AvalonTextEditor taken from its
 * resources. Clicking the default button opens a text dialog seeded with the current text, title,
 * header, size and highlighting. The text is written back only when the dialog is accepted. Ctrl+F
 * and Ctrl+H open find and replace windows for the editor, which are closed when the editor
 * unloads.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System;
using RalnoRa.GC.Views;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Utils
{
    public partial class MyEditorDev : UserControl
    {
        public static DependencyProperty ButtonEditControlProperty =
            DependencyProperty.Register("ButtonEditControl", typeof(ButtonEdit), typeof(MyEditorDev));

        public static DependencyProperty AvalonTextEditorControlProperty =
            DependencyProperty.Register("AvalonTextEditorControl", typeof(AvalonTextEditor), typeof(MyEditorDev));

        private AvalonTextEditor _avalonTextEditorControl;
        public AvalonTextEditor AvalonTextEditorControl => _avalonTextEditorControl;

        public bool AllowEmpty { get; set; }
        public bool AllowPopupResize { get; set; }
        public double PopupWidth { get; set; }
        public double PopupHeight { get; set; }
        public string PopupTitle { get; set; }
        public string PopupHeader { get; set; }
        public bool OpenMaximized { get; set; }

        FindReplaceTextEditorView findReplaceView;

        public MyEditorDev()
        {
            InitializeComponent();

            // InitializeComponent runs first so the resource named "AvalonTextEditor" is loaded;
            // the cast fails if that resource is missing or of another type.
            _avalonTextEditorControl = (AvalonTextEditor)FindResource("AvalonTextEditor");

            // Both inner controls are exposed through dependency properties so XAML bindings can
            // reach them.
            SetValue(ButtonEditControlProperty, ButtonEditControl);
            SetValue(AvalonTextEditorControlProperty, AvalonTextEditorControl);

            ButtonEditControl.DefaultButtonClick += ButtonEditControl_DefaultButtonClick;
            _avalonTextEditorControl.Unloaded += _avalonTextEditorControl_Unloaded;
        }

        private void _avalonTextEditorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Closes both the window kept from the last Ctrl+F and the shared dialog, so neither
            // stays open for an editor that has gone.
            if (findReplaceView != null)
            {
                findReplaceView.Close();
            }

            if (FindReplaceTextEditorView.TheDialog != null)
                FindReplaceTextEditorView.CloseTheDialog();
        }

        private void ButtonEditControl_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            var dialog = new TextDevRequestView(new TextDevRequestViewArgs()
            {
                Validate = !AllowEmpty,
                CurrentText = AvalonTextEditorControl.DocumentText,
                WindowTitle = PopupTitle,
                Header = PopupHeader,
                Width = PopupWidth,
                Height = PopupHeight,
                AllowResize = AllowPopupResize,
                IsMaximized = OpenMaximized,
                IHighlightingDefinition = AvalonTextEditorControl.SyntaxHighlighting
            });

            if (dialog.ShowDialog() == true)
            {
                AvalonTextEditorControl.DocumentText = dialog.Text;
            }
        }

        private void AvalonTextEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers are compared with ==, so Ctrl must be the only modifier held: Ctrl+Shift+F
            // opens nothing.
            if (e.Key == Key.F  && Keyboard.Modifiers == ModifierKeys.Control) {
                // Each Ctrl+F opens a new window, and findReplaceView keeps the latest one.
                findReplaceView = new FindReplaceTextEditorView(_avalonTextEditorControl);
                findReplaceView.Show();
            }
            else if (e.Key == Key.H && Keyboard.Modifiers == ModifierKeys.Control)
            {
                FindReplaceTextEditorView.ShowForReplace(_avalonTextEditorControl);
            }
        }
    }
}
