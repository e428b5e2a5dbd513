// Stand-in for the SolitaireGames card game library (not served): a game library is not rebuilt; the casino view is a
// plain WPF control holding its model, and the model keeps nothing between sessions.
using System.Windows.Controls;

namespace SolitaireGames.Casino
{
    /// <summary>The casino's state: loaded when the screen opens, saved when it closes.</summary>
    public class CasinoViewModel
    {
        public static CasinoViewModel Load() => new CasinoViewModel();

        public void Initialise()
        {
        }

        public void Save()
        {
        }
    }

    /// <summary>The casino screen, showing its model.</summary>
    public class CasinoView : UserControl
    {
        public CasinoViewModel CasinoViewModel
        {
            get => DataContext as CasinoViewModel;
            set => DataContext = value;
        }
    }
}
