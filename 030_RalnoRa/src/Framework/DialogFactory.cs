using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Shows a dialog the core asks for by name (Services.GenericDialogFactoryService): the program
    /// registers one factory per dialog. Both return the dialog's result, null when it was closed.
    /// </summary>
    public abstract class DialogFactory
    {
        public abstract bool? ShowDialog(object info, out object result);

        /// <summary>Shows the control of the class named by <paramref name="fullClassName"/>.</summary>
        public abstract bool? ShowDialog(string fullClassName, object info, out object result, string title = null);
    }

    /// <summary>
    /// The card a search result of one type is shown with in the main search box
    /// (Services.SearchItemCardFactoryService), and what choosing it does.
    /// </summary>
    public abstract class SearchItemCardFactory
    {
        public abstract object GetDataTemplate();

        /// <summary>The command run with the chosen result; none by default.</summary>
        public virtual DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return null;
        }
    }

    /// <summary>The card a notification of one type is shown with (Services.NotificationCardFactoryService).</summary>
    public abstract class NotificationCardFactory
    {
        public abstract object GetDataTemplate(BaseNotification notification);
    }
}
