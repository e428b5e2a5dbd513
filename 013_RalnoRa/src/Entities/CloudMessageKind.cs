/*
 * Message kinds numbered 0 to 12; None is the default, and each result value (6, 8) directly
 * follows its counterpart (5, 7).
 */
namespace RalnoRa.Entities
{
    public enum CloudMessageKind
    {
        None = 0,
        SyncStarted = 1,
        SyncEnded = 2,
        SyncError = 3,
        RequestSync = 4,
        TableSync = 5,
        TableSyncResult = 6,
        EntitiesSync = 7,
        EntitiesSyncResult = 8,
        RequestEntity = 9,
        SendEntity = 10,
        AlreadyConnected = 11,
        ValidateEntity = 12
    }
}
