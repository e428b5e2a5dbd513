/*
 * Sends the item catalog to one Dibal scale in a single native call. Execute finds the scale's
 * DibalScale settings in the Dibal driver by Guid, loads terminal configuration and items on a
 * cloned network-sync context, and refreshes configuration, item groups, taxes and currency in the
 * static GlobalVars. It then maps each item with a positive PLU to a DibalItem2 record and passes
 * the records to DibalscopDLL.ItemsSend2. GetResult turns the text reply into a FunctionResponse,
 * and a successful send that included a promoted item returns a translated message as string data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
	public class DibalSendItemsFunction : IListableScaleFunction, IScaleFunction
	{
		private string _extraData;

		public string Id => "DibalSendItemsFunction";

		public string Name => Language.Translate(45625);

		public string Description => Language.Translate(45626);

		public string ExtraData
		{
			get
			{
				return _extraData;
			}
			set
			{
				_extraData = value;
			}
		}

		/// <summary>
		/// Returns with one error, before any database work, when no Dibal driver is registered or
		/// the driver holds no settings for scaleGuid.
		/// </summary>
		public FunctionResponse<ScaleResponse> Execute(Guid scaleGuid)
		{
			FunctionResponse<ScaleResponse> functionResponse = new FunctionResponse<ScaleResponse>();
			DibalScale dibalScale = default(DibalScale);
			Dibal driver = GenericScaleManager.GetDriver<Dibal>();
			if (driver != null)
			{
				if (driver.ScalesSettings != null && driver.ScalesSettings.ContainsKey(scaleGuid))
				{
					dibalScale = driver.ScalesSettings[scaleGuid];
				}
				else
				{
					functionResponse.AppendError(Language.Translate(45627));
					return functionResponse;
				}
			}
			else
			{
				functionResponse.AppendError(Language.Translate(45628));
				return functionResponse;
			}
			DbUniversal dbUniversal = DbContexts.NetworkSync.Clone();
			GenericScalesUtils.LoadTerminalConfig(dbUniversal);
			GenericScalesUtils.LoadItems(dbUniversal, null);
			if (GlobalVars.GlobalListItemBE == null || (GlobalVars.GlobalListItemBE != null && GlobalVars.GlobalListItemBE.Count == 0))
			{
				functionResponse.AppendError(Language.Translate(45629));
				return functionResponse;
			}
			// The currency loaded below supplies DecimalItemPlaces for the promotion rounding in
			// the loop, so these loads must come before it.
			XConfigProvider xConfigProvider = new XConfigProvider(dbUniversal);
			GlobalVars.GlobalXConfigBE = xConfigProvider.Get(IniFile.ConfigID);
			ItemGroupProvider itemGroupProvider = new ItemGroupProvider(dbUniversal);
			GlobalVars.GlobalListItemGroups = itemGroupProvider.GetAll();
			TaxGroupProvider taxGroupProvider = new TaxGroupProvider(dbUniversal);
			GlobalVars.GlobalListTaxesGroups = taxGroupProvider.GetAll();
			TaxProvider taxProvider = new TaxProvider(dbUniversal);
			GlobalVars.GlobalListTaxes = taxProvider.GetAll();
			GlobalVars.LoadCurrency(dbUniversal);
			bool hasPromotion = false;
			List<DibalItem2> dibalItems = new List<DibalItem2>();
			DibalItem2 dibalItem;
			// These values stay the same for every record: operation 'M', zero extra fields, an
			// empty message and ten '0' characters in each date field.
			char operation = 'M';
			int pLUBase = 0;
			int pluKey = 0;
			double sellPrice = 0.0;
			string itemName = string.Empty;
			string scaleMessage = string.Empty;
			int itemTypeCode = 0;
			int extraField1 = 0;
			int extraField2 = 0;
			int extraField3 = 0;
			int extraField4 = 0;
			double offerPromPrice = 0.0;
			string lastSellDate = new string('0', 10);
			string offerPromDateLimit = new string('0', 10);
			double offerPromNumber = 0.0;
			string barcode = string.Empty;
			int extraField5 = 0;
			int barcodeType = 0;
			int extraField6 = 0;
			string labelGonderPlace = string.Empty;
			// Counts only items that were actually added, because items with a PLU of zero or
			// below skip the increment.
			int itemIndex = 0;
			foreach (ItemBE itemBE in GlobalVars.GlobalListItemBE)
			{
				if (itemBE.PLU <= 0)
				{
					continue;
				}
				pLUBase = itemBE.PLU;
				// The first 999 added items use their PLU as key. From the 1000th on (itemIndex
				// 999) the key is 0.
				pluKey = ((itemIndex < 999) ? itemBE.PLU : 0);
				sellPrice = decimal.ToDouble(itemBE.RetailPrice1);
				decimal promoPercentage = GenericScalesUtils.VerifyItemPromo(dbUniversal, itemBE, out var useAnotherPrice);
				if (promoPercentage > decimal.Zero && promoPercentage <= 100m)
				{
					hasPromotion = true;
					// The offer price is the retail price minus the discount rounded away from
					// zero. Example: 9.99 at 15% with 2 decimal places gives 1.4985, which rounds
					// to 1.50, so the offer price is 8.49.
					offerPromPrice = Convert.ToDouble(itemBE.RetailPrice1 - Math.Round(itemBE.RetailPrice1 * promoPercentage / 100m, GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero));
				}
				else
				{
					offerPromPrice = 0.0;
				}
				// Descriptions of 25 or more characters keep their first 23, and those of 24 or
				// fewer are kept whole. Diacritics are removed afterwards.
				if (itemBE.Description.Length > 24)
				{
					itemName = Utils.Utils.RemoveDiacritics(itemBE.Description.Substring(0, 23));
				}
				else
				{
					itemName = Utils.Utils.RemoveDiacritics(itemBE.Description);
				}
				if (itemBE.ItemType == (int)ItemType.Weight)
				{
					itemTypeCode = 0;
				}
				else
				{
					itemTypeCode = 1;
				}
				if (!string.IsNullOrEmpty(itemBE.Barcode))
				{
					barcode = itemBE.Barcode;
					// Placeholder characters fill the variable part: 'H' WeightChars times for
					// type 2, 'X' or 'E' ValueChars times for types 1 and 3. Example: a 7-digit
					// type 2 barcode with WeightChars 6 grows to 13 characters and is cut to 12.
					if (itemBE.BarcodeType == 2)
					{
						barcode += new string('H', IniFile.WeightChars);
					}
					else if (itemBE.BarcodeType == 1)
					{
						barcode += new string('X', IniFile.ValueChars);
					}
					else if (itemBE.BarcodeType == 3)
					{
						barcode += new string('E', IniFile.ValueChars);
					}
					if (barcode.Length > 12)
					{
						barcode = barcode.Substring(0, 12);
					}
				}
				else
				{
					// The reset is required because barcode is reused across iterations. Without
					// it, an item with no barcode would inherit the previous item's barcode.
					barcode = string.Empty;
				}
				dibalItem = new DibalItem2(operation, pLUBase, pluKey, sellPrice, itemName, scaleMessage, itemTypeCode, extraField1, extraField2, extraField3, extraField4, offerPromPrice, lastSellDate, offerPromDateLimit, offerPromNumber, barcode, extraField5, barcodeType, extraField6, labelGonderPlace);
				dibalItems.Add(dibalItem);
				itemIndex++;
			}
			if (dibalItems.Count == 0)
			{
				functionResponse.AppendError(Language.Translate(45630));
				return functionResponse;
			}
			DibalScale[] scales = new DibalScale[1] { dibalScale };
			DibalItem2[] items = new DibalItem2[dibalItems.Count];
			items = dibalItems.ToArray();
			string result = Marshal.PtrToStringAnsi(DibalscopDLL.ItemsSend2(scales, scales.Length, items, items.Length, 0, 2));
			functionResponse = GetResult(result);
			if (functionResponse.Success && hasPromotion)
			{
				functionResponse.ResponseData = new ScaleResponse
				{
					Data = Language.Translate(41197),
					DataType = typeof(string)
				};
			}
			return functionResponse;
		}

		/// <summary>
		/// Exactly "OK" means success, and "No commL.dll" becomes that single error. Anything else
		/// is split on ';' and every piece is appended as an error, so "A;B;" gives errors A, B and
		/// an empty one.
		/// </summary>
		private FunctionResponse<ScaleResponse> GetResult(string result)
		{
			FunctionResponse<ScaleResponse> functionResponse = new FunctionResponse<ScaleResponse>();
			if (result == "OK")
			{
				functionResponse.Success = true;
				return functionResponse;
			}
			if (result == "No commL.dll")
			{
				functionResponse.AppendError("No commL.dll");
				return functionResponse;
			}
			string[] errors = result.Split(';');
			for (int i = 0; i < errors.Length; i++)
			{
				functionResponse.AppendError(errors[i]);
			}
			return functionResponse;
		}
	}
}
