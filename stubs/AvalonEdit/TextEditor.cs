// Stand-in for AvalonEdit's text editor (ICSharpCode.AvalonEdit, not served): a plain WPF control that holds its text
// and tells when it changes; it draws and edits nothing.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        string _text = string.Empty;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                OnTextChanged(EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;

        protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
    }
}
