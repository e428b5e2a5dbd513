/*
 * Base class for controls shown inside a BarCustomPopupItem popup, whose four properties that
 * editor binds to its own. A subclass edits the value through EditValue and calls ClosePopup or
 * Execute to close the popup or run the editor's command. The CLR setters also raise
 * PropertyChanged for code listening to this control directly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public abstract class CustomPopupBaseContent : UserControl, INotifyPropertyChanged
    {
        public static DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(Object), typeof(CustomPopupBaseContent));
        public static DependencyProperty ClosePopupCommandProperty = DependencyProperty.Register("ClosePopupCommand", typeof(ICommand), typeof(CustomPopupBaseContent));
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CustomPopupBaseContent));
        public static DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(CommandParameter), typeof(CustomPopupBaseContent));


        /// <summary>
        /// Only assignments through this setter raise PropertyChanged; values arriving through the
        /// binding go straight to the dependency property.
        /// </summary>
        public Object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set
            {
                SetValue(EditValueProperty, value);
                RaisePropertyChanged("EditValue");
            }

        }

        public CommandParameter CommandParameter
        {
            get { return (CommandParameter)GetValue(CommandParameterProperty); }
            set
            {
                SetValue(CommandParameterProperty, value);
                RaisePropertyChanged("CommandParameter");
            }
        }

        public void ClosePopup()
        {
            // Does nothing when no close command is bound; otherwise passes PopupCloseMode.Normal
            // as the command parameter.
            ICommand command = GetValue(ClosePopupCommandProperty) as ICommand;
            if (command != null)
            {
                command.Execute(PopupCloseMode.Normal);
            }
        }

        public void Execute()
        {
            ICommand command = GetValue(CommandProperty) as ICommand;
            if (command != null)
            {
                // The parameter is read from the dependency property, so it is the value the
                // editor bound here; nothing runs when no command is bound.
                command.Execute(GetValue(CommandParameterProperty));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
            }
        }
        
    }
}
