/*
 * Event data that groups an item key, an untyped view-model object and a list of
 * ItemAttributeElement; it derives from plain EventArgs, so it has no Cancel flag.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class RequestAttributeSearchEventArgs : EventArgs
    {
        public object ViewModel
        {
            get;
            set;
        }

        public string ItemKeyId
        {
            get;
            set;
        }
        public List<ItemAttributeElement> Attributes
        {
            get;
            set;
        }
    }
}
