/*
 * Defines value-type building blocks shared by entities: prices that keep net and tax-included
 * amounts side by side, five-line price sets, chained discount percentages, and internal and
 * external document keys. The external key can be packed into and parsed from a
 * semicolon-separated string and checked for completeness. Because these are structs, reading one
 * through a property yields a copy, so a change to a member has to be written back through the
 * property.
 */
using System;
using RalnoRa.Utils;
namespace RalnoRa.Entities
{
	public static class CommonStructures
	{
		/// <summary>
		/// Net and tax-included amounts are stored independently and never derived from each other,
		/// so callers must keep both consistent.
		/// </summary>
		public struct Price
		{
			private decimal _taxIncludedPrice;

			private decimal _netPrice;

			public decimal NetPrice
			{
				get
				{
					return this._netPrice;
				}
				set
				{
					this._netPrice = value;
				}
			}
			public decimal TaxIncludedPrice
			{
				get
				{
					return this._taxIncludedPrice;
				}
				set
				{
					this._taxIncludedPrice = value;
				}
			}
			/// <summary>
			/// Selects one of the two stored amounts without calculating anything.
			/// </summary>
			public decimal GetPrice(bool taxIncluded)
			{
				return taxIncluded ? this._taxIncludedPrice : this._netPrice;
			}
		}
		public struct PriceLines
		{
			private CommonStructures.Price _line1;

			private CommonStructures.Price _line2;

			private CommonStructures.Price _line3;

			private CommonStructures.Price _line4;

			private CommonStructures.Price _line5;

