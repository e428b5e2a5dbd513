using System;
using System.Data;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// The invoice resume of a period (report InvoiceResume, asked by DateRequestUI): the lines of
    /// the accounting documents closed from the first day to the last, both whole days.
    /// </summary>
    public class InvoiceResumeUI : CommonFormUI
    {
        public InvoiceResumeUI(Window parent, DateTime startDate, DateTime endDate)
            : base(parent, 1024, 768, "XRest.InvoiceResumeUI", Language.Translate(30195))
        {
            Initialize(FormType.ExitOnlyForm, false);

            DataTable lines = InvoiceResumeBO.GetInstance().GetAllAccountingDocuments(startDate, endDate) ?? new DataTable();
            Content.PackStart(GetNewLabel(startDate.ToShortDateString() + " - " + endDate.ToShortDateString(), -1, 0.0f), false, false, 0);
            Content.PackStart(new XDctrListView(lines), true, true, 0);
            ShowAll();
        }
    }
}
