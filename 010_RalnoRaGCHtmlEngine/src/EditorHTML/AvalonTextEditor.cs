/*
 * Lets AvalonEdit's TextEditor bind its text through a dependency property with change
 * notification, in both directions. A bound value set on DocumentTextProperty runs the callback,
 * which copies it into Text. An edit raises OnTextChanged, which writes Text back into the
 * property and raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ICSharpCode.AvalonEdit;

namespace RalnoRa.GC.HtmlEngine.EditorHTML;

public class AvalonTextEditor : TextEditor, INotifyPropertyChanged
{

    #region [ Static Fileds ]
    public static DependencyProperty DocumentTextProperty = DependencyProperty.Register(nameof(DocumentText), typeof(string), typeof(AvalonTextEditor), new PropertyMetadata(new PropertyChangedCallback(delegate (DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        AvalonTextEditor textBox = (AvalonTextEditor)obj;
        // When OnTextChanged set the property, Text already equals the new value, so this check
        // stops an endless round trip.
        if (textBox.DocumentText != (string)args.NewValue)
        {
            textBox.DocumentText = (string)args.NewValue;
        }
    })));
    #endregion


    #region [ Public Property ]
    public string DocumentText
    {
        get { return Text; }
        set
        {
            Text = value;
        }
    }
    #endregion

    #region [ Protected Method ]
    protected override void OnTextChanged(EventArgs e)
    {
        // SetCurrentValue changes the value without removing a binding on the property, so edits
        // can flow back to the bound source.
        SetCurrentValue(DocumentTextProperty, Text);
        RaisePropertyChanged(nameof(DocumentText));
        base.OnTextChanged(e);
    }
    #endregion

    #region [ PropertyChanged ]
    public event PropertyChangedEventHandler PropertyChanged;

    public void RaisePropertyChanged(string info)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }
    #endregion
}
