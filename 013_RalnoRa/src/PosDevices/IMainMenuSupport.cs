namespace RalnoRa.PosDevices
{
    /// <summary>A card terminal driver that can open the terminal's own main menu.</summary>
    public interface IMainMenuSupport
    {
        void OpenMainMenu();
    }
}
