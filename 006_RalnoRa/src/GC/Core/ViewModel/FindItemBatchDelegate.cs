/*
 * Callback that looks up a batch by key and batch identifier and returns a bool.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public delegate bool FindItemBatchDelegate(BatchInfoKey key, string batchKeyId);
}
