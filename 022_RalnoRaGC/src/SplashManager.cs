namespace RalnoRa.GC
{
    /// <summary>
    /// Stand-in: the seasonal splash pictures ("specials") the maker's content service offers are
    /// not had here, so none is ever available and the built-in splash stays (see README).
    /// </summary>
    public class SplashManager
    {
        public void SetCurrentSplash()
        {
        }

        public bool SpecialsAvailable()
        {
            return false;
        }

        public void DownloadNewSplash()
        {
        }
    }
}
