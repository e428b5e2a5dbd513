/*
 * Helpers on the static partial Function class format subtotal references, confirm a terminal
 * update, manage the Dallas key service held in MainWindow.DallasKeyService, build an airmenu
 * payment line, copy text to the clipboard and compute a minimum consumption. Initializing the key
 * service closes and unwires any existing instance before it creates, starts and wires a new one,
 * and closing sets the field to null. The airmenu payment line first resolves a payment type by
 * its description, then creates or updates item "9017" in the database and in the global item list
 * before it builds the line.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Extensions;
using static RalnoRa.Utils.Localization;
using System.Windows.Forms;
using Gtk;
using Cairo;
using System.Linq;
using System.Globalization;
using RalnoRa.Data;
using XRest.UI;
using RalnoRa.PosDevices;

namespace XRest
{
	public static partial class Function
	{
		/// <summary>
		/// Retorna a string de referencia da subtotalização.
		/// </summary>
		public static string GetSubtotalReferenceString(string subtotalreference)
		{
			// Null or empty input returns an empty string and is not logged.
			if (string.IsNullOrEmpty(subtotalreference))
				return "";

			try
			{
				// Each ';'-separated entry is read as "id/x/y". For example, "3/X/7;" gives the
				// Nature and KeyId of document type 3, then "X/7" and a newline, and the empty
				// entry after the last ';' is skipped.
				string[] values = subtotalreference.Split(';');
				string[] types = null;
				string result = "";
				XConfigDocumentsTypesBE doctypebe = null;

				for (int i = 0; i < values.Length; i++)
				{
					if (!string.IsNullOrEmpty(values[i]))
					{
						types = values[i].Split('/');

						// An unknown id, a non-numeric id or an entry with fewer than three parts
						// throws. The catch below logs it and returns an empty string, which
						// discards any lines already built.
						doctypebe = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == Convert.ToInt32(types[0]));

						result += doctypebe.Nature;
						result += ": ";
						result += doctypebe.KeyId;
						result += " ";
						result += types[1] + "/" + types[2];
						result += "\n";
					}
				}

				return result;
			}
			catch
			{
				Log.Write("SubtotalReferencesError:" + subtotalreference);
				return "";
			}
		}

		/// <summary>
		/// Confirmar atualização do terminal, caso seja demonstrar a password necessario
		/// </summary>
		public static bool ConfirmUpdateVersion(Gtk.Window parent, string password)
		{
			// The password goes both into the translated message and in as the value to confirm.
			// Only a Yes response returns true.
			switch (MessageDG.ShowQuestionYesNoWithConfirmation(parent, Constant.ApplicationName, Language.Translate(14233, password)
																, password, false))
			{
				case MessageDG.MessageResponse.Yes:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Inicializa serviço da chave Dallas
		/// </summary>
		public static bool InitializeDallasKeyService()
		{
			// If the configuration, its misc section or the UseDallasKey flag is missing or off,
			// false is returned and any existing service is left as it is.
			if (IniFile.TerminalConfiguration != null &&
				IniFile.TerminalConfiguration.TerminalMisc != null &&
				IniFile.TerminalConfiguration.TerminalMisc.UseDallasKey)
			{
				try
				{
					UnWireDallasKeyService(); //unwire events before stop the service
					CloseDallasKeyService(); // terminate the DallasKeyService if exists

					// The port, preamble, postamble, separator and removal action all come from
					// the terminal's misc configuration.
					MainWindow.DallasKeyService = new RalnoRa.PosDevices.DallasKey(
						IniFile.TerminalConfiguration.TerminalMisc.DallasPort,
						IniFile.TerminalConfiguration.TerminalMisc.DallasPreamble,
						IniFile.TerminalConfiguration.TerminalMisc.DallasPostamble,
						IniFile.TerminalConfiguration.TerminalMisc.DallasSeparator,
						IniFile.TerminalConfiguration.TerminalMisc.DallasRemovalAction);

					// start the DallasKeyService
					XRest.MainWindow.DallasKeyService.StartListening();

					// wire events
					WireDallasKeyService();

					// If construction fails, the field stays null after the close above. If
					// StartListening or wiring throws, the field keeps the new instance, and false
					// is returned.
					return true;
				}
				catch (Exception err)
				{
					Log.Write(err);
					Console.WriteLine(err.Message);
				}
			}
			return false;
		}

		/// <summary>
		/// Ligar events do serviço da chave Dallas
		/// </summary>
		public static void WireDallasKeyService()
		{
			// Each call adds the handlers again, so wiring twice without unwiring would run them
			// twice per event. This is why initialization unwires first.
			if (MainWindow.DallasKeyService != null)
			{
				MainWindow.DallasKeyService.KeyInserted += MainWindow.Key_KeyInserted;
				MainWindow.DallasKeyService.KeyRemoved += MainWindow.Key_KeyRemoved;
			}
		}

		/// <summary>
		/// Desligar events do serviço da chave Dallas
		/// </summary>
		public static void UnWireDallasKeyService()
		{
			if (MainWindow.DallasKeyService != null)
			{
				try
				{
					MainWindow.DallasKeyService.KeyInserted -= MainWindow.Key_KeyInserted;
					MainWindow.DallasKeyService.KeyRemoved -= MainWindow.Key_KeyRemoved;
				}
				catch (Exception err)
				{
					Log.Write(err);
					Console.WriteLine(err.Message);
				}
			}
		}

		/// <summary>
		/// Fecha serviço da chave Dallas
		/// </summary>
		public static void CloseDallasKeyService()
		{
			try
			{
				// When no service exists, nothing is stopped, but the finally block still runs.
				if (MainWindow.DallasKeyService != null)
				{
					UnWireDallasKeyService(); //unwire events before stop the service

					// terminate the DallasKeyService if exists
					MainWindow.DallasKeyService.StopListening();
				}
			}
			catch (Exception err)
			{
				Log.Write(err);
				Console.WriteLine(err.Message);
			}
			finally
			{
				// Because this runs in finally, the field is null afterwards even when
				// StopListening throws.
				MainWindow.DallasKeyService = null;
			}
		}

		/// <summary>
		/// Retorna o documento de pagamento de airmenu
		/// </summary>
		public static DocumentBodyBE GetAirmenuPaymentBody(DbUniversal dbContext, int userId, int boardNumber, string amPaymentString, decimal totalAdvanced)
		{
			PaymentTypeBE paymentType = GetAirmenuPaymentType(amPaymentString);

			ItemProvider itemProvider = new ItemProvider(dbContext);
			// SingleOrDefault throws if more than one item has key "9017".
			ItemBE item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == "9017");
			int index;
			if (item == null)
			{
				// A new item goes into the first item group. An index of -1 marks it as an insert
				// rather than an update.
				item = new ItemBE();
				index = -1;
				item.GroupId = GlobalVars.GlobalListItemGroups[0].Id;
			}
			else
			{
				index = GlobalVars.GlobalListItemBE.IndexOf(item);
			}

			// These fixed fiscal and visibility values are written on every call, so any edits
			// made to item 9017 elsewhere are overwritten here.
			item.KeyId = "9017";
			item.Description = Language.Translate(20141);
			item.ItemType = 8;
			item.FollowItem = false;
			item.GroupOnOrders = false;
			item.ServiceTxAuto = false;
			item.NcmCode = 0;
			item.NcmRegion = 0;
			item.IcmsCode = 5;
			item.IcmsTax = 0;
			if (item.TaxesBrazil != null)
				item.TaxesBrazil.FcpTax = 0;
			item.PisInCode = 5;
			item.PisInTax = 0;
			item.PisOutCode = 10;
			item.PisOutTax = 0;
			item.CofinsInCode = 0;
			item.CofinsInTax = 0;
			item.CofinsOutCode = 10;
			item.CofinsOutTax = 0;
			item.IpiCode = 0;
			item.IpiTax = 0;
			item.Cfop = 5102;
			item.VisibleOnFamiN = false;
			item.VisibleOnFamiX = 2;
			item.VisibleOnMobile = 2;
			item.VisibleOnAutoPLU = 2;
			item.VisibleOnDelivery = 2;

			// An existing item is saved with false and replaced at its position in the list. A new
			// one is saved with true and appended.
			if (index > -1)
			{
				itemProvider.Save(item, false);
				GlobalVars.GlobalListItemBE[index] = item;
			}
			else
			{
				itemProvider.Save(item, true);
				GlobalVars.GlobalListItemBE.Add(item);
			}

			TerminalProvider tp = new TerminalProvider(dbContext);
			// Other terminals are notified of a configuration change on every call, even when the
			// item already existed.
			tp.NotifyTerminals_Configuration();

			// The tax comes from the first entry of the global tax list. RetailPrice and Total
			// both equal totalAdvanced, so with quantity 1 the line total matches the advance.
			DocumentBodyBE result = new DocumentBodyBE
			{
				ItemKeyId = item.KeyId,
				ItemDescription = item.Description,
				PaymentType = paymentType.Id,
				SaleZoneAreaObjectId = boardNumber,
				TaxId = GlobalVars.GlobalListTaxes[0].Id,
				TaxValue = GlobalVars.GlobalListTaxes[0].Tax,
				RetailPrice = totalAdvanced,
				Total = totalAdvanced,
				SessionDate = DbUtil.GetSessionDateTime(GlobalVars.GlobalXConfigBE),
				Session = GlobalVars.GlobalXConfigBE.Session
			};

			result.CreationDate = result.SessionDate;
			result.CreationUserId = userId;
			result.CloseUserId = userId;
			result.SortNumber = 1;
			result.SortLevel = 1;
			result.EntityKeyId = "0";
			result.Quantity = 1m;
			result.Deleted = false;
			result.Terminal = IniFile.Terminal;
			result.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
			// The payment type's own currency and rate are used when it has one. Otherwise the
			// current global currency is used.
			result.CurrencyId = paymentType.Currency() != null ? paymentType.Currency().Id : GlobalVars.GlobalActualCurrency.Id;
			result.CurrencyRate = paymentType.Currency() != null ? paymentType.Currency().EuroConvertionRate : GlobalVars.GlobalActualCurrency.EuroConvertionRate;
			result.DiscountValue = 0;
			result.Discount = "0";
			result.DiscountPercent1 = 0;
			result.SortKey = StringUtils.GetUniqueId(false);

			return result;
		}

		/// <summary>
		/// Retorna a forma de pagamento enviada por airmenu respetivo
		/// </summary>
		public static PaymentTypeBE GetAirmenuPaymentType(string amPaymentString)
		{
			// Matching runs in order: description prefix, then substring, then fallbacks. Both use
			// current-culture case-insensitive comparison. For example, "visa" matches "VISA
			// Electron" at the prefix stage.
			PaymentTypeBE result = GlobalVars.GlobalListPaymentType.Find(x => x.Description.StartsWith(amPaymentString, StringComparison.CurrentCultureIgnoreCase));
			if (result != null)
			{
				return result;
			}

			result = GlobalVars.GlobalListPaymentType.Find(x => StringUtils.Contains(x.Description, amPaymentString, StringComparison.CurrentCultureIgnoreCase));
			if (result != null)
			{
				return result;
			}

			Console.WriteLine("AIRMENU PAYMENTTYPE NOT FOUND: " + amPaymentString);
			Log.Write("AIRMENU PAYMENTTYPE NOT FOUND: " + amPaymentString);

			// Fallbacks are tried in order: Id 0, then mechanism "NU", then the first entry. An
			// empty list throws at the indexer.
			return GlobalVars.GlobalListPaymentType.Find(x => x.Id == 0) ??
				GlobalVars.GlobalListPaymentType.Find(x => x.PaymentMechanism == "NU") ??
				GlobalVars.GlobalListPaymentType[0];
		}

		/// <summary>
		/// Definir uma string para a memoria do sistema operativo
		/// </summary>
		public static void ClipboardSetText(string text)
		{
			try
			{
				// The text goes to the GTK "CLIPBOARD" selection. Failures are only logged.
				Gtk.Clipboard clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false));
				clipboard.Text = text;
			}
			catch (Exception err)
			{
				Log.Write(err);
			}
		}
		/// <summary>
		/// For example, with MinConsumption 20 and EntryPrice 5 not counted as consumption, the
		/// result is 25. If EntryPrice is 0, or is counted as consumption, the result stays 20.
		/// </summary>
		public static decimal CalculateMinimumConsumptionValue(SeriesDiscountBE seriesDiscountBE)
		{
			decimal result = seriesDiscountBE.MinConsumption;
			if (
				seriesDiscountBE.EntryPrice > 0 &&
				!seriesDiscountBE.EntryPriceAsConsumption
			)
			{
				result += seriesDiscountBE.EntryPrice;
			}

			return result;
		}
	}
}
