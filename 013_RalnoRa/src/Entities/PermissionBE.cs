namespace RalnoRa.Entities
{
    /// <summary>The keys of user permissions that the programs check by name (User.CheckActionPermission).</summary>
    public static class PermissionBE
    {
        public static class Action
        {
            /// <summary>A retail (POS) user may open the back office.</summary>
            public const string xdRetail_showBackoffice = "xdRetail_showBackoffice";
        }
    }
}
