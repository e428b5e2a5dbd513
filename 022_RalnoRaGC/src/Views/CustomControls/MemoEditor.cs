/*
 * Text editor whose default button opens a separate text entry dialog. Popup title, header, size,
 * resizing, maximized state and whether empty text is allowed are dependency properties, so XAML
 * can set or bind them. On click they are copied, with the current text and tab and return
 * settings, into the dialog arguments, and only an accepted dialog writes the edited text back to
 * EditValue.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace RalnoRa.GC.Views.CustomControls
{
    public class MemoEditor : ButtonEdit
    {
        /// <summary>
        /// AllowEmpty, AllowPopupResize and OpenMaximized default to true; width and height default
        /// to 0 and title and header to null.
        /// </summary>
        public static readonly DependencyProperty AllowEmptyProperty = DependencyProperty.Register(
           "AllowEmpty", typeof(bool), typeof(MemoEditor), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowPopupResizeProperty = DependencyProperty.Register(
           "AllowPopupResize", typeof(bool), typeof(MemoEditor), new PropertyMetadata(true));

        public static readonly DependencyProperty PopupWidthProperty = DependencyProperty.Register(
           "PopupWidth", typeof(double), typeof(MemoEditor));

        public static readonly DependencyProperty PopupHeightProperty = DependencyProperty.Register(
           "PopupHeight", typeof(double), typeof(MemoEditor));

        public static readonly DependencyProperty PopupTitleProperty = DependencyProperty.Register(
           "PopupTitle", typeof(string), typeof(MemoEditor));

        public static readonly DependencyProperty PopupHeaderProperty = DependencyProperty.Register(
           "PopupHeader", typeof(string), typeof(MemoEditor));

        public static readonly DependencyProperty OpenMaximizedProperty = DependencyProperty.Register(
          "OpenMaximized", typeof(bool), typeof(MemoEditor), new PropertyMetadata(true));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The default button and its click handler are attached only once the template has
            // been applied.
            AllowDefaultButton = true;
            DefaultButtonClick += MemoEditor_DefaultButtonClick;
        }

        private void MemoEditor_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Validate is the inverse of AllowEmpty, so disallowing empty text asks the dialog to
            // validate; EditValue is passed through a string cast.
            var args = new TextRequestViewArgs
            {
                Validate = !AllowEmpty,
                CurrentText = (string)EditValue,
                WindowTitle = PopupTitle,
                Header = PopupHeader,
                Width = PopupWidth,
                Height = PopupHeight,
                AllowResize = AllowPopupResize,
                AcceptsTab = AcceptsTab,
                AcceptsReturn = AcceptsReturn,
                IsMaximized = OpenMaximized
            };

            var view = new TextRequestView(args);

            // Cancelling or closing leaves EditValue unchanged; a null dialog result counts as
            // cancel here.
            if (view.ShowDialog() == true) { EditValue = view.Text; }
        }

        /// <summary>
        /// Plain CLR wrappers over the dependency properties registered above.
        /// </summary>
        public bool AllowEmpty
        {
            get { return (bool)GetValue(AllowEmptyProperty); }
            set { SetValue(AllowEmptyProperty, value); }
        }

        public bool AllowPopupResize
        {
            get { return (bool)GetValue(AllowPopupResizeProperty); }
            set { SetValue(AllowPopupResizeProperty, value); }
        }

        public double PopupWidth
        {
            get { return (double)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }

        public double PopupHeight
        {
            get { return (double)GetValue(PopupHeightProperty); }
            set { SetValue(PopupHeightProperty, value); }
        }

        public string PopupTitle
        {
            get { return (string)GetValue(PopupTitleProperty); }
            set { SetValue(PopupTitleProperty, value); }
        }

        public string PopupHeader
        {
            get { return (string)GetValue(PopupHeaderProperty); }
            set { SetValue(PopupHeaderProperty, value); }
        }

        public bool OpenMaximized
        {
            get { return (bool)GetValue(OpenMaximizedProperty); }
            set { SetValue(OpenMaximizedProperty, value); }
        }
    }
}
