/*
 * An abstract factory that builds a view object for a ViewModelBase data context.
 */
namespace RalnoRa.Framework
{
    public abstract class CustomMenuItemViewFactory
    {
        public abstract object Create(ViewModelBase dataContext);
    }
}
