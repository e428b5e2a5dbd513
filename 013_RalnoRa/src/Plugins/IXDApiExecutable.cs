using RalnoRa.Framework;

namespace RalnoRa.Plugins
{
    /// <summary>
    /// A function a plug-in adds to the POS's buttons (composed through MEF): it is offered in the
    /// button editor's function list under CommandKey when CanBeLoaded, and a button whose function
    /// is FunctionId runs ExecuteCommand with the button's parameter.
    /// </summary>
    public interface IXDApiExecutable
    {
        string FunctionId { get; }

        string CommandKey { get; }

        bool CanBeLoaded { get; }

        ICommand<CommandParameter> ExecuteCommand { get; }
    }
}
