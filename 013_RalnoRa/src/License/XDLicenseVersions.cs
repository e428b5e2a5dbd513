namespace RalnoRa.License
{
    /// <summary>
    /// Licence file generations. Each later one signs more fields, so the members are compared in order.
    /// </summary>
    public enum XDLicenseVersions
    {
        VERSION_1 = 1,
        VERSION_2 = 2,
        VERSION_3 = 3,
        VERSION_4 = 4
    }
}
