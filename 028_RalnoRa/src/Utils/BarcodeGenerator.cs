namespace RalnoRa.Utils
{
    using System;
    using System.Collections.Generic;
    using RalnoRa.Entities;

    //General classes to generate and/or validate barcodes
    //this class takes care of EAN8 and EAN13

    /// <summary>
    /// Barcode Generator routines
    /// Supports 2 codification standards: EAN-13 and EAN-8
    /// EAN-13, a.k.a. International Article Number or European Article Numbering (EAN), is the European version 
    /// of the Uniform Product Code (UPC) developed by GS1 (Global Standards 1).
    /// </summary>
    public static partial class BarcodeGenerator
    {
        /////////////
        //The barcode values are unique for each country
        //	Portugal	560
        //	Spain	    840
        //	Brazil	    790
        /////////////

        public static Dictionary<string, int> CountryBarCodePrefixList = new Dictionary<string, int>() {
        { "PT" , 560 },
        { "ES" , 840 },
        { "BR" , 790}};

        /// <summary>
        /// Returns the prefix for the configured language, or 200 when the language has no entry.
        /// </summary>
        public static int CountryBarCodePrefix()
        {
            if (BarcodeGenerator.CountryBarCodePrefixList.ContainsKey(RalnoRa.Utils.IniFile.Lang))
            {
                return BarcodeGenerator.CountryBarCodePrefixList[RalnoRa.Utils.IniFile.Lang];
            }

            return 200;
        }

        /// <summary>
        /// Generate a new barcode based on the specified barcode type and country prefix
        /// </summary>
        /// <param name="barcodeType">The barcode type to be generated</param>
        /// <param name="prefix">The prefix we want to use for the generation. If null, the country prefix replaces the start of the returned barcode</param>
        /// <returns></returns>
        public static string GenerateItemKeyIdAndBarcode(BarCodeFormat barcodeType, out string barcode, string prefix = null)
        {
            // The returned id keeps the generated digits. Only the out barcode gets the country
            // prefix.
            string barcodeId = Generate(barcodeType, prefix);
            barcode = barcodeId;

            if (prefix == null)
            {
                prefix = CountryBarCodePrefix().ToString();
                // Overwrites as many leading digits as the prefix has and recomputes the check
                // digit. For example, "1234567890128" with prefix "560" gives "560456789012"
                // followed by its check digit.
                barcode = String.Format("{0}{1}", prefix, barcode.Substring(prefix.Length, barcode.Length - prefix.Length - 1));
                barcode += CalculateCheckDigit(barcode);
            }

            return barcodeId;
        }

        /// <summary>
        /// Gives a new item an EAN-13 barcode that starts with the country prefix. With
        /// generateKeyId the item's key becomes the same code.
        /// </summary>
        public static void ProcessBarcodeGeneration(ItemBE item, bool generateKeyId = false)
        {
            string barcode = Generate(BarCodeFormat.EAN_13, CountryBarCodePrefix().ToString());
            item.Barcode = barcode;
            if (generateKeyId)
            {
                item.KeyId = barcode;
            }
        }

        /// <summary>
        /// Generate a new barcode based on the specified barcode type and prefix
        /// </summary>
        /// <param name="barcodeType">The barcode type to be generated</param>
        /// <param name="prefix">The prefix we want to use for the generation</param>
        /// <returns></returns>
        public static string Generate(BarCodeFormat barcodeType, string prefix = null)
        {
            switch (barcodeType)
            {
                case BarCodeFormat.EAN_13:
                    return Generate_EAN_13(prefix);
                case BarCodeFormat.EAN_8:
                    return Generate_EAN_8(prefix);
                default:
                    break;
            }
            // Returns null for any format other than EAN-13 and EAN-8.
            return null;
        }

        /// <summary>
        /// Verify if the specified code belongs to a valid barcode of the specified type
        /// </summary>
        /// <param name="barcodeType"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static Boolean Verify(BarCodeFormat barcodeType, string code)
        {
            if (String.IsNullOrEmpty(code))
            {
                return false;
            }

            // Other formats skip the length check and test only the last character as a check
            // digit.
            switch (barcodeType)
            {
                case BarCodeFormat.EAN_13:
                    if (code.Length != 13)
                    {
                        return false;
                    }
                    break;
                case BarCodeFormat.EAN_8:
                    if (code.Length != 8)
                    {
                        return false;
                    }
                    break;
            }

            // The last character must equal the check digit computed from all the characters
            // before it.
            foreach (char c in code)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return (code.Substring(code.Length - 1, 1) == CalculateCheckDigit(code.Substring(0, code.Length - 1)));
        }

        private static String Generate_EAN_13(string prefix = null)
        {
            // The prefix plus the random part must fit in 12 digits, leaving room for the check
            // digit.
            if (prefix != null && prefix.Length > 12)
            {
                return null;
            }

            String number = String.Empty;

            if (!String.IsNullOrEmpty(prefix))
            {
                number = prefix;
            }

            String tstr = DateTime.Now.Ticks.ToString();
            // Fills the rest with the trailing digits of the current tick count. With prefix
            // "560", the last 9 tick digits are added, then 1 check digit.
            number += tstr.Substring(tstr.Length - (12 - number.Length));
            number += CalculateCheckDigit(number);

            return number;
        }

        private static String Generate_EAN_8(string prefix = null)
        {
            if (prefix != null && prefix.Length > 7)
            {
                return null;
            }

            String number = String.Empty;

            if (!String.IsNullOrEmpty(prefix))
            {
                number = prefix;
            }

            Random rnd;
            rnd = new Random(Guid.NewGuid().GetHashCode());
            if (number.Length < 7)
            {
            // Highest number that fits the free positions. With no prefix this is 9999999, and
            // Next's upper bound is exclusive.
            int maxValue = (int)(Math.Pow(10, 7 - number.Length)) - 1;
            int rnd_number = rnd.Next(1, maxValue);
            // Zero-pads the random number to the free width, so the code is always 7 digits before
            // its check digit.
            string rnd_str = String.Format("{0:D" + (7 - number.Length).ToString() + "}", rnd_number);
            number += rnd_str;
            }
            number += CalculateCheckDigit(number);

            return number;
        }

        /// <summary>
        /// This algorithm is the same for both EAN and ISBN
        /// Doesn't matter the EAN standard used EAN8 or EAN13 just the partialCode
        /// Calculate the modulo 10 check digit (MOD10). The check digit is an extra digit added 
        /// to each barcode that is used to check against input errors.
        /// </summary>
        /// <param name="partialCode">The barcode code</param>
        /// <returns></returns>
        public static String CalculateCheckDigit(String partialCode)
        {
            /* Calculation Method
             * Value: 4 7 2 7 6 8
             * (1) The last digit is multiplied by 3, and going backwards the digits alternate between factor 1 and factor 3. 
             * Value: 4 7 2 7 6 8 
             * Factor: 1 3 1 3 1 3 
             * Result: 4 21 2 21 6 24 (Multiply the value by the factor.) 
             * (2) Add up the total for all the digits. 
             *      4+21+2+21+6+24=78 
             * (3) Divide the total by 10 and subtract the remainder (MOD10) from 10 . 
             *      78/10=7 (R8) 
             *      10-8=2 
             *      Value Check Digit is 2 valued (a result of 10 gives 0)
            */
            String partialNumber = partialCode;
            int result = 0;
            int value = 0;
            int factorOdd = 1;
            // Weights are set so the rightmost digit always gets factor 3, whatever the length.
            // For example, "472768" has even length, so indexes 1, 3 and 5 are tripled.
            int factorEven = 1;

            //if I have an even number of digits, then Even number are 3
            if (partialCode.Length % 2 == 0)
            {
                factorOdd = 3;
            }
            else
            {
                factorEven = 3;
            }

            for (int i = 0; i < partialCode.Length; i++)
            {
                // A character that is not a digit throws FormatException here.
                value = Convert.ToInt32(partialNumber.Substring(i, 1));
                if (i % 2 == 0)     //even
                {
                    result += value * factorEven; //if I have code with even number of digits, I start on odd number
                }
                else //odd
                {
                    result += value * factorOdd;
                }
            }

            int checkDigit = 0;
            // Continuing the example, a sum of 78 gives 10 - 8 = 2. A sum that is a multiple of 10
            // gives 0.
            checkDigit = 10 - (result % 10);
            if (checkDigit == 10)
            {
                checkDigit = 0;
            }

            return checkDigit.ToString();
        }

        /// <summary>
        /// Parses a barcode and retrieves an item that may be related to the barcode
        /// 
        /// Besides simple barcodes, several barcode formats are parsed:
        ///             - Weight valued barcodes
        ///             - Pre-valued barcodes
        ///             - Total valued barcodes
        /// 
        /// TValue barcodes: in this kind of barcodes we can encode the total to pay for this item.
        /// Imagine that a vendor will not pay more than 5 euros on a specific item and wants that the item will be label with 
        /// the total separately for each customer in the sense they are not all buying the same item, this way he will be able
        /// to print a barcode with the item and a total that embedds the value the customer wants to pay, in this way the vendor
        /// can print if necessary one label for each costumer holding its specific total in the barcode label
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static ItemBarcodeBE ParseBarcode(string barcode)
        {
            // Any failure, including a null barcode or a code shorter than a configured prefix, is
            // logged and returns null.
            try
            {
                ItemBarcodeBE ibbe = null;

                // Normalises case and the apostrophe-like characters and underscore to "-", so
                // lookups match the keys in the dictionary.
                barcode = barcode.ToUpper();
                barcode = barcode.Replace("'", "-").Replace("´", "-").Replace("`", "-").Replace("_", "-");

                if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(barcode))
                {
                    //for simple codes it is obvious, just fetch it from the dictionary
                    ibbe = GlobalVars.GlobalDictionaryItemBarcodes[barcode];
                }
                else
                {
                    // Only codes of 12 or more characters are tested as weight, value or
                    // total-value codes. The prefix types are tried in that order, and the first
                    // match wins.
                    if (barcode.Length >= 12)
                    {
                        //WITEM - Checks if it is a Weight valued barcode
                        string codePrefix = barcode.Substring(0, IniFile.WBarcodeChars);

                        //we need to catch if it is a W type barcode
                        if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(codePrefix) && GlobalVars.GlobalDictionaryItemBarcodes[codePrefix].BarcodeType == (int)BarcodeType.WEIGHT)
                        {
                            // The item taken from the shared dictionary is the one changed here,
                            // so the quantity set below stays on that cached item.
                            ibbe = GlobalVars.GlobalDictionaryItemBarcodes[codePrefix];
                            // The weight digits follow the prefix directly, IniFile.WeightChars
                            // long.
                            string weight = barcode.Substring(IniFile.WBarcodeChars, IniFile.WeightChars);
                            
                            //the whole part of the value might have less digits than the positions specified in the config, in this case we need to fill those positions
                            while (weight.Length - IniFile.WeightChars <= 0)
                            {
                                weight += "0";
                            }
                            
                            //now we introduce the decimal separator
                            weight = weight.Substring(0, IniFile.WDecimalPosition) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString() + weight.Substring(IniFile.WDecimalPosition);
                            ibbe.Quantity = Convert.ToDecimal(weight);

                            return ibbe;
                        }
                        else
                        {
                            //VITEM - Check if its a value a.k.a Pre-priced barcode
                            codePrefix = barcode.Substring(0, IniFile.VBarcodeChars);

                            if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(codePrefix) && GlobalVars.GlobalDictionaryItemBarcodes[codePrefix].BarcodeType == (int)BarcodeType.VALUE)
                            {
                                ibbe = GlobalVars.GlobalDictionaryItemBarcodes[codePrefix];
                                // The price digits follow the value prefix. They are read like the
                                // weight, with the V* settings.
                                string val = barcode.Substring(IniFile.VBarcodeChars, IniFile.ValueChars);

                                //the whole part of the value might have less digits than the positions specified in the config, in this case we need to fill those positions
                                while (val.Length - IniFile.ValueChars <= 0)
                                {
                                    val += "0";
                                }

                                //now we introduce the decimal separator
                                val = val.Substring(0, IniFile.VDecimalPosition) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString() + val.Substring(IniFile.VDecimalPosition);
                                // Sets the price on the cached item in the dictionary.
                                ibbe.RetailPrice = Convert.ToDecimal(val);

                                return ibbe;
                            }
                            else
                            {
                                //TVITEM - total value type barcode
                                codePrefix = barcode.Substring(0, IniFile.TVBarcodeChars);

                                if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(codePrefix) && GlobalVars.GlobalDictionaryItemBarcodes[codePrefix].BarcodeType == (int)BarcodeType.TVALUE)
                                {
                                    ibbe = GlobalVars.GlobalDictionaryItemBarcodes[codePrefix];
                                    // The total-value digits follow the TV prefix and fill the
                                    // item's retail price.
                                    string val = barcode.Substring(IniFile.TVBarcodeChars, IniFile.TValueChars);

                                    //the whole part of the value might have less digits than the positions specified in the config, in this case we need to fill those positions
                                    while (val.Length - IniFile.TValueChars <= 0)
                                    {
                                        val += "0";
                                    }

                                    //now we introduce the decimal separator
                                    val = val.Substring(0, IniFile.TVDecimalPosition) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString() + val.Substring(IniFile.TVDecimalPosition);
                                    ibbe.RetailPrice = Convert.ToDecimal(val);

                                    return ibbe;
                                }
                            }
                        }
                    }

                    //if not, return the item parsed with the item attribute mask
                    ibbe = GlobalVars.ItemAttributeMaskManager.Parse(barcode);
                }
                return ibbe;
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return null;
        }
    }
}
