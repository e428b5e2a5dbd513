/*
 * Cancellable event data for a serial-number request: the lines, their stock flow, the current
 * document and flags for editing, searching, extra fields and validating all lines.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
  public class ItemSerialNumberInfoEventArgs : CancelEventArgs
  {
    public List<DocumentDetail> Details { get; set; }
    public StockFlow StockFlow { get; set; }
    public bool AllowEdit { get; set; }
    public bool ShowSearchSerialNumber { get; set; }
    public bool CanEditExtraFields { get; set; }
    public ItemTransactionDocument CurrentDocument { get; set; }
    public bool ValidateAll { get; set; }
  }
}
