/*
 * Holds one document's identifier, dates, delay and amounts for display, each property carrying
 * attributes for column width and a localized display name, with the two amount properties also
 * rendered through an amount cell template.
 */
using System;

namespace RalnoRa.Data
{
	using RalnoRa.Utils;

	public class DueDocument
	{
		public DueDocument()
		{
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(35157, null)]

		public string DocumentIdentifier { get; set; }

		[ColumnWidth(75)]
		[DisplayNameLocalized(35158, null)]
		public DateTime DocumentDate { get; set; }

		[ColumnWidth(75)]
		[DisplayNameLocalized(35159, null)]
		public DateTime DocumentDueDate { get; set; }

		[ColumnWidth(75)]
		[DisplayNameLocalized(35160, null)]
		public int Delay { get; set; }

		[ColumnWidth(75)]
		[DisplayNameLocalized(35161, null)]
		[AmountCellTemplate]
		public decimal DocumentTotalAmount { get; set; }

		[DisplayNameLocalized(35162, null)]
		[ColumnWidth(75)]
		[AmountCellTemplate]
		public decimal DocumentDueValue { get; set; }
	}
}
