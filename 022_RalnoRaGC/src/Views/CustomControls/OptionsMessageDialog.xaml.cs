/*
 * Modal dialog that lists MessageOption entries and hands back the user's pick in Selected. The
 * constructor works out display values the XAML binds to: icon column width, helper visibility and
 * font sizes relative to the default TextBlock size. With null or empty options it only sets a
 * flag, and OnSourceInitialized then closes the window. Return, or a click on a list item, closes
 * with DialogResult true; Escape or an Alt key closes with false only when cancelling is allowed.
 * When the window closes, a false result clears Selected, and a missing result shows a stop
 * message.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RalnoRa.Framework;

using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using XD = DevExpress.Xpf.Core.Native.LayoutHelper;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica interna para OptionsMessageDialog.xaml
    /// </summary>
    public partial class OptionsMessageDialog : DXWindow
    {
        /// <summary>
        /// Stays Collapsed unless at least one option has Helper text.
        /// </summary>
        Visibility _helperVisibility = Visibility.Collapsed;

        bool _forceClose;
        bool _allowCancel;
        
        string _caption;
        string _message;
        List<MessageOption> _options;
        MessageOption _selected;

        /// <summary>
        /// Stays 0, so no icon column takes space, unless some option has an icon; then it is 40.
        /// </summary>
        int _iconWidth;
        
        double _captionFontSize;
        double _messageFontSize;
        double _optionFontSize;
        double _helperFontSize;

        public OptionsMessageDialog(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected)
        {
            new DXToolWindow(this, new DXToolWindowStyle());

            if (options != null && options.Count > 0)
            {
                this.Owner = App.ContextWindow();
                _allowCancel = allowCancel;
                _caption = caption;
                _message = message;
                _options = options;
                if (!string.IsNullOrEmpty(title))
                {
                    this.Title = title;
                }

                // A null selection, or one not in the list, falls back to the first option.
                if (selected != null && options.Contains(selected))
                {
                    _selected = selected;
                }
                else
                {
                    _selected = options[0];
                }

                foreach (var option in options)
                {
                    if (!string.IsNullOrEmpty(option.Icon))
                    {
                        _iconWidth = 40;
                    }
                    if (!string.IsNullOrEmpty(option.Helper))
                    {
                        _helperVisibility = Visibility.Visible;
                    }
                }

                // A new TextBlock supplies the default font size. If that size is 12, the caption
                // and helper text get 13 and the message and options get 14.
                TextBlock txt = new TextBlock();
                
                _captionFontSize = txt.FontSize + 1;
                _messageFontSize = txt.FontSize + 2;
                _optionFontSize = txt.FontSize + 2;
                _helperFontSize = txt.FontSize + 1;
            }
            else
            {
                // InitializeComponent still runs below so the window can be built, then it is
                // closed in OnSourceInitialized.
                _forceClose = true;
            }

            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Closes before the base call, so the icon and close-button setup never runs for an
            // empty dialog.
            if (_forceClose)
            {
                this.Close();
                return;
            }
            
            SetFocusOnSelected();

            base.OnSourceInitialized(e);

            //Icon
            Image icon = (Image)XD.FindElementByName(this, OtherParts.Icon.ToString());
            icon.Visibility = System.Windows.Visibility.Visible;
            icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/XD_icon16.png", UriKind.Relative));

            // Without cancel, the title-bar close button is hidden so the user must choose an
            // option.
            if (!_allowCancel)
            {
                FrameworkElement btnClose = XD.FindElementByName(this, ButtonParts.CloseButton.ToString());
                if (btnClose != null)
                {
                    btnClose.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        #region Propierties

        public string Caption { get { return _caption; } }
        public string Message { get { return _message; } }
        public List<MessageOption> Options { get { return _options; } }
        public MessageOption Selected { get { return _selected; } set { _selected = value; } }
        public int IconWidth { get { return _iconWidth; } }
        public double CaptionFontSize { get { return _captionFontSize; } }
        public double MessageFontSize { get { return _messageFontSize; } }
        public double OptionFontSize { get { return _optionFontSize; } }
        public double HelperFontSize { get { return _helperFontSize; } }
        public Visibility HelperVisibility { get { return _helperVisibility; } }
        /// <summary>
        /// Collapsed when no option has helper text; otherwise Hidden, which keeps the helper
        /// area's space but does not draw it.
        /// </summary>
        public Visibility HelperAreaVisibility { get { return _helperVisibility != Visibility.Visible ? _helperVisibility : Visibility.Hidden; } }

        #endregion

        #region Methods

        /// <summary>
        /// ContainerFromItem returns null while the list item has not been generated; then focus
        /// stays where it is.
        /// </summary>
        private void SetFocusOnSelected()
        {
            if (_selected != null)
            {
                ListBoxItem item = OptionsList.ItemContainerGenerator.ContainerFromItem(_selected) as ListBoxItem;
                if (item != null)
                {
                    item.Focus();
                }
            }
        }

        #endregion

        #region Events & Handlers

        private void ItemUnderMouse(object sender, MouseEventArgs e)
        {
            IsItemUnderMouse();
        }

        /// <summary>
        /// Return always accepts the current selection. Escape, and keys pressed with Alt as the
        /// only modifier, are marked handled, except where both Key and SystemKey are F4. They
        /// close with false only when cancelling is allowed; otherwise they are swallowed.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DialogResult = true;
                this.Close();
                return;
            }
            if (e.Key == Key.Escape || (Keyboard.Modifiers == ModifierKeys.Alt && !(e.Key == Key.F4 && e.SystemKey == Key.F4)))
            {
                e.Handled = true;
                if (_allowCancel)
                {
                    DialogResult = false;
                    this.Close();
                    return;
                }
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }
        private void MouseClick(object sender, MouseButtonEventArgs e)
        {
            if (IsItemUnderMouse())
            {
                DialogResult = true;
                this.Close();
            }
        }
        /// <summary>
        /// Hit-tests at the mouse position and walks up the visual parents to the enclosing
        /// ListBoxItem. The item under the pointer becomes the selection and takes focus, so
        /// hovering selects and a click confirms. Returns false when the pointer is outside the
        /// list or not over an option.
        /// </summary>
        private bool IsItemUnderMouse()
        {
            if (OptionsList.IsMouseOver)
            {
                HitTestResult hitRes = VisualTreeHelper.HitTest(OptionsList, Mouse.GetPosition(OptionsList));

                if (hitRes != null)
                {
                    DependencyObject s = hitRes.VisualHit;
                    while (s != null && !(s is ListBoxItem))
                    {
                        s = VisualTreeHelper.GetParent(s);
                    }

                    var item = s as ListBoxItem;
                    if (item != null && item.Content is MessageOption)
                    {
                        if (item.Content != OptionsList.SelectedItem)
                        {
                            OptionsList.SelectedItem = item.Content;
                        }
                        SetFocusOnSelected();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Detaches the mouse handlers from OptionsList. A true result keeps the selection; a
        /// missing result shows a stop message and also keeps it; only a false result clears
        /// _selected, so callers read a cancel as a null Selected.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.OptionsList.MouseMove -= ItemUnderMouse;
            this.OptionsList.PreviewMouseLeftButtonDown -= MouseClick;

            if (this.DialogResult.HasValue)
            {
                if (this.DialogResult.GetValueOrDefault())
                    return;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(41178), Language.Translate(41179));
                return;
            }

            this._selected = null;
        }


        #endregion

    }
}
