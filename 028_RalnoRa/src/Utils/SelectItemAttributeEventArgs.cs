/*
 * Event data passed between the code that raises an item attribute selection and its handler. The
 * constructor fixes the offered attributes and the AcceptsAny and FillAny flags, which stay
 * read-only. The handler writes the outcome into ItemAttributesCode, ItemAttributesResult,
 * ItemKeyid, ItemDescription and Handle, for the raiser to read after the event returns. Handle
 * starts false.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class SelectItemAttributeEventArgs: EventArgs
    {
        List<ItemAttribute> _itemAttributes;
        string _itemAttributesCode;
        List<ItemAttributeElement> _itemAttributesResult;
        bool _acceptsAny;
        bool _fillAny;
        bool _handle = false;
        string _itemKeyid;
        private string _itemDescription;


        #region Constructors
        public SelectItemAttributeEventArgs(List<ItemAttribute> itemAttributes, bool acceptsAny = false, bool fillAny = false)
        {
            // Keeps the caller's list itself, not a copy, so later changes to that list show
            // through ItemAttributes.
            _itemAttributes = itemAttributes;
            _acceptsAny = acceptsAny;
            _fillAny = fillAny;
        }
        #endregion

        #region Public methods

        public string ItemAttributesCode
        {
            get { return _itemAttributesCode; }
            set { _itemAttributesCode = value; }
        }

        public List<ItemAttribute> ItemAttributes
        {
            get { return _itemAttributes; }
        }

        public List<ItemAttributeElement> ItemAttributesResult
        {
            get { return _itemAttributesResult; }
            set { _itemAttributesResult = value; }
        }

        public bool AcceptsAny
        {
            get { return _acceptsAny; }
        }

        public bool FillAny
        {
            get { return _fillAny; }
        }

        public bool Handle
        {
            get { return _handle; }
            set { _handle = value; }
        }

        public string ItemKeyid
        {
            get { return _itemKeyid; }
            set { _itemKeyid = value; }
        }

        public string ItemDescription
        {
            get { return _itemDescription; }
            set { _itemDescription = value; }
        }

        #endregion
    }
}
