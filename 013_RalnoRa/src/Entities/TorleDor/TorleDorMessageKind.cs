namespace RalnoRa.Entities.TorleDor
{
    /// <summary>
    /// Outcome carried by a TorleDor message.
    /// </summary>
    public enum TorleDorMessageKind
    {
        None = 0,
        Success = 1,
        Failed = 2,
        NoPermission = 3,
        TableEmpty = 4,
        TableInUse = 5,
        TableInactive = 6,
        TableHasAlreadyBeenUsed = 7
    }
}
