/*
 * Decides whether a board (a table or card) may be transacted or opened, finds the active series
 * discount that covers it, resets a board to closed, and manages exclusive board locks between
 * terminals. Card checks combine the global lists GlobalVars.GlobalListSeriesDiscount and
 * GlobalListAllBoards with the board's stored status read through SaleZoneAreaObjectProvider. Each
 * lock method first asks GetActiveLockType whether locking is on and then hands the work to the
 * provider. A static LongDurationLocks list records boards held under a lock group, and ordinary
 * releases leave those boards locked until their group or board is turned off.
 */
using System.Linq;
using RalnoRa.Utils;
using System;
using RalnoRa.Entities;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Data.Providers;
using System.Threading;
using RalnoRa.License;

namespace RalnoRa.Business
{
    public class TableManager
    {
        /// <summary>
        /// Context for the providers that CloseBoard and its overloads create for each call.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Lock mode from GetActiveLockType; the lock methods only compare it with NoLock, so
        /// permanent and temporary locks take the same path here.
        /// </summary>
        private enum EnumLockType { NoLock, LockPermanent, LockTemporary }

        /// <summary>
        /// A table's state as the opening of a table reads it, in the values of BoardStatus (the
        /// table's stored Status): Closed is a table not in use (a new table is written Closed),
        /// Unavailable one that may not be opened (a used card of a series that opens once),
        /// Reserved one kept for a reservation, PreOrder one where an order is being taken, Hold
        /// one whose account is held for payment.
        /// </summary>
        public enum Status
        {
            Available = BoardStatus.NeverOpened,
            Occupied = BoardStatus.WithMovement,
            Closed = BoardStatus.Closed,
            Hold = BoardStatus.SubTotal,
            PreOrder = BoardStatus.Activated,
            Unavailable = BoardStatus.Disabled,
            Reserved = BoardStatus.StandBy
        }
        private static TableManager _instance;
        /// <summary>
        /// Static, so every TableManager shares it, whatever context it was built with; a board
        /// recorded through one instance is also skipped by releases made through another.
        /// </summary>
        private static readonly LongDurationLocks _locksOfLongDuration = new LongDurationLocks();
        /// <summary>
        /// Built once on the constructor's context and used for reads and for all lock calls.
        /// </summary>
        private readonly SaleZoneAreaObjectProvider _saleZoneAreaObjectProvider;

        public TableManager() : this(Db.CurrentDatabase)
        {
        }

        public TableManager(DbUniversal context)
        {
            _currentDb = context;
            _saleZoneAreaObjectProvider = new SaleZoneAreaObjectProvider(context);
        }

