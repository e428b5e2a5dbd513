using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Asks the screen how to print the gift tickets of a sale: Document is the ticket made from the
    /// sale (its lines without prices); the screen splits it into Tickets and chooses the layout and
    /// printer (PrintOpt). Nothing is printed unless the screen sets Handled.
    /// </summary>
    public class OfferTicketPrintArgs : EventArgs
    {
        public OfferTicketPrintArgs(ItemTransactionDocument itemTransaction, PrintLayoutOpt printOpt)
        {
            ItemTransaction = itemTransaction;
            PrintOpt = printOpt;
            Document = new OfferTicketDocument(itemTransaction, true);
        }

        /// <summary>The sale the tickets are made from.</summary>
        public ItemTransactionDocument ItemTransaction { get; }

        /// <summary>The whole sale as one ticket.</summary>
        public OfferTicketDocument Document { get; set; }

        /// <summary>The tickets to print (each with its share of the lines).</summary>
        public ObservableCollection<OfferTicketDocument> Tickets { get; set; } = new ObservableCollection<OfferTicketDocument>();

        /// <summary>The layout, printer and copies; its lists hold what the screen may offer.</summary>
        public PrintLayoutOpt PrintOpt { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Asks the screen to show the profit of the document being edited: each line's cost, net
    /// value and margin, and the totals.
    /// </summary>
    public class RequestProfitFunctionEventArgs : EventArgs
    {
        public RequestProfitFunctionEventArgs(ItemTransactionDocument document, IEnumerable<ProfitFunctionLine> lines)
        {
            Document = document;
            Lines = new List<ProfitFunctionLine>(lines);
            foreach (ProfitFunctionLine line in Lines)
            {
                TotalCost += line.TotalCost;
                TotalNetValue += line.NetValue;
            }
        }

        public ItemTransactionDocument Document { get; }
        public List<ProfitFunctionLine> Lines { get; }
        public decimal TotalCost { get; }
        public decimal TotalNetValue { get; }
        public decimal TotalProfit => TotalNetValue - TotalCost;

        /// <summary>Profit over the net value, in percent (0 without a net value).</summary>
        public decimal ProfitRate => TotalNetValue == 0 ? 0 : Math.Round(TotalProfit / TotalNetValue * 100m, 2);
    }

    /// <summary>One line of the profit function.</summary>
    public class ProfitFunctionLine
    {
        public string ItemKeyId { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitCost { get; set; }
        public decimal TotalCost => Math.Round(UnitCost * Quantity, 2);
        public decimal NetValue { get; set; }
        public decimal Profit => NetValue - TotalCost;
        public decimal ProfitRate => NetValue == 0 ? 0 : Math.Round(Profit / NetValue * 100m, 2);
    }
}
