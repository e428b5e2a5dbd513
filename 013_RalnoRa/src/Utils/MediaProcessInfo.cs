namespace RalnoRa.Utils
{
    /// <summary>
    /// A custom alert sound of a delivery platform, kept in its config: the sound file, how many
    /// times it plays, and the tag AlertSystem plays it by.
    /// </summary>
    public class MediaProcessInfo
    {
        public string AbsolutePath { get; set; }
        public int Repetitions { get; set; }
        public string SoundSystemTag { get; set; }
    }
}
