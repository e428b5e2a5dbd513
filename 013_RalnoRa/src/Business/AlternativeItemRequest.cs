/*
 * Carries a titled list of alternative item complements to a handler. The handler can mark the
 * request Handled and return the chosen item in SelectedItem. The list reference is stored as
 * given.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
  public class AlternativeItemRequest : EventArgs
  {
      private readonly List<ItemComplementBE> _alternativeItems;

      private readonly string _title;

      public AlternativeItemRequest(string title, List<ItemComplementBE> alternativeItems)
      {
          this._title = title;
          this._alternativeItems = alternativeItems;
      }

      public bool Handled { get; set; }

      public string TitleDescription
      {
          get
          {
              return this._title;
          }
      }

      public List<ItemComplementBE> AlternativeItems
      {
          get
          {
              return this._alternativeItems;
          }
      }

      /// <summary>
      /// Stays null unless a handler sets it.
      /// </summary>
      public ItemBE SelectedItem { get; set; }
  }
}
