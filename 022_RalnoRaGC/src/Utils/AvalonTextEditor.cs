/*
 * Wraps the AvalonEdit editor so its text can be data-bound. A DocumentText dependency property
 * mirrors the editor's Text. A bound value flows through the change callback into Text, and edits
 * flow back out through OnTextChanged, which also raises PropertyChanged.
 */
using ICSharpCode.AvalonEdit;
using System;
using System.Windows;
using System.ComponentModel;

namespace RalnoRa.GC.Utils
{
    public class AvalonTextEditor : ICSharpCode.AvalonEdit.TextEditor, INotifyPropertyChanged
    {
        public static DependencyProperty DocumentTextProperty =
            DependencyProperty.Register("DocumentText", typeof(String), typeof(AvalonTextEditor),
            new PropertyMetadata(new PropertyChangedCallback((obj, args) =>
            {
                var aobj = (AvalonTextEditor)obj;
                // This comparison ends the round trip: setting Text fires OnTextChanged, which
                // writes the same value back into the property, and the callback then finds the
                // two equal.
                if (aobj.DocumentText != (string) args.NewValue)
                    aobj.DocumentText = (String)args.NewValue;
            })));

        public string DocumentText
        {
            get => base.Text;
            set => base.Text = value;
        }


        protected override void OnTextChanged(EventArgs e)
        {
            // SetCurrentValue keeps any binding on DocumentText in place, where SetValue would
            // replace a local binding.
            this.SetCurrentValue(AvalonTextEditor.DocumentTextProperty, this.Text);
            this.RaisePropertyChanged("DocumentText");
            base.OnTextChanged(e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
