namespace RalnoRa.Entities
{
    /// <summary>
    /// Version of the picture resource manager stamped on each stored resource
    /// (Resources.ManagerVersion). Rows from before the column existed read 1 (its default) and
    /// hold serialized bitmaps; the current manager stores encoded image streams.
    /// </summary>
    public class ResourceManagerConfig
    {
        public int ResourceManagerVersion { get; set; } = 2;
    }
}
