/*
 * Records one handheld action for duplicate detection, paired with the error code it ended with.
 */
using System;
using RalnoRa.Entities;

namespace XRest
{
    partial class MobileOperations
    {
        class MobileActionProcessingStatus
        {
            public Tuple<string, string> Key { get; }
            /// <summary>
            /// Stays 0 unless CloseAccountsParseException stores one of the codes 1201 to 1204.
            /// </summary>
            public int CodeId { get; set; }

            public MobileActionProcessingStatus(string token, MobileAction action)
            {
                // An empty or null Guid falls back to the numeric Id, so actions without a Guid
                // are still told apart by Id within a token.
                Key = new Tuple<string, string>(token, string.IsNullOrEmpty(action.Guid) ? action.Id.ToString() : action.Guid);
            }
        }
    }
}
