/*
 * A SAT sale record: a fiscal document whose constructor marks it as type SAT, carrying the sale
 * date, total, customer document and device serial number.
 */
using System;

namespace RalnoRa.Entities.Brazil.SAT
{
     public class SalesSatBE : BRFiscalDocumentInfo
     {
          #region Public Properties

          public int Id { get; set; }

          public DateTime SaleDate { get; set; }

          public bool Canceled
          {
               // Reports canceled when either the flag or the document status says so. Setting the
               // value to false resets Status to Authorized, whatever it was before.
               get { return this._canceled || this.Status == BRFiscalDocumentStatus.Canceled; }
               set
               {
                    this._canceled = value;
                    this.Status = _canceled ? BRFiscalDocumentStatus.Canceled : BRFiscalDocumentStatus.Authorized;
               }
          }

          public string CancellationData { get; set; } = "";

          public decimal Total { get; set; }

          public string TotalStr
          {
               // Formats to two decimals and replaces the point with a comma, so 12.5 gives
               // "12,50". The format itself follows the current culture.
               get { return this.Total.ToString("0.00").Replace(".", ","); }
          }

          public string CpfCnpj { get; set; }

          public string DeviceSerialNumber { get; set; }

          #endregion

          #region Private Fields

          private bool _canceled;

          #endregion

          #region Constructors

          public SalesSatBE()
               : base()
          {
               this.DocumentType = BRDocumentType.SAT;
          }

          #endregion
     }
}
