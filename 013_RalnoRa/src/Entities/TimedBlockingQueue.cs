/*
 * A blocking collection that records when each item was added. Once Start is called, a 100 ms
 * timer drops the front item if it is older than Ttl milliseconds (10000 by default). Take and the
 * timer both remove items only while holding takeLock, so the two never remove at the same moment.
 * Both also clear the item's time stamp from objectEntry.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace RalnoRa.Entities
{
    public class TimedBlockingQueue<T> : BlockingCollection<T>
    {
        readonly ConcurrentDictionary<T, System.DateTime> objectEntry = new ConcurrentDictionary<T, System.DateTime>();
        readonly object takeLock = new object();
        System.Timers.Timer ttlTimer;
        int _ttl = 10000;
        public TimedBlockingQueue()
        {

            ttlTimer = new System.Timers.Timer(100);
            ttlTimer.Elapsed += ttlTimer_Elapsed;
        }

        private void ttlTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // TryEnter is used instead of lock, so while Take holds the lock, ticks are skipped
            // rather than left waiting. This includes the time Take spends waiting on an empty
            // collection.
            if(!System.Threading.Monitor.TryEnter(takeLock))
                return;
            try
            {
            if(this.Count > 0)
            {
                System.DateTime _objDate;
                T _first = this.First();
                // An item with no recorded time leaves _objDate at DateTime.MinValue, so it counts
                // as expired and is removed.
                objectEntry.TryGetValue(_first, out _objDate);

                if(System.DateTime.Now > _objDate.AddMilliseconds(this.Ttl))
                {
                    T _taken;
                    System.DateTime time;
                    if(base.TryTake(out _taken))
                        objectEntry.TryRemove(_taken, out time);
                }
            }
            }
            finally
            {
                System.Threading.Monitor.Exit(takeLock);
            }
        }

        public int Ttl
        {
            get
            {
                return _ttl;
            }
            set
            {
                _ttl = value;
            }
        }

        public void Add(T item)
        {
            base.Add(item);
            // TryAdd keeps the first time for an item already present, so equal items share one
            // time stamp.
            objectEntry.TryAdd(item, System.DateTime.Now);

        }

        public new void Take()
        {
            lock(takeLock)
            {
                T item = base.Take();
                System.DateTime time;
                objectEntry.TryRemove(item, out time);
            }
        }

        public void Start()
        {
            ttlTimer.Start();
        }

        public void Stop()
        {
            ttlTimer.Stop();
        }
    }
}
