/*
 * A DevExpress button editor used as a search box. It drops the default button and shows a single
 * search button, and both that button and the Return key run Command with CommandParameter.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using DevExpress.Xpf.Editors;
using System.Windows.Input;

namespace RalnoRa.GC.Utils
{
    public class BarSearchItem : ButtonEdit
    {
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(BarSearchItem));
        public static DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(Object), typeof(BarSearchItem));


        public BarSearchItem()
        {
            AllowDefaultButton = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The button copies Command and CommandParameter as they are when the template is
            // applied; later changes reach it only when the template is applied again.
            this.Buttons = new ButtonInfoCollection()
            {
                new ButtonInfo()
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search,
                    Command = this.Command,
                    CommandParameter = this.CommandParameter
                }
            };
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Return runs the command directly rather than through the button; every other key
            // keeps the editor's default handling.
            if (e.Key == Key.Return)
            {
                this.Command.Execute(this.CommandParameter);
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
