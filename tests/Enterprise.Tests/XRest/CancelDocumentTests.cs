using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using XRest;
using PosWindow = global::XRest.MainWindow;
using Xunit;

namespace Enterprise.Tests.XRest
{
    public partial class PosSaleJobTests
    {
        /// <summary>
        /// The bill paid in cash as an invoice (FT 1, type 1 the terminal's) is cancelled from the sale panel (ANULADOC):
        /// the day's documents are listed on the date filter's OK, the first is cancelled on OK and the question answered
        /// yes. The document is moved to the cancelled documents with its lines; no Gtk callback throws (which ends the POS).
        /// </summary>
        [Fact]
        public void PaidBillIsCancelledFromTheSalePanel()
        {
            var faults = new List<string>();
            GLib.UnhandledExceptionHandler caught = e => { faults.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DefaultDocumentTypeId = 1;");
                PosWindow main = TableWithTwoItems();
                _amounts = new[] { "20" };
                main.itemsSelectionWT.MULTIPAYMENT();
                Press(main, "ANULADOC");
                CancelDocumentsUI cancel = Window.ListToplevels().OfType<CancelDocumentsUI>().Single(w => w.Visible);
                FieldInfo ok = typeof(CancelDocumentsUI).GetField("buttonOk", BindingFlags.Instance | BindingFlags.NonPublic);
                ((XDctrButtonWT)ok.GetValue(cancel)).Click();
                ((XDctrButtonWT)ok.GetValue(cancel)).Click();
                Assert.False(cancel.Visible, string.Join("|", _messages));
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
            Assert.Equal(0L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM DocumentsHeaders;")));
            System.Data.DataRow cancelled = _db.Context.GetDataTable("SELECT InvoiceType, Number, Total FROM DocHeadersCanceled;").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("FT", cancelled["InvoiceType"]);
            Assert.Equal(15m, Convert.ToDecimal(cancelled["Total"]));
            Assert.Equal(1, Convert.ToInt32(cancelled["Number"]));
            Assert.Equal(2L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM DocBodysCanceled;")));
        }
    }
}
