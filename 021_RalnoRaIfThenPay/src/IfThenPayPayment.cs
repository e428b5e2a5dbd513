/*
 * Holds one payment row as the IfThenPay JSON returns it, with every field as a string, and
 * converts it implicitly to an MBReference. The conversion yields null unless entity and reference
 * are present, CodigoErro is exactly "0", MensagemErro is empty and every field parses.
 * IfThenPayService drops those nulls.
 */
using System;
using System.Globalization;
using RalnoRa.Entities;

namespace RalnoRa.IfThenPay {

    public class IfThenPayPayment {

        #region Properties

        public string Entidade {
            get;
            set;
        }

        public string Referencia {
            get;
            set;
        }

        public string Valor {
            get;
            set;
        }

        public string DtHrPagamento {
            get;
            set;
        }

        public string CodigoErro {
            get;
            set;
        }

        public string MensagemErro {
            get;
            set;
        }

        #endregion

        #region Methods

        public static implicit operator MBReference(IfThenPayPayment payment) {
            MBReference paymentReference = null;

            if (!String.IsNullOrEmpty(payment.Entidade) && !String.IsNullOrEmpty(payment.Referencia) && payment.CodigoErro == "0" && String.IsNullOrEmpty(payment.MensagemErro)) {
                int entidadeInt;
                int referenciaInt;
                decimal valorDecimal;
                DateTime dtHrPagamentoDateTime;

                // Valor uses a comma as decimal separator and allows no sign or grouping, so
                // "12,50" becomes 12.50 while "12.50" fails. The time must match d/M/yyyy HH:mm:ss
                // in the invariant culture.
                if (int.TryParse(payment.Entidade, out entidadeInt) && 
                    int.TryParse(payment.Referencia, out referenciaInt) &&
                    decimal.TryParse(payment.Valor, NumberStyles.AllowDecimalPoint, _amountCulture, out valorDecimal) &&
                    DateTime.TryParseExact(payment.DtHrPagamento, "d/M/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtHrPagamentoDateTime)
                ) {
                    // The moment of conversion, DateTime.Now, is passed next to the parsed payment
                    // time.
                    paymentReference = new MBReference(Guid.Empty, entidadeInt, referenciaInt, valorDecimal, DateTime.Now, dtHrPagamentoDateTime);
                }
            }

            return paymentReference;
        }

        #endregion
        #region Variables

        private static CultureInfo _amountCulture = new CultureInfo("") {
            NumberFormat = new NumberFormatInfo() {
                NumberDecimalSeparator = ",",
                NumberDecimalDigits = 2
            }
        };

        #endregion
    }
}
