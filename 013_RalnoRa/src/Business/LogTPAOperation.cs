using System.IO;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>Keeps a trail of card terminal payments (tpa.log in the log folder), one entry per operation.</summary>
    public static class LogTPAOperation
    {
        public static string LogFile => Path.Combine(Constant.PathLog ?? string.Empty, "tpa.log");

        public static void Write(TPAPaymentDetail detail, string note)
        {
            if (detail == null)
                return;

            string line = string.Format("{0} doc={1} type={2} serie={3} number={4} amount={5} paymentType={6} identification={7}{8}",
                detail.Guid, detail.DocumentIdentifier, detail.DocumentTypeId, detail.DocumentSerieId, detail.DocumentNumber,
                detail.Amount, detail.PaymentTypeId, detail.PaymentIdentification,
                string.IsNullOrEmpty(note) ? string.Empty : " " + note);
            Log.Write(line, LogFile);
        }
    }
}
