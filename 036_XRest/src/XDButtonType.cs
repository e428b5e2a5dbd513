using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// The button kinds of the item screens, as the numbers of the matching ButtonType kinds: the screens cast one
    /// onto the other.
    /// </summary>
    public enum XDButtonType
    {
        Add = ButtonType.Add,
        ConfigurationCog = ButtonType.ConfigurationCog,
        Copy = ButtonType.Copy,
        Delete = ButtonType.Delete,
        Exit = ButtonType.Exit,
        Keyboard = ButtonType.Keyboard,
        New = ButtonType.New,
        Printer = ButtonType.Printer,
        Remove = ButtonType.Remove,
        Save = ButtonType.Save,
        Search = ButtonType.Search
    }
}
