/*
 * Narrows IView's ViewModel to the view model subtype VM.
 */
namespace RalnoRa.Framework
{
    public interface IView<VM> : IView where VM : ViewModelBase
    {
        VM ViewModel { get; }
    }
}
