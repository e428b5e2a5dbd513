/*
 * Holds the result data stored for a sale: GUID, access key, receipt number, QR code, two dates
 * and a status. Static helpers turn one document, or a list of them, into a relative path prefix.
 */
using RalnoRa.Entities;
using System;
using RalnoRa.Entities.NFCe.Messages;
using System.Collections.Generic;
using System.IO;

namespace RalnoRa
{
	public class SalesNFCeBE
	{
		public SalesNFCeBE ()
		{
			// DeliveryDate starts at the fixed value parsed here rather than DateTime.MinValue.
			// CancelationDate keeps default(DateTime).
			DeliveryDate = Convert.ToDateTime ("1900-01-01");
		}

		/// <summary>
		/// Evaluated once when the type initialises, so it uses the working directory of that
		/// moment.
		/// </summary>
		public static string NFCePath = Path.Combine(Directory.GetCurrentDirectory (), "NFCe");

		public static string GetFileNameBaseFrom(SalesDocument salesDocument)
		{
			// Joins year, month and the identifier, with each slash turned into a dash, and adds a
			// trailing dash. The month is not zero-padded: month 3 gives folder 3, and identifier
			// A/12 gives A-12-.
			return Path.Combine (
				salesDocument.OsDate.Year.ToString (),
				salesDocument.OsDate.Month.ToString (),
				salesDocument.DocumentIdentifier.Replace ("/", "-") + "-");
		}

		public static string GetFileNameBaseFrom (List<SalesDocument> documents)
		{
			// A single element uses the one-document form. Otherwise the first document's date
			// sets the folders, and the first and last identifiers by list position are joined
			// with " - ". An empty list throws on documents[0].
			if (documents.Count == 1) return GetFileNameBaseFrom (documents [0]);

			return Path.Combine (
				documents [0].OsDate.Year.ToString (),
				documents [0].OsDate.Month.ToString (),
				documents [0].DocumentIdentifier.Replace ("/", "-") + " - " + documents [documents.Count - 1].DocumentIdentifier.Replace ("/", "-") + "-");

		}

		public static string GetFileNameBaseFrom(DocumentHeaderBE documentHeader)
		{
			return Path.Combine (
				documentHeader.OsDate.Year.ToString (),
				documentHeader.OsDate.Month.ToString (),
				documentHeader.DocumentIdentifier.Replace ("/", "-") + "-");
		}

		public static string GetFileNameBaseFrom (List<DocumentHeaderBE> documents)
		{
			if (documents.Count == 1) return GetFileNameBaseFrom (documents [0]);

			return Path.Combine (
				documents [0].OsDate.Year.ToString (),
				documents [0].OsDate.Month.ToString (),
				documents [0].DocumentIdentifier.Replace ("/", "-") + " - " + documents [documents.Count - 1].DocumentIdentifier.Replace ("/", "-") + "-");
			
		}

		public string DocumentGuid { get; set; }

	    public string AccessKey { get; set; }

        public string ReceiptNumber { get; set; }

        public string QRCode { get; set; }

        public DateTime DeliveryDate { get; set; }

        public DateTime CancelationDate { get; set; }

        public int Status { get; set; }
    }
}
