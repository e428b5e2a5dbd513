/*
 * Holds a list of extra fields next to the binding field name and header kept by the base
 * DetailDescriptor, and reports its kind as DetailDescriptorTypes.Extrafields.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Utils
{
    public class ExtraFieldsDetailDescriptor : DetailDescriptor
    {
        List<EntityExtraField> _extraFields;

        public ExtraFieldsDetailDescriptor(string bindingFieldname, string header, List<EntityExtraField> extraFields)
            : base(bindingFieldname, header)
        {
            // The list is stored by reference, not copied, so later changes the caller makes to it
            // show through ExtraFields.
            _extraFields = extraFields;
        }

        public List<EntityExtraField> ExtraFields
        {
            get { return _extraFields; }
        }

        #region IDescriptor Members

        public override object Clone()
        {
            return null;
        }

        public override DetailDescriptorTypes DetailDescriptorType
        {
            get { return DetailDescriptorTypes.Extrafields; }
        }

        #endregion
    }
}
