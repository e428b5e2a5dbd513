/*
 * Keeps pending mobile print job configurations in a process-wide table, keyed by a numeric job id
 * and looked up by a text id made from the document type and a sale zone area object id. Add hands
 * out ids with Interlocked, and all reads and writes of the table happen under a lock on the
 * dictionary. Lookups return the configuration, and the typed Get also returns the job id so the
 * caller can Remove it later.
 */
using RalnoRa.Entities.DeviceAuth;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.PosDevices.MobilePrinter
{
    public static class OSPrinterMobileJobsQueue
    {
        /// <summary>
        /// Ids start at 1 because Increment returns the new value, so 0 never names a real job.
        /// </summary>
        private static int _jobIdCounter = 0;

        /// <summary>
        /// Keyed by job id, so more than one job can share the same text id.
        /// </summary>
        private static readonly Dictionary<int, Job> _queue = new Dictionary<int, Job>();

        private static int Add(string id, MobileDevicePrintJobConfiguration jobConfiguration)
        {
            var jobId = Interlocked.Increment(ref _jobIdCounter);

            lock (_queue)
            {
                _queue.Add(jobId, new Job(jobId, id, jobConfiguration));
            }

            return jobId;
        }

        public static int AddBillingJob(int saleZoneAreaObjectId, MobileDevicePrintJobConfiguration jobConfiguration)
        {
            // The text id joins the enum name and the object id with "@@"; for object 42 it is
            // "Invoice@@42".
            return Add((PrintJobDocumentType.Invoice).ToString() + "@@" + saleZoneAreaObjectId, jobConfiguration);
        }

        public static int AddSubTotalJob(int saleZoneAreaObjectId, MobileDevicePrintJobConfiguration jobConfiguration)
        {
            return Add((PrintJobDocumentType.SubTotal).ToString() + "@@" + saleZoneAreaObjectId, jobConfiguration);
        }

        private static Job Get(string id)
        {
            lock (_queue)
            {
                return Find(id);
            }
        }

        public static MobileDevicePrintJobConfiguration Get(PrintJobDocumentType jobDocumentType, int saleZoneAreaObjectId, out int jobId)
        {
            jobId = 0;

            // Not found leaves jobId at 0 and returns null; GetBillingJob and GetSubTotalJob throw
            // the id away, so they only read and never remove.
            var job = Get((jobDocumentType).ToString() + "@@" + saleZoneAreaObjectId);

            if (job == null)
            {          
                return null;
            }

            jobId = job.JobId;
            return job.JobConfiguration;
        }

        public static MobileDevicePrintJobConfiguration GetBillingJob(int saleZoneAreaObjectId)
        {
            return Get(PrintJobDocumentType.Invoice, saleZoneAreaObjectId, out _);
        }

        public static MobileDevicePrintJobConfiguration GetSubTotalJob(int saleZoneAreaObjectId)
        {
            return Get(PrintJobDocumentType.SubTotal, saleZoneAreaObjectId, out _);
        }

        private static Job Find(string id)
        {
            // With no match, FirstOrDefault gives a default pair whose Value is null. With
            // duplicate text ids, whichever match the dictionary enumerates first is returned.
            return (from job in _queue where job.Value.Id == id select job).FirstOrDefault().Value;
        }

        public static bool Remove(int jobId)
        {
            // Ids of zero or below, including the 0 from a failed lookup, return false without
            // taking the lock.
            if (jobId <= 0 )
            {
                return false;
            }

            lock (_queue)
            {
                return _queue.Remove(jobId);
            }
        }

        private sealed class Job
        {
            public int JobId { get; }
            public string Id { get; }
            public MobileDevicePrintJobConfiguration JobConfiguration { get; }

            public Job(int jobId, string id, MobileDevicePrintJobConfiguration jobConfiguration)
            {
                JobId = jobId;
                Id = id;
                JobConfiguration = jobConfiguration;
            }
        }
    }
}