			public CommonStructures.Price Line1
			{
				get
				{
					return this._line1;
				}
				set
				{
					this._line1 = value;
				}
			}
			public CommonStructures.Price Line2
			{
				get
				{
					return this._line2;
				}
				set
				{
					this._line2 = value;
				}
			}
			public CommonStructures.Price Line3
			{
				get
				{
					return this._line3;
				}
				set
				{
					this._line3 = value;
				}
			}
			public CommonStructures.Price Line4
			{
				get
				{
					return this._line4;
				}
				set
				{
					this._line4 = value;
				}
			}
			public CommonStructures.Price Line5
			{
				get
				{
					return this._line5;
				}
				set
				{
					this._line5 = value;
				}
			}
			/// <summary>
			/// Always returns five elements in order Line1 to Line5; an unset line contributes the
			/// default of zero.
			/// </summary>
			public decimal[] ToArray(bool taxIncluded)
			{
				decimal[] result;
				if (taxIncluded)
				{
					result = new decimal[]
					{
						this._line1.TaxIncludedPrice,
						this._line2.TaxIncludedPrice,
						this._line3.TaxIncludedPrice,
						this._line4.TaxIncludedPrice,
						this._line5.TaxIncludedPrice
					};
				}
				else
				{
					result = new decimal[]
					{
						this._line1.NetPrice,
						this._line2.NetPrice,
						this._line3.NetPrice,
						this._line4.NetPrice,
						this._line5.NetPrice
					};
				}
				return result;
			}
		}
		public struct DiscountPercentage
		{
			/// <summary>
			/// Computed from the three stored percentages rather than held in a field of its own.
			/// </summary>
			[DBField(false)]
			public decimal TotalPercentage
			{
				// Applies the three discounts one after another to a base of 1000 and reports the
				// combined reduction as a percentage. For example, 10, 10 and 0 give 900, then
				// 810, then 810, so the total is 100 × 190 / 1000 = 19.
				get
				{
					decimal afterFirst = new decimal(1000) - this.Percentage1 / new decimal(100) * new decimal(1000);
					decimal afterSecond = afterFirst - this.Percentage2 / new decimal(100) * afterFirst;
					decimal afterThird = afterSecond - this.Percentage3 / new decimal(100) * afterSecond;
					return new decimal(100) * (new decimal(1000) - afterThird) / new decimal(1000);
				}
				set
				{
					// Assigning a different total replaces the chain with a single discount in
					// Percentage1; assigning the value it already yields leaves the three parts
					// unchanged.
					if (this.TotalPercentage != value)
					{
						this.Percentage1 = value;
						this.Percentage2 = new decimal(0);
						this.Percentage3 = new decimal(0);
					}
				}
			}
			[DBField("DiscountPercent1")]
			public decimal Percentage1
			{
				get;
				set;
			}
			[DBField("DiscountPercent2")]
			public decimal Percentage2
			{
				get;
				set;
			}
			[DBField("DiscountPercent3")]
			public decimal Percentage3
			{
				get;
				set;
			}
		}
		public struct DocumentPrimaryKey
		{
			public int Series
			{
				get;
				set;
			}
			public int Type
			{
				get;
				set;
			}
			public int Number
			{
				get;
				set;
			}
		}
		public struct ExternalDocumentPrimaryKey
		{
			/// <summary>
			/// Accepted shapes: "M" needs a positive number, series and invoice type; "D" needs
			/// these plus KeyId; "P" or "I" passes only when ConcatenatedString is empty, meaning
			/// Series or InvoiceType is empty; an empty source needs number, series, type, KeyId
			/// and CreationDate. Any other combination is invalid.
			/// </summary>
			public bool IsValid
			{
				get
				{
					bool result;
					if (!string.IsNullOrEmpty(this.SourceBilling) && this.SourceBilling.Equals("M") && this.Number > 0 && !string.IsNullOrEmpty(this.Series) && !string.IsNullOrEmpty(this.InvoiceType))
					{
						result = true;
					}
					else
					{
						if (!string.IsNullOrEmpty(this.SourceBilling) && this.SourceBilling.Equals("D") && this.Number > 0 && !string.IsNullOrEmpty(this.Series) && !string.IsNullOrEmpty(this.InvoiceType) && !string.IsNullOrEmpty(this.KeyId))
						{
							result = true;
						}
						else
						{
							if (!string.IsNullOrEmpty(this.SourceBilling) && (this.SourceBilling.Equals("P") || this.SourceBilling.Equals("I")) && string.IsNullOrEmpty(this.ConcatenatedString))
							{
								result = true;
							}
							else
							{
								if (string.IsNullOrEmpty(this.SourceBilling) && this.Number > 0 && !string.IsNullOrEmpty(this.Series) && !string.IsNullOrEmpty(this.InvoiceType) && !string.IsNullOrEmpty(this.KeyId) && !string.IsNullOrEmpty(this.CreationDate))
								{
									result = true;
								}
								else
								{
									result = false;
								}
							}
						}
					}
					return result;
				}
			}
			public string Expression
			{
				get
				{
					// Text is produced only for "D" and "M" sources. For example, type "FT",
					// source "M", series "A" and number 5 give "FTM A/5".
					if (!string.IsNullOrEmpty(this.Series) && !string.IsNullOrEmpty(this.InvoiceType))
					{
						if ("D".Equals(this.SourceBilling))
						{
							return this.InvoiceType + this.SourceBilling + " " + this.KeyId + " " + this.Series + "/" + this.Number;
						}
						if ("M".Equals(this.SourceBilling))
						{
							return this.InvoiceType + this.SourceBilling + " " + this.Series + "/" + this.Number;
						}
					}
					return string.Empty;
				}
			}
			public string ConcatenatedString
			{
				get
				{
					string result;
					// Writes six fields in the order the setter reads them back, followed by a
					// trailing ';'. Null fields appear as empty text.
					if (!string.IsNullOrEmpty(this.Series) && !string.IsNullOrEmpty(this.InvoiceType))
					{
						result = this.Series + ";" + this.Number + ";" + this.CreationDate + ";" + this.InvoiceType + ";" + this.SourceBilling + ";" + this.KeyId + ";";
					}
					else
					{
						result = string.Empty;
					}
					return result;
				}
				set
				{
					// A null value behaves like an empty one and resets every field. Extra
					// elements, including the empty one produced by the trailing ';', are ignored.
					string[] array = (value == null) ? new string[0] : value.Split(new char[]
					{
						';'
					});
					int num;
					if (array.Length > 0)
					{
						this.Series = array[0];
					}
					else
					{
						this.Series = string.Empty;
					}
					// A missing or non-numeric second field leaves Number at 0.
					if (array.Length > 1 && int.TryParse(array[1], out num))
					{
						this.Number = num;
					}
					else
					{
						this.Number = 0;
					}
					if (array.Length > 2)
					{
						this.CreationDate = array[2];
					}
					else
					{
						this.CreationDate = string.Empty;
					}
					if (array.Length > 3)
					{
						this.InvoiceType = array[3];
					}
					else
					{
						this.InvoiceType = string.Empty;
					}
					if (array.Length > 4)
					{
						this.SourceBilling = array[4];
					}
					else
					{
						this.SourceBilling = string.Empty;
					}
					if (array.Length > 5)
					{
						this.KeyId = array[5];
					}
					else
					{
						this.KeyId = string.Empty;
					}
				}
			}
			public string DocumentIdentifier
			{
				get
				{
					string result;
					// Requires KeyId, series and a positive number, giving text such as "K1 A/5";
					// otherwise it returns empty.
					if (!string.IsNullOrEmpty(this.KeyId) && !string.IsNullOrEmpty(this.Series) && this.Number > 0)
					{
						result = this.KeyId + " " + this.Series + "/" + this.Number;
					}
					else
					{
						result = string.Empty;
					}
					return result;
				}
			}
			public string Series
			{
				get;
				set;
			}
			public int Number
			{
				get;
				set;
			}
			public string CreationDate
			{
				get;
				set;
			}
			public string InvoiceType
			{
				get;
				set;
			}
			public string KeyId
			{
				get;
				set;
			}
			public string SourceBilling
			{
				get;
				set;
			}
		}
		public struct PriceAndDiscounts
		{
			/// <summary>
			/// Returned as a copy, so to change one member, read the price, modify it, then assign
			/// it back.
			/// </summary>
			public CommonStructures.Price Prices
			{
				get;
				set;
			}
			public CommonStructures.DiscountPercentage Discounts
			{
				get;
				set;
			}
		}
		public struct NegativeLinesStruct
		{
			public int DocumentTypeId;
			public int SerieId;
			public int Number;
		}
	}
}