        /// <summary>
        /// Lazily builds one instance on Db.CurrentDatabase; instances built with the public
        /// constructors are separate objects but share _locksOfLongDuration.
        /// </summary>
        public static TableManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TableManager();
            }
            return _instance;
        }

        /// <summary>
        /// Restricts cards only when the terminal allows unlimited tables: it then refuses when
        /// series-only mode is on and no active series covers the board, or when
        /// VerifyCardActivated refuses it. In every other case it returns true.
        /// </summary>
        public bool CanTransactCard(SaleZoneAreaObjectBE saleZoneAreaObjectBe)
        {
            if (IniFile.TerminalConfiguration.UnlimitedNumberTables)
            {
                if ((GlobalVars.GlobalSerieCardsOnly && GetSeriesDiscountForTable(saleZoneAreaObjectBe) == null) || !VerifyCardActivated(saleZoneAreaObjectBe.Id))
                {
                    return false;
                }
            }
            return true;
        }

        public bool VerifyCardActivated(int boardNumber)
        {
            // Outside XDPoS, or with no series defined, every board counts as activated.
            if (SolroMex.XDProgram != XDProg.XDPoS) return true;
            if (GlobalVars.GlobalListSeriesDiscount == null || GlobalVars.GlobalListSeriesDiscount.Count == 0)
            {
                return true;
            }
            // Declared outside the try so the fallback after the catch can still see whether a
            // series matched.
            SeriesDiscountBE item = null;
            try
            {
                item = GetSeriesDiscountForTable(boardNumber);
                if (item != null)
                {
                    // A series reserved to tables, or one that does not require initialized cards,
                    // accepts the card without reading the stored status.
                    if (item.ReservedToTables)
                    {
                        return true;
                    }
                    if (!item.InitializedCardsOnly)
                    {
                        return true;
                    }
                }
                var saleZoneAreaObjectBe = _saleZoneAreaObjectProvider.Get(boardNumber);
                if (saleZoneAreaObjectBe != null)
                {
                    // Activated, WithMovement, SubTotal and Closed are accepted; NeverOpened,
                    // Disabled and StandBy fall through to the fallback below.
                    if (saleZoneAreaObjectBe.Status == Convert.ToInt32(BoardStatus.Activated) || saleZoneAreaObjectBe.Status == Convert.ToInt32(BoardStatus.WithMovement) ||
                        saleZoneAreaObjectBe.Status == Convert.ToInt32(BoardStatus.SubTotal) || saleZoneAreaObjectBe.Status == Convert.ToInt32(BoardStatus.Closed))
                    {
                        // A Closed card whose series requires initialized cards has not been
                        // activated yet, so it is refused.
                        if (item != null && item.InitializedCardsOnly && saleZoneAreaObjectBe.Status == Convert.ToInt32(BoardStatus.Closed))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (Exception moExc)
            {
                Log.Write(moExc);
            }
            // Reached when the board is not stored, its status is not accepted, or an exception
            // was logged. Only a board covered by no series passes, and only while series-only
            // mode is off; for example, a StandBy board with no series and GlobalSerieCardsOnly
            // false returns true.
            if (item == null && !GlobalVars.GlobalSerieCardsOnly)
            {
                return true;
            }
            return false;
        }

        public SeriesDiscountBE GetSeriesDiscountForTable(int boardNumber)
        {
            SeriesDiscountBE seriesDiscountBE;
            // SingleOrDefault throws if two boards in the global list share the id.
            var saleZoneAreaObjectBe = (GlobalVars.GlobalListAllBoards == null) || (GlobalVars.GlobalListAllBoards.Count <= 0) ? null : GlobalVars.GlobalListAllBoards.SingleOrDefault(o => o.Id == boardNumber);
            if (saleZoneAreaObjectBe == null)
            {
                // A board missing from the global list is looked up through a stub that carries
                // only its Id.
                saleZoneAreaObjectBe = new SaleZoneAreaObjectBE { Id = boardNumber };
            }
            seriesDiscountBE = GetSeriesDiscountForTable(saleZoneAreaObjectBe);
            return seriesDiscountBE;
        }

        /// <summary>
        /// Returns the first active series that matches, or null when the list or board is null,
        /// nothing matches, or an exception is logged. Example: board 150 with no CardSerieId and
        /// an active series covering 100 to 199 returns that series.
        /// </summary>
        public SeriesDiscountBE GetSeriesDiscountForTable(SaleZoneAreaObjectBE szao)
        {
            try
            {
                SeriesDiscountBE si = null;
                if (GlobalVars.GlobalListSeriesDiscount != null && szao != null)
                {
                    // A card tied to a series is matched by that series' Id alone; any other board
                    // is matched by its number falling inside StartSerie to EndSerie, both ends
                    // included.
                    if (szao.CardSerieId > 0)
                        si = GlobalVars.GlobalListSeriesDiscount.Find(o => (o.Id == szao.CardSerieId) && o.Active);
                    else
                        si = GlobalVars.GlobalListSeriesDiscount.Find(o => ((szao.Id >= o.StartSerie) && (szao.Id <= o.EndSerie) && o.Active));
                }
                return si;
            }
            catch (Exception moExc)
            {
                Log.Write(moExc);
                return null;
            }
        }

        /// <summary>
        /// Loads the stored board; a number with no stored board leaves boardBE null, which the
        /// reset below cannot handle, so the board must exist.
        /// </summary>
        public void CloseBoard(int boardNumber)
        {
            var provider = new SaleZoneAreaObjectProvider(_currentDb);
            var boardBE = provider.Get(boardNumber);
            CloseBoard(boardBE,provider);
        }

        public void CloseBoard(SaleZoneAreaObjectBE boardBE)
        {
            CloseBoard(boardBE, null);
        }

        /// <summary>
        /// Resets the board to an empty Closed state, clearing totals, persons, customer and both
        /// linked object ids, stamps LogoutDate with the local time, and saves it.
        /// </summary>
        private void CloseBoard(SaleZoneAreaObjectBE boardBE, SaleZoneAreaObjectProvider provider)
        {
            boardBE.Status = Convert.ToInt32(BoardStatus.Closed);
            boardBE.Discount = 0;
            boardBE.Total = 0.00m;
            boardBE.SubTotalReference = string.Empty;
            boardBE.InvoiceObs = string.Empty;
            boardBE.NumberPersons = 0;
            boardBE.FreeTable = false;
            boardBE.LogoutDate = DateTime.Now;
            boardBE.CustomerKeyId = "0";
            boardBE.SaleZoneAreaObjectId1 = 0;
            boardBE.SaleZoneAreaObjectId2 = 0;
            if (provider == null)
            {
                provider = new SaleZoneAreaObjectProvider(_currentDb);
            }
            DataOperationsManager.Save(provider, boardBE, false);
        }

        /// <summary>
        /// The checks run in order: the number must fall in a board zone range, a missing board row
        /// is created and saved, an inactive board is refused, and under XDPoS the card must pass
        /// VerifyCardActivated. A call can therefore insert a row even when it returns false.
        /// </summary>
        public bool CheckIfTableIsAvaiable(DbUniversal dataContext, int tableNumber)
        {
            bool isAvailable = true;
            var sop = new SaleZoneAreaObjectProvider(dataContext);
            var bzp = new BoardZoneProvider(dataContext);
            if (!bzp.VerifyIfExistInRange(tableNumber))
            {
                return false;
            }
            if (!sop.Exists(tableNumber))
            {
                DataOperationsManager.Save(sop, new SaleZoneAreaObjectBE { Id = tableNumber }, true);
            }
            if (sop.IsBoardInactive(tableNumber))
            {
                return false;
            }
            if (SolroMex.XDProgram == XDProg.XDPoS)
            {
                isAvailable = VerifyCardActivated(tableNumber);
            }
            return isAvailable;
        }

        public SaleZoneAreaObjectBE Get(int saleZoneAreaObjectId)
        {
            return _saleZoneAreaObjectProvider.Get(saleZoneAreaObjectId);
        }

        private EnumLockType GetActiveLockType()
        {
            // Exclusive boards give permanent locks unless this is XDPoS with unlimited tables;
            // that case falls through and may still get temporary locks when TorleDor is active.
            if (GlobalVars.GlobalXConfigBE?.ExclusiveBoards == true)
            {
                if (!IniFile.TerminalConfiguration.UnlimitedNumberTables || SolroMex.XDProgram != XDProg.XDPoS)
                {
                    return EnumLockType.LockPermanent;
                }
            }

            if (GlobalVars.IsTorleDorActive && SolroMex.XDProgram == XDProg.XDPoS)
            {
                return EnumLockType.LockTemporary;
            }

            return EnumLockType.NoLock;
        }

        /// <summary>
        /// Clears every lock this terminal holds through the provider, passing the current
        /// long-duration list; ignoreLockType forces the clear even when locking is off.
        /// </summary>
        public void MarkBoardExclusivityClearLocksIfLocksAreEnabled(int terminal, bool ignoreLockType = false)
        {
            if (ignoreLockType || GetActiveLockType() != EnumLockType.NoLock)
            {
                _saleZoneAreaObjectProvider.MarkBoardExclusivityClearAllLocksForThisTerminal(terminal, _locksOfLongDuration.ToList(false));
            }
        }

        /// <summary>
        /// Board 0 is never locked, and with locking off the call succeeds without doing anything.
        /// When the provider refuses the lock it returns false and records nothing; after a lock
        /// succeeds, a positive lockGroupId adds the board to the long-duration list.
        /// </summary>
        public bool MarkBoardExclusivityIfLocksAreEnabled(int boardNumber,
                                                          int terminal,
                                                          bool releaseAllLocksForTerminalBeforeSettingNewLock = true,
                                                          int lockGroupId = 0,
                                                          bool allowReentrantLock = true)
        {
            if (GetActiveLockType() != EnumLockType.NoLock && boardNumber != 0)
            {
                if (!_saleZoneAreaObjectProvider.MarkBoardExclusivity(boardNumber, terminal,
                                                                     releaseAllLocksForTerminalBeforeSettingNewLock,
                                                                     _locksOfLongDuration.ToList(false), allowReentrantLock))
                {
                    return false;
                }
                if (lockGroupId > 0)
                {
                    _locksOfLongDuration.AddUnique(boardNumber, lockGroupId);
                }
            }
            return true;
        }

        /// <summary>
        /// With checkLongDurationLock on, boards in the long-duration list keep their lock; passing
        /// false releases them as well.
        /// </summary>
        public void MarkBoardExclusivityReleaseLockIfLocksAreEnabled(int boardNumber, bool checkLongDurationLock = true)
        {
            if (GetActiveLockType() != EnumLockType.NoLock && boardNumber != 0)
            {
                if (checkLongDurationLock && _locksOfLongDuration.Contains(boardNumber))
                {
                    return;
                }
                _saleZoneAreaObjectProvider.MarkBoardExclusivityReleaseLock(boardNumber);
            }
        }

        /// <summary>
        /// Group ids come from the shared static list, so they are generated once for the whole
        /// process, not per instance.
        /// </summary>
        public static int GetLockGroupId()
        {
            return _locksOfLongDuration.GenerateLockGroupId();
        }

        public void MarkBoardExclusivityLocksOfLongDurationClearList(bool ignoreLockType = false)
        {
            if (ignoreLockType || GetActiveLockType() != EnumLockType.NoLock)
            {
                _locksOfLongDuration.Clear();
            }
        }

        /// <summary>
        /// A group id of zero or less is refused, and a board already in the list succeeds without
        /// calling the provider. Otherwise it tries up to 4 times with 200 ms between tries,
        /// waiting at most 600 ms, and never releases the terminal's other locks first. With
        /// locking off the first try returns true but does not add the board to the list.
        /// </summary>
        public bool MarkBoardExclusivityLocksOfLongDurationOn(int boardNumber, int terminal, int lockGroupId)
        {
            if (lockGroupId <= 0)
            {
                return false;
            }
            if (_locksOfLongDuration.Contains(boardNumber))
            {
                return true;
            }
            var lockSet = false;
            const int maxRetries = 4;
            const int delay = 200; //milliseconds
            for (var i = 0; i < maxRetries; ++i)
            {
                if (MarkBoardExclusivityIfLocksAreEnabled(boardNumber, terminal, false, lockGroupId))
                {
                    lockSet = true;
                    break;
                }
                if (i < maxRetries - 1)
                {
                    Thread.Sleep(delay);
                }
            }
            return lockSet;
        }

        /// <summary>
        /// Only a board in the long-duration list is affected: its provider lock is released unless
        /// it equals globalBoardNumber, and then it is removed from the list.
        /// </summary>
        public void MarkBoardExclusivityLocksOfLongDurationOff(int boardNumber, int globalBoardNumber)
        {
            if (_locksOfLongDuration.Contains(boardNumber))
            {
                if (globalBoardNumber != boardNumber)
                {
                    MarkBoardExclusivityReleaseLockIfLocksAreEnabled(boardNumber, false);
                }
                _locksOfLongDuration.Remove(boardNumber);
            }
        }

        /// <summary>
        /// Hands the group id, globalBoardNumber and the provider's release method to the
        /// long-duration list, which does the removal.
        /// </summary>
        public void MarkBoardExclusivityLocksOfLongDurationOffGroupId(int lockGroupId, int globalBoardNumber)
        {
            if (GetActiveLockType() != EnumLockType.NoLock)
            {
                _locksOfLongDuration.Remove(lockGroupId, globalBoardNumber, _saleZoneAreaObjectProvider.MarkBoardExclusivityReleaseLock);
            }
        }

        /// <summary>
        /// Passes the board number to the provider and returns its result unchanged.
        /// </summary>
        public int VerifiyBoardExclusivity(int boardNumber)
        {
            return _saleZoneAreaObjectProvider.VerifiyBoardExclusivity(boardNumber);
        }
    }
}
