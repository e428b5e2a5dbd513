/*
 * Keeps items in arrival order, each with its own one-shot timer, and drops an item when its timer
 * fires, notifying a single timeout subscriber. The dictionary keyed by TransactionId decides
 * whether an item is still live. The queue of item-and-timer pairs only keeps order and is cleaned
 * lazily: a pair whose id has left the dictionary is stale and is discarded once it reaches the
 * front. Every removal from the queue runs under a lock on the queue. A head-changed notification
 * goes out when an enqueue leaves exactly one live item and on each successful dequeue.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    public class ConcurrentTimedQueue<T> where T : IOperationDetail
    {
        /// <summary>
        /// Holds the live items by TransactionId. Count reflects this map, not the number of queued
        /// pairs.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, T> _map = new ConcurrentDictionary<Guid, T>();
        private readonly ConcurrentQueue<Tuple<T, Timer>> _queue = new ConcurrentQueue<Tuple<T, Timer>>();
        private EventHandler<T> _timeoutHandler;
        private EventHandler<T> _headChangedHandler;
        
        
        public ConcurrentTimedQueue()
        {
        }

        public bool TryEnqueue(T item, TimeSpan dueTime)
        {
            
            // An item whose id is already present is refused and gets no timer.
            if (_map.TryAdd(item.TransactionId, item))
            {
              

                // The timer carries the item itself as state, so the callback knows which entry
                // expired regardless of where it sits in the queue.
                var timer = new Timer(TimeoutCallBack, item, dueTime, new TimeSpan(-1));

                _queue.Enqueue(new Tuple<T, Timer>(item, timer));
                
                // A map count of one means the new item is the only live item, and therefore the
                // head.
                if (_map.Count == 1)
                { 
                    _headChangedHandler?.Invoke(this, item);
                }

                return true;
            }

            return false;
        }

        private void TimeoutCallBack(object state)
        {
            var detail = (T) state;
            // Removing the item from the map is what expires it. If TryDequeue already took the
            // item, TryRemove fails and nothing further happens.
            if (_map.TryRemove(detail.TransactionId, out var result))
            {
                lock (_queue)
                {
                    var stop = true;
                    // Only stale pairs at the front are discarded. A timed-out item further back
                    // stays queued as a stale pair until it reaches the front.
                    while (stop && _queue.Count > 0 &&
                           !_map.ContainsKey(_queue.First().Item1.TransactionId))
                    {
                        stop = _queue.TryDequeue(out var dummy);
                    }
                }

                // The null check matters for reference-type items. With no subscriber, the expiry
                // passes silently.
                if (result == null || _timeoutHandler == null)
                {
                    return;
                }

                _timeoutHandler(this,result); 
            }
        }


        /// <summary>
        /// Skips stale tuples and removes the first live item, whose timer is disposed so that it
        /// cannot time out an item later queued under the same id. The head-changed event is raised
        /// with the removed item, not with the new head.
        /// </summary>
        public bool TryDequeue(out T result)
        {
            lock (_queue)
            {
                while (_queue.TryDequeue(out var item))
                {
                    if (!_map.ContainsKey(item.Item1.TransactionId)) continue;
                    // TryRemove can still fail if the timer removed the id after the check above;
                    // the loop then moves on to the next pair.
                    if (_map.TryRemove(item.Item1.TransactionId, out result))
                    {
                        item.Item2.Dispose();
                        _headChangedHandler?.Invoke(this, item.Item1);
                        return true;
                    }
                }
            }

            result = default(T);
            return false;
        }

        public int Count => _map.Count;
        /// <summary>
        /// Monitor locks are reentrant, so the recursive call made after dropping a stale head
        /// re-enters the lock already held. It throws InvalidOperationException once no live item
        /// remains, including on an empty queue.
        /// </summary>
        public T First()
        {
            lock (_queue)
            {
                if (_queue.Count > 0)
                {
                    if (_map.TryGetValue(_queue.First().Item1.TransactionId, out var value))
                    {
                        return value;
                    }

                    if (_queue.TryDequeue(out var first))
                    {
                        return First();
                    }
                }
            }
            
            throw new InvalidOperationException("No elements");
        }

        /// <summary>
        /// Discards stale tuples at the front, then restarts the timer of the first live tuple only.
        /// </summary>
        public void ExtendLife(TimeSpan time)
        {
            lock (_queue)
            {
                while (_queue.TryPeek(out var head) && !_map.ContainsKey(head.Item1.TransactionId))
                {
                    _queue.TryDequeue(out var dummy);
                }

                if (_queue.TryPeek(out var live))
                {
                    // Change restarts the countdown from now rather than adding to the time left.
                    // For example, with 2 s remaining and time of 30 s, the head expires 30 s
                    // after this call.
                    live.Item2.Change(time, new TimeSpan(-1));
                }
            }
        }

        /// <summary>
        /// Keeps only the first subscriber: later adds are ignored while one is set, so repeated
        /// subscription does not stack handlers. Removing the handler lets a new one be added.
        /// </summary>
        public event EventHandler<T> TimeoutHandler
        {
            add
            {
                if (_timeoutHandler == null)
                {
                    _timeoutHandler += value;
                }
            }
            remove => _timeoutHandler -= value;
        }
        
        public event EventHandler<T> HeadChangedHandler
        {
            add
            {
                if (_headChangedHandler == null)
                {
                    _headChangedHandler += value;
                }
            }
            remove => _headChangedHandler -= value;
        }
    }
}
