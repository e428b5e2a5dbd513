/*
 * Event data asking a handler to supply an extra table record for an item; the handler reports
 * back through Handled.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
  public class ExtraTableRecordRequestEventArgs : EventArgs
  {
      private readonly ItemBE _item;

      public ItemBE Item
      {
          get
          {
              return this._item;
          }
      }

      public bool Handled { get; set; }

      public ExtraTableRecordRequestEventArgs(ItemBE item)
      {
          this._item = item;
      }
  }
}
