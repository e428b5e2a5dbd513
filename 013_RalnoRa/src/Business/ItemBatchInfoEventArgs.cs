/*
 * Cancellable event data for a batch request on stock lines: the lines, stock flow and document
 * type, flags for editing, suggesting and auto-filling, and the batch quantities already present
 * keyed by batch.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
  public class ItemBatchInfoEventArgs : CancelEventArgs
  {
    public bool AllowEdit { get; set; }
    public bool AllowSugestion { get; set; }
    public bool AllowEditSecondaryFields { get; set; }
    public List<DocumentDetail> Details { get; set; }
    public List<DocumentDetail> AllDetails { get; set; }
    public StockFlow StockFlow { get; set; }
    public bool AutoFill { get; set; }
    public EDocumentType DocumentType { get; set; }
    public bool FillUnknownBatch { get; set; }
    /// <summary>
    /// Keys are matched through BatchStockKeyComparer rather than default equality.
    /// </summary>
    public Dictionary<BatchStockKey, decimal> OriginalBatches { get; set; } = new Dictionary<BatchStockKey, decimal>(new BatchStockKeyComparer());
    public bool AlwaysShowWindow { get; set; }
  }
}
