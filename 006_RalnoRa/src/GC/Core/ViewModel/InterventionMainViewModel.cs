using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The interventions screen of the S.A.T. ribbon (a main view, saved to the database and
    /// editable, where InterventionViewModel also serves the service order's intervention dialog):
    /// the intervention's links open its customer, equipment, employee, contract and service order,
    /// and the documents issued from it can be printed.
    /// </summary>
    public class InterventionMainViewModel : InterventionViewModel
    {
        private bool _showStamp = true;

        public InterventionMainViewModel() : base(false, true)
        {
        }

        /// <summary>A new intervention; the screen calls it without a parameter when it is shown empty.</summary>
        public override void NewEntity(CommandParameter param = null)
        {
            base.NewEntity(param);
        }

        /// <summary>The closed stamp over the screen (hidden by the user once read).</summary>
        public bool ShowStamp
        {
            get { return _showStamp && CurrentIntervention != null && CurrentIntervention.Concluded; }
        }

        public void HideStamp()
        {
            _showStamp = false;
            RaisePropertyChanged("ShowStamp");
        }

        /// <summary>The sales documents issued from the intervention.</summary>
        public List<SalesDocument> IssuedDocuments
        {
            get { return CurrentIntervention == null || CurrentIntervention.Guid == Guid.Empty ? new List<SalesDocument>() : new InterventionProvider().GetInterventionIssuedDocuments(CurrentIntervention.Guid); }
        }

        public SalesDocument SelectedDocument { get; set; }

        /// <summary>Prints the selected issued document on the default layout of sales documents.</summary>
        public void PrintSelectedDocument()
        {
            if (SelectedDocument == null)
                return;
            var presenter = new SalesDocumentPresenter(Db.CurrentDatabase, EDocumentType.Sales, null);
            ItemTransactionDocument document = presenter.GetEntity<Guid>(SelectedDocument.Guid);
            Layout layout = new LayoutPresenter().GetDefaultLayout(Utils.Extensions.GetLayoutPath(typeof(SalesDocument)));
            if (document != null && layout != null)
                PrintEngine.Print(document, layout, new PrintingSetting { PrintMode = PrintingMode.Print });
        }

        public void ShowCustomerView()
        {
            if (!string.IsNullOrEmpty(CurrentIntervention?.EntityKeyId))
                new ViewHelper().ShowView(typeof(Entity), CurrentIntervention.EntityKeyId);
        }

        public void ShowEquipmentView()
        {
            if (CurrentIntervention != null && CurrentIntervention.EquipmentId != 0)
                new ViewHelper().ShowView(typeof(Equipment), CurrentIntervention.EquipmentId);
        }

        public void ShowEmployeeView()
        {
            if (CurrentIntervention != null && CurrentIntervention.UserId != 0)
                new ViewHelper().ShowView(typeof(UserBE), CurrentIntervention.UserId);
        }

        public void ShowEntityContractView()
        {
            if (CurrentIntervention != null && CurrentIntervention.EntityContractId != 0)
                new ViewHelper().ShowView(typeof(EntityContract), CurrentIntervention.EntityContractId);
        }

        public void ShowServiceOrderView()
        {
            if (CurrentIntervention != null && CurrentIntervention.ServiceOrderGuid != Guid.Empty)
                new ViewHelper().ShowView(typeof(ServiceOrder), CurrentIntervention.ServiceOrderGuid);
        }
    }
}
