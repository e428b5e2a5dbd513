using System.Threading.Tasks;
using RalnoRa.Data;

namespace XRest
{
    /// <summary>
    /// The follow-up file for an ERP that a day close starts beside the closing and waits for. Nothing in the
    /// product names such an ERP's settings or the file's format, so none is made and the task ends at once.
    /// </summary>
    public static class FollowUpFileFunctions
    {
        public static Task VerifyAndCreateFollowUpErp(DbUniversal context)
        {
            return Task.CompletedTask;
        }
    }
}
