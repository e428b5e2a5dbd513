namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// A filter saved for a list or grid (stored as a FilterAndViewSettings of its screen): the
    /// filter expression, who made it and who may use it.
    /// </summary>
    public class Filter
    {
        public string FilterID { get; set; }
        public string Description { get; set; }
        public string FilterString { get; set; }
        public int PermissionType { get; set; }
        public int UserCreation { get; set; }
    }
}
