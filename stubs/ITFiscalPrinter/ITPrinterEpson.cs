// Stand-in for the Epson Italian fiscal printer (driver EPSONFIT), which on the POS is driven
// through its maker's own protocol. Here it is a plain printer that prints each document on its
// tape file (Constant.PathECF, named after its port): a fiscal receipt with its lines, total and
// the amount received; a credit note (reso) with its lines; a non-fiscal copy; the daily closing.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    public class ITPrinterEpson
    {
        private readonly string _port;

        public ITPrinterEpson(string port)
        {
            _port = port ?? string.Empty;
        }

        public void PrintFiscalDocument(DocumentHeaderBE document, List<DocumentBodyBE> bodys, decimal delivered)
        {
            Print("SCONTRINO FISCALE", document, bodys, "CONTANTI " + delivered.ToString("0.00"));
        }

        public void PrintCreditDocument(DocumentHeaderBE document, List<DocumentBodyBE> bodys)
        {
            Print("RESO MERCE", document, bodys, null);
        }

        public void PrintNonFiscalDocument(DocumentHeaderBE document, List<DocumentBodyBE> bodys)
        {
            Print("DOCUMENTO NON FISCALE", document, bodys, null);
        }

        /// <summary>The daily closing (chiusura giornaliera, report Z).</summary>
        public void PrintZ()
        {
            Tape("CHIUSURA GIORNALIERA " + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "\n");
        }

        private void Print(string title, DocumentHeaderBE document, List<DocumentBodyBE> bodys, string payment)
        {
            var text = new StringBuilder(title).Append(' ').Append(document.DocumentIdentifier).Append('\n');
            foreach (DocumentBodyBE body in (bodys ?? new List<DocumentBodyBE>()).Where(b => !b.Deleted))
                text.AppendFormat("{0} {1:0.###} x {2:0.00} {3:0.00}\n", body.ItemDescription, body.Quantity, body.RetailPrice, body.Total);
            text.AppendFormat("TOTALE {0:0.00}\n", document.Total);
            if (payment != null)
                text.Append(payment).Append('\n');
            Tape(text.ToString());
        }

        private void Tape(string text)
        {
            Directory.CreateDirectory(Constant.PathECF);
            string name = string.Concat(_port.Split(Path.GetInvalidFileNameChars()));
            File.AppendAllText(Path.Combine(Constant.PathECF, "EPSONFIT_" + name + ".tape"), text);
        }
    }
}
