/*
 * Base for accounting screens, each supplying import and export commands and a save operation.
 */
using RalnoRa.Utils;

namespace RalnoRa.Framework;

public abstract class AccountingViewModel : ViewModelBase
{
    public abstract DelegateCommand<CommandParameter> Import { get; }
    public abstract DelegateCommand<CommandParameter> Export { get; }
    public abstract void Save();
}
