/*
 * A menu item identifier enum and an abstract factory that builds a menu item's view from a view
 * model.
 */
namespace RalnoRa.Framework
{
    public enum CustomMenuItemIdentifier
    {
        DocumentIdentifier = 1
    }

    public abstract class CustomMenuItemViewFactory
    {
        public abstract object Create(ViewModelBase dataContext);
    }
}
