/*
 * Holds shared types: app ids, the kinds of update step, the per-step progress report, and
 * process-wide values passed between the updater and its caller.
 */
namespace XDUpdaterLibrary
{
    public enum AppDescriptor
    {
        XDWebAPI = 1,
        XDPlusXDGC = 2,
    }

    public enum OperationType
    {
        Update,
        FileDeletion,
        DirectoryDeletion,
        DirectoryCreation,
        Rollback,
    }

    public struct GeneralUpdate
    {
        public string CurrentUpdateOperation;
        public int CurrentUpdateOperationStep;
        public int TotalUpdateOperationSteps;
        public OperationType OperationType;
    }

    public static class PassthroughArguments
    {
        public static string IniFile;
        public static string LicFile;
        /// <summary>
        /// Update sets this to the server version after a successful run and to 0 after a rollback.
        /// </summary>
        public static int ServerVersion = 0;
        // The update server's address, ending in /api; null keeps XDUpdaterAPI's own.
        public static string BaseUrl;
    }
}
