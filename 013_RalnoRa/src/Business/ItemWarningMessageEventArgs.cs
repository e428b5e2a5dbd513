/*
 * Event data carrying the item whose warning message is to be shown.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
  public class ItemWarningMessageEventArgs : EventArgs
  {
      private readonly ItemBE _item;

      public ItemWarningMessageEventArgs(ItemBE item)
      {
          this._item = item;
      }

      public ItemBE Item
      {
          get
          {
              return this._item;
          }
      }
  }
}
