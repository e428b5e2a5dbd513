/*
 * Holds the amounts declared at session close, grouped by kind.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Operation {
    public class CashierSessionClosingDeclaration {
        public List<CashierAccountSessionDeclaration> CardDeclarations { get; set; }
        public List<CashierAccountSessionDeclaration> OthersDeclarations { get; set; }
        public List<CashierAccountSessionDeclaration> CurrencyDeclarations { get; set; }

        public decimal GetTotalDeclared() {
            // Sums all three lists, where an empty list adds 0 and a null one throws. For example,
            // cards of 20 and 10 plus others of 5 give 35.
            return CardDeclarations.Sum(c => c.Amount) +
                            OthersDeclarations.Sum(o => o.Amount) +
                            CurrencyDeclarations.Sum(c => c.Amount);
        }
    }
}
