/*
 * Tracks which boards are held by long-running operations, mapping each board to a lock group id
 * drawn from an atomic counter. Every dictionary access locks the dictionary itself, so threads
 * share one consistent map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RalnoRa.Utils
{
	public class LongDurationLocks
	{
		#region Variables

		// key   = board
		// value = lock group id
		private readonly Dictionary<int, int> _list = new Dictionary<int, int>();

		#endregion Variables

		#region Variables

		// Unique identifier for grouping boards during long-running operations.
		// 
		// This integer counter is incremented for each new operation that needs to
		// lock a group of boards.
		private int _lockGroupIdCounter;

		#endregion Variables

		#region Methods

		/// <summary>
		/// Throws on a board that is already present; AddUnique keeps the existing group instead.
		/// </summary>
		public void Add(int board, int lockGroupId)
		{
			lock (_list) {
                _list.Add(board, lockGroupId);
            }
		}

		public void AddUnique(int board, int lockGroupId)
		{
			lock (_list) {
                if (!_list.ContainsKey(board))
                    _list.Add(board, lockGroupId);
            }
		}

		public void Clear()
		{
			lock (_list) {
                _list.Clear();
            }
		}

		public bool Contains(int board)
		{
			lock (_list) {
				return _list.ContainsKey(board);
			}
		}

		public int Count
		{
			get { lock (_list) {
				return _list.Count;
			} }
		}

		/// <summary>
		/// Creates unique id to group locks
		/// </summary>
		public int GenerateLockGroupId()
		{
			// Interlocked gives distinct ids across threads; the first id issued is 1, so 0 is
			// never returned.
			return Interlocked.Increment(ref _lockGroupIdCounter);
		}

		public bool Remove(int board)
		{
			lock (_list) {
				return _list.Remove(board);
			}
		}

		public bool Remove(int lockGroupId, int doNotSendThisBoardToTheAction, Action<List<int>> action)
		{
			lock (_list) {
				// Collects the group's boards, leaving out the given board when it is positive.
				var boards = _list.Where(x => x.Value == lockGroupId && (doNotSendThisBoardToTheAction <= 0 || x.Key != doNotSendThisBoardToTheAction)).Select(pair => pair.Key).ToList();
				// The callback runs while the lock is held, so other threads calling these methods
				// wait until it returns.
				action(boards);

				foreach (int board in boards)
					_list.Remove(board);

				// The excluded board is removed whichever group it belonged to.
				if (doNotSendThisBoardToTheAction > 0)
					_list.Remove(doNotSendThisBoardToTheAction);
			}
			
			return true;
		}

		public List<int> ToList(bool createListEvenIfEmpty = true)
		{
			lock (_list) {
				// Returns null only when empty and the caller opts out; otherwise a new list of
				// the keys.
				if (_list.Count == 0 && createListEvenIfEmpty == false)
					return null;

				var keyList = new List<int>(_list.Keys);
				return keyList;
			}
		}

		#endregion Methods
	}
}
