/*
 * Stores barcode masks for items with attributes and uses them to read, check and build barcodes.
 * Each barcode is an item key followed by fixed-width attribute value ids and, optionally, a check
 * digit. Through IConfig the object is saved and restored as JSON under a fixed id. Parse picks
 * masks by total length and prefix, then looks the key up in the global barcode and item
 * dictionaries. IsValid and GetBarcode instead select masks whose ItemKeyLength equals the given
 * string's length and compare attribute ids through AttributesAreTheSame.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Utils;
using System.Linq;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
	public class ItemAttributeBarcodeMasks : IConfig
	{
		private ObservableCollection<ItemAttributeBarcodeMask> _listBarcodeMasks;

		public ItemAttributeBarcodeMasks()
		{
			this._listBarcodeMasks = new ObservableCollection<ItemAttributeBarcodeMask>();
		}

		string IConfig.Id
		{
			get{
				return "ItemAttributeBarcodeConfig";
			}
		}

		string IConfig.SecondaryId
		{
			get{
				return "";
			}
		}

		string IConfig.Serialize()
		{
			if (this != null)
			{
				return JsonConvert.SerializeObject(this);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Returns false when the text is not valid JSON or parses to null, leaving the current
		/// list in place; otherwise the list is taken from the parsed copy.
		/// </summary>
		bool IConfig.Deserialize(string objectString)
		{
			ItemAttributeBarcodeMasks tMasks;
			try
			{
				tMasks = JsonConvert.DeserializeObject <ItemAttributeBarcodeMasks> (objectString);
			}
			catch (Exception)
			{
				return false;
			}

			if (tMasks != null)
			{
				this._listBarcodeMasks = tMasks.ListBarcodeMasks;
				return true;
			}
			else
			{
				return false;
			}
		}
		#region Public Properties

		public ObservableCollection<ItemAttributeBarcodeMask> ListBarcodeMasks 
		{
			get
			{
				return this._listBarcodeMasks;
			}
			set
			{
				this._listBarcodeMasks = value;
			}
		}

		#endregion

		/// <summary>
		/// A mask fits when its TotalLength equals the barcode length and its prefix is blank or
		/// begins the barcode, ignoring case. For example, a 13-character barcode starting with "2"
		/// fits a mask of TotalLength 13 and prefix "2". The barcode must not be null.
		/// </summary>
		private List<ItemAttributeBarcodeMask> FindCompatible(string barcode)
		{
			return (from x in _listBarcodeMasks where (x.TotalLength == barcode.Length) && ((string.IsNullOrWhiteSpace (x.Prefix)) || barcode.StartsWith (x.Prefix, StringComparison.InvariantCultureIgnoreCase)) select x).ToList ();
		}

		/// <summary>
		/// Tries candidate masks in list order. A key that is not a known barcode, or that is a
		/// known barcode but not a Variant, moves on to the next mask. The first Variant key stops
		/// the search and gets whatever attribute values were read, possibly none. The result is
		/// null when no mask's key is found at all.
		/// </summary>
		public ItemBarcodeBE Parse(string barcode)
		{
			List<ItemAttributeBarcodeMask> maskCandidates = this.FindCompatible (barcode);
			ItemBarcodeBE newItemBarcode = null;
			if (maskCandidates != null) {
				foreach (ItemAttributeBarcodeMask iabm in maskCandidates) {
					newItemBarcode = null;
					string itemKeyToSearch = barcode.Substring (0, iabm.ItemKeyLength);

					List<ItemAttributeElement> extractedAttributeElements = new List<ItemAttributeElement> ();

					if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey (itemKeyToSearch)) {
						newItemBarcode = GlobalVars.GlobalDictionaryItemBarcodes [itemKeyToSearch].Clone();

						if (newItemBarcode.BarcodeType == (int)ItemBarcodeTBE.Variant) {
							if (GlobalVars.GlobalDictionaryItems.ContainsKey (newItemBarcode.ItemKeyId)) {
								ItemBE tItem = GlobalVars.GlobalDictionaryItems [newItemBarcode.ItemKeyId];
								if (tItem.AttributeInfo != null && tItem.AttributeInfo.HasAttributes && AttributesAreTheSame (tItem.AttributeInfo.Attributes, iabm.Attributes)) {
									// Digits are read right after the item key, in mask order;
									// e.g. key length 6 with attributes of 3 and 2 digits reads
									// positions 6-8, then 9-10. The counter advances only when the
									// digits parse to an id listed among that attribute's values.
									int barcodeBitCounter = iabm.ItemKeyLength;
									foreach (ItemAttribute att in iabm.Attributes) {

										string tempStringDigits = barcode.Substring (barcodeBitCounter, att.BarcodeDigits);

										ItemAttribute itemAtt = tItem.AttributeInfo.Attributes.FirstOrDefault (x => x.Id == att.Id);

										if (itemAtt == null) {
											continue;
										}

										int attributeValueId;
										if (int.TryParse (tempStringDigits, out attributeValueId)) {

											if (itemAtt.Values.FirstOrDefault (x => x.Id == attributeValueId) != null) {
												extractedAttributeElements.Add (new ItemAttributeElement (att.Id, attributeValueId));
												barcodeBitCounter += att.BarcodeDigits;
											}
										}
									}
								}

								// Reorders the extracted values to follow the item's attribute
								// order rather than the mask's.
								if (extractedAttributeElements != null && extractedAttributeElements.Count > 0) {
									List<ItemAttributeElement> tempOrderedExtractedAttributeElements = new List<ItemAttributeElement> ();
									foreach (ItemAttribute att in tItem.AttributeInfo.Attributes) {
										ItemAttributeElement tempAttElement = extractedAttributeElements.FirstOrDefault (x => x.ItemAttributeId == att.Id);
										if (tempAttElement != null) {
											tempOrderedExtractedAttributeElements.Add (tempAttElement);
										}
									}
									extractedAttributeElements = tempOrderedExtractedAttributeElements;
								}
							}
						} else {
							continue;
						}
					}

					if (newItemBarcode != null) {
						newItemBarcode.Attributes = extractedAttributeElements;
						break;
					}
				}
			}

			return newItemBarcode;
		}

		/// <summary>
		/// Succeeds only if some mask of the same ItemKeyLength has the same attribute ids. A mask
		/// with UseCheckDigit also needs an all-digit barcode. When only such masks matched a
		/// non-digit barcode, the error asks for digits only.
		/// </summary>
		public FunctionResponse IsValid(string barcode, List<ItemAttribute> attributes)
		{
			FunctionResponse returnFR = new FunctionResponse{ Success = true, CanShowErrorMessage = true };

			if (string.IsNullOrWhiteSpace (barcode)) {
				returnFR.Success = false;
				returnFR.ErrorList.Add ("Código de barras vazio.");
				return returnFR;
			}

			List<ItemAttributeBarcodeMask> maskCandidates = (from x in _listBarcodeMasks where (x.ItemKeyLength == barcode.Length) select x).ToList ();

			if (maskCandidates == null || maskCandidates.Count == 0) {
				returnFR.Success = false;
				returnFR.ErrorList.Add ("Não foi encontrada nenhuma máscara de código de barras compatível com o indicado.");
				return returnFR;
			}

			bool exactMatch = false;
			bool usingCheckDigit = false;
			foreach (ItemAttributeBarcodeMask temp in maskCandidates) {
				if (AttributesAreTheSame (attributes, temp.Attributes)) {
					if (temp.UseCheckDigit) {
						if (barcode.All (char.IsDigit)) {
							exactMatch = true;
							break;
						} else {
							usingCheckDigit = true;
							continue;
						}
					} else {
						exactMatch = true;
						break;
					}
				}
			}

			if (!exactMatch) {
				if (usingCheckDigit) {
					returnFR.ErrorList.Add ("Foi encontrada uma máscara de código de barras correspondente, mas que usa check digit, por favor use apenas números.");
				} else {
					returnFR.ErrorList.Add ("Não foi encontrado nenhuma máscara de código de barras com os mesmos atributos.");
				}
				returnFR.Success = false;
				return returnFR;
			}

			return returnFR;
		}

		/// <summary>
		/// Checks whether the attributes are the same.
		/// Compares items using a foreach element with its Id a list of ItemAttributes, then compares them to another list of ItemAttributes.
		/// </summary>
		/// <returns><c>true</c>, if all the elements on first list belong to the second list, <c>false</c> otherwise.</returns>
		/// <param name="itemAttributes">Item attributes.</param>
		/// <param name="maskAttributes">Mask attributes.</param>
		private bool AttributesAreTheSame(List<ItemAttributeElement> itemAttributes, List<ItemAttribute> maskAttributes)
		{
			if (itemAttributes.Count != maskAttributes.Count) {
				return false;
			} else {

				foreach (ItemAttributeElement att in itemAttributes) {
					if (!maskAttributes.Exists (x => x.Id == att.ItemAttributeId)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Same test for two ItemAttribute lists: equal counts, and every id of the first found in
		/// the second. With no duplicate ids this means the same set, in any order.
		/// </summary>
		private bool AttributesAreTheSame(List<ItemAttribute> itemAttributes, List<ItemAttribute> maskAttributes)
		{
			if (itemAttributes.Count != maskAttributes.Count) {
				return false;
			} else {

				foreach (ItemAttribute att in itemAttributes) {
					if (!maskAttributes.Exists (x => x.Id == att.Id)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Uses the first mask whose ItemKeyLength equals the key length and whose attribute ids
		/// match. Each value id is left-padded with zeros to BarcodeDigits, without truncating
		/// longer ids, then a check digit is appended if the mask asks for one. E.g. key "ABC123"
		/// with values 7 (3 digits) and 12 (2 digits) gives "ABC12300712". An empty key or no
		/// matching mask gives "".
		/// </summary>
		public string GetBarcode(string barcode, List<ItemAttributeElement> attributeElements)
		{
			string barcodeToReturn = "";

			if (!string.IsNullOrEmpty (barcode)) {
				List<ItemAttributeBarcodeMask> maskCandidates = (from x in _listBarcodeMasks where (x.ItemKeyLength == barcode.Length) select x).ToList ();
				if (maskCandidates != null && maskCandidates.Count > 0) {
					foreach (ItemAttributeBarcodeMask tMask in maskCandidates) {
						if (AttributesAreTheSame (attributeElements, tMask.Attributes)) {
							barcodeToReturn += barcode;
							string tString;

							foreach (ItemAttribute ia in tMask.Attributes) {
								ItemAttributeElement attElem = attributeElements.FirstOrDefault (x => x.ItemAttributeId == ia.Id);
								if (attElem != null) {
									tString = attElem.ItemAttributeValueId.ToString ();
									barcodeToReturn += tString.PadLeft (ia.BarcodeDigits, '0');
								} else {
									return "";
								}
							}

							if (tMask.UseCheckDigit) {
								string checkdigit = BarcodeGenerator.CalculateCheckDigit (barcodeToReturn);
								barcodeToReturn += checkdigit;
							}
							break;
						}


					}

				}
			}
			return barcodeToReturn;
		}
	}
}
