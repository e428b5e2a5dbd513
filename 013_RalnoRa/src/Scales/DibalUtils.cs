/*
 * Parses fixed-width text registers read from a Dibal scale. ConvertByteArrayToString decodes raw
 * bytes with the current thread culture's ANSI code page. ManageRegister and GetTicketControl
 * branch on the two-character type at index 2, and on any exception they log it and return a
 * default. GetScaleTicketHeader builds a new ScaleTicket from a register, and SetTicketBodies
 * appends detail lines from another register to a ticket. Both parse digits with Convert.ToInt32
 * and let short or non-numeric registers throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.Scales
{
	public static class DibalUtils
	{
		//
		// Summary:
		//     Converts the Byte array to a string in the current ANSI code page.
		//
		// Parameters:
		//   msgBytes:
		//     The input byte array.
		//
		// Returns:
		//     The resulting string.
		public static string ConvertByteArrayToString(byte[] msgBytes)
		{
			try
			{
				_ = Encoding.Default.GetString(msgBytes);
				// Because the code page follows the current culture, the same bytes can decode
				// differently on threads with different cultures.
				return Encoding.GetEncoding(Thread.CurrentThread.CurrentCulture.TextInfo.ANSICodePage).GetString(msgBytes);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns true only for "HV" registers with "N" at index 14. It also returns true, through
		/// the logged catch, when the register is null or too short. Every other type returns
		/// false.
		/// </summary>
		public static bool ManageRegister(string register)
		{
			try
			{
				bool result = false;
				switch (register.Substring(2, 2))
				{
				case "HV":
					if (register.Substring(14, 1) == "N")
					{
						return true;
					}
					break;
				case "LY":
					return result;
				case "LA":
					return result;
				}
				return result;
			}
			catch (Exception ex)
			{
				Log.Write(ex.Message);
				return true;
			}
		}

		public static DibalTicketControl GetTicketControl(string register)
		{
			try
			{
				DibalTicketControl result = DibalTicketControl.End;
				switch (register.Substring(2, 2))
				{
				case "HV":
				{
					string controlChar = register.Substring(13, 1);
					if (controlChar == "F")
					{
						return DibalTicketControl.End;
					}
					if (controlChar == "M")
					{
						return DibalTicketControl.Middle;
					}
					if (controlChar == "I")
					{
						return DibalTicketControl.Start;
					}
					break;
				}
				case "LY":
					return result;
				case "LA":
					return result;
				}
				return result;
			}
			catch (Exception ex)
			{
				Log.Write(ex.Message);
				return DibalTicketControl.End;
			}
		}

		/// <summary>
		/// The register needs at least 130 characters. The total is in cents, so "000012345" at
		/// index 16 gives 123.45. The date at index 120 reads hour, minute, day, month and
		/// two-digit year.
		/// </summary>
		public static ScaleTicket GetScaleTicketHeader(Guid scaleGuid, string register)
		{
			string field = "";
			ScaleTicket scaleTicket = new ScaleTicket();
			scaleTicket.Guid = Guid.NewGuid();
			scaleTicket.Processed = false;
			scaleTicket.Id = new ScaleTicketId();
			scaleTicket.Id.Type = "0";
			scaleTicket.Id.ScaleGuid = scaleGuid;
			scaleTicket.Id.Terminal = 0;
			scaleTicket.Id.Section = 0;
			scaleTicket.Id.IdShop = IniFile.TerminalConfiguration.IdShop;
			field = register.Substring(4, 6);
			scaleTicket.Id.TicketNumber = Convert.ToInt32(field);
			field = register.Substring(30, 6);
			scaleTicket.SalesmanId = Convert.ToInt32(field);
			field = register.Substring(16, 9);
			int totalCents = Convert.ToInt32(field);
			scaleTicket.Total = (decimal)totalCents / 100m;
			field = register.Substring(120, 10);
			scaleTicket.IssueDate = DateTime.ParseExact(field, "HHmmddMMyy", CultureInfo.InvariantCulture);
			return scaleTicket;
		}

		/// <summary>
		/// A register holds up to two lines, and the second is added only when its PLU at index 80
		/// is positive. Each second-line field sits 39 characters after the matching first-line
		/// field. Prices are in cents. Quantity stays as read for sale type 1 and is divided by
		/// 1000 otherwise, so 001250 becomes 1.25.
		/// </summary>
		public static void SetTicketBodies(ScaleTicket ticket, string register)
		{
			string field = "";
			ScaleTicketDetail scaleTicketDetail = new ScaleTicketDetail();
			if (ticket.Details == null)
			{
				ticket.Details = new List<ScaleTicketDetail>();
			}
			scaleTicketDetail.Guid = Guid.NewGuid();
			field = register.Substring(41, 6);
			scaleTicketDetail.Plu = Convert.ToInt32(field);
			field = register.Substring(47, 1);
			int saleType = Convert.ToInt32(field);
			field = register.Substring(70, 7);
			int priceCents = Convert.ToInt32(field);
			scaleTicketDetail.Price = (decimal)priceCents / 100m;
			field = register.Substring(64, 6);
			int quantity = Convert.ToInt32(field);
			scaleTicketDetail.Weight = quantity;
			if (saleType != 1)
			{
				scaleTicketDetail.Weight /= 1000m;
			}
			ticket.Details.Add(scaleTicketDetail);
			field = register.Substring(80, 6);
			int secondPlu = Convert.ToInt32(field);
			if (secondPlu > 0)
			{
				scaleTicketDetail = new ScaleTicketDetail();
				scaleTicketDetail.Guid = Guid.NewGuid();
				scaleTicketDetail.Plu = secondPlu;
				field = register.Substring(86, 1);
				int secondSaleType = Convert.ToInt32(field);
				field = register.Substring(109, 7);
				priceCents = Convert.ToInt32(field);
				scaleTicketDetail.Price = (decimal)priceCents / 100m;
				field = register.Substring(103, 6);
				quantity = Convert.ToInt32(field);
				scaleTicketDetail.Weight = quantity;
				if (secondSaleType != 1)
				{
					scaleTicketDetail.Weight /= 1000m;
				}
				ticket.Details.Add(scaleTicketDetail);
			}
		}
	}
}
