/*
 * Holds a table's state and the UTC time that state was last stamped, refreshing the stamp on each
 * change unless a BlockCardAndCheckSubtotal state is still within its expiration window.
 */
namespace XRest
{
    internal class TorleDorTable : LockEnabledObject
    {
        private readonly int _expirationTimeInMinutes;

        public System.DateTime ChangeToCurrentStateAt { get; private set; }
        public TorleDorTableState State { get; private set; }
        public int TableId { get; private set; }

        public TorleDorTable(int tableId, int expirationTimeInMinutes)
        {
            ChangeToCurrentStateAt = System.DateTime.UtcNow;
            State = TorleDorTableState.None;
            TableId = tableId;
            _expirationTimeInMinutes = expirationTimeInMinutes;
        }

        public void UpdateState(TorleDorTableState newState, bool forceExpirationUpdate = false)
        {
            // The expiration check runs before the new state is assigned, so it tests the previous
            // state.
            UpdateExpiration(forceExpirationUpdate);
            State = newState;
        }

        public void UpdateExpiration(bool forceExpirationUpdate = false)
        {
            // With a 5-minute expiration, a BlockCardAndCheckSubtotal state held for 3 minutes
            // keeps its stamp; after 6 minutes, or when forced, the stamp resets.
            if (!forceExpirationUpdate &&
                State == TorleDorTableState.BlockCardAndCheckSubtotal &&
                (System.DateTime.UtcNow - ChangeToCurrentStateAt).TotalMinutes < _expirationTimeInMinutes)
            {
                return;
            }

            ChangeToCurrentStateAt = System.DateTime.UtcNow;
        }
    }
}
