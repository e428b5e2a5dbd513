using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The page of the SAF-T (PT) 1.04 update wizard that lists the working document types (quotes, pro-forma
    /// invoices, delivery notes, consignment invoices) that change with it; its slide answers whether the user
    /// took note, which marks the notice as given.
    /// </summary>
    public class UpdateSaftDocumentsSlideObject : IWizardObject
    {
        public UpdateSaftDocumentsSlideObject(string keyId, List<XConfigDocumentsTypesBE> documentTypes)
        {
            KeyId = keyId;
            DocumentTypes = documentTypes;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public List<XConfigDocumentsTypesBE> DocumentTypes { get; }

        public IWizardSlide CreateNew()
        {
            return new UpdateSaftDocumentsSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(UpdateSaftDocumentsSlide);
        }
    }
}
