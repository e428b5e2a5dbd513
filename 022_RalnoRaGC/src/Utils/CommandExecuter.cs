using System.Windows;
using System.Windows.Input;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The command attached to an element and the parameter it runs with (TextButtonBox reads them
    /// when its button is clicked).
    /// </summary>
    public static class CommandExecuter
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(CommandExecuter));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(CommandExecuter));
    }
}
