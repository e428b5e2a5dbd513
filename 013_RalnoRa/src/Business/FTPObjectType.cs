namespace RalnoRa.Business
{
    /// <summary>
    /// Kind of an entry of an FTP folder listing.
    /// </summary>
    public enum FTPObjectType
    {
        File,
        Directory
    }
}
