/*
 * Reads a weight string from a checkout scale chosen by driver number, and writes the item list as
 * a fixed-width text file for a scale. ReadWeight builds the scale through
 * WeightCheckoutScaleFactory, gives the item price to scales that need it, and then reads through
 * a driver-specific path. Short readings and other failures are rethrown as exceptions with
 * translated messages, while UnstableWeightReadingException passes through unchanged.
 * ExportFilizola deletes any existing file and rewrites it with one line per item from
 * GlobalVars.GlobalListItemBE.
 */
using System;
using System.Text;
using RalnoRa.PosDevices;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using System.IO;
using RalnoRa.PosDevices.CheckoutScales;
using RalnoRa.Exceptions;
using System.IO.Ports;
using static RalnoRa.PosDevices.ScalesLarge;
using RalnoRa.Scales;
using NLog;

namespace RalnoRa.Business
{
    public class WeighingScaleManager
    {
        /// <summary>
        /// Checkout scale drivers by the number kept in the terminal's TradeBalanceDriver.
        /// </summary>
        public enum ScaleDriver
        {
            /// <summary>Read through the generic scale configuration; needs no serial port.</summary>
            MercuryAPIScale = 30
        }

        public string ReadWeight(int type,int attempts, decimal itemPrice = 0)
        {
            string weight;
            // The factory scale is created for every type, including type 8, so the catch below
            // can close its serial port.
            var scale = WeightCheckoutScaleFactory.Create(type);
            var weightWithItemPriceScale = scale as WeightWithItemPriceCheckoutScale;
            if (weightWithItemPriceScale != null)
            {
                weightWithItemPriceScale.SetItemPrice(itemPrice);
            }
            try
            {
                switch (type)
                {
                    case 8:
                        // Type 8 reads a RubyDelta on the configured port, ignoring attempts and
                        // the factory scale.
                        weight = new ScalesLarge.RubyDelta(IniFile.TerminalConfiguration.TradeBalancePort).GetWeight();
                        break;
                    case 30:
                      
                        // Type 30 reads through GenericScaleManager when generic scales are
                        // configured; a failed read gives null, which skips the length check and
                        // is returned as null.
                        var scalesConf = GenericScaleManager.Scales;
                        if (scalesConf != null && scalesConf.Count > 0)
                        {
                            weight = new Func<string>(() =>
                            {
                                var fncResult = new GenericScaleManager().ReadWeight();
                                if (!fncResult.Success)
                                    return null;

                                return fncResult.ResponseData;
                            })()
;

                        }
                        else
                        {
                            weight = scale.GetWeight(attempts);
                        }
                        break;
                    default:
                        weight = scale.GetWeight(attempts);
                        break;
                }

                // A reading shorter than 7 characters is refused; this exception is caught by the
                // general catch below and rethrown wrapped in message 10651.
                if (weight != null && weight.Length < 7)
                {
                    Console.WriteLine("Scale: " + weight);
                    throw new Exception(Language.Translate(10650));
                }
            }
            catch (UnstableWeightReadingException)
            {
              
                throw;
            }
            catch (Exception dpe)
            {
                // Closes the scale's own port if it is open, so a failed read does not leave it
                // open.
                if (scale != null)
                {
                    var serialPort = scale.OwnSerialPort;
                    if (serialPort!=null && serialPort.IsOpen)
                    {
                        scale.OwnSerialPort.Close();
                    }
                }
                Log.Write(dpe);
                throw new Exception(Language.Translate(10651), dpe);
            }
            return weight;
        }
        /// <summary>
        /// Each written line holds the id as 6 digits, P for weight items or U for others, the
        /// description cut or padded to 22 characters, and the price digits with no separator,
        /// ending in CRLF.
        /// </summary>
        public void ExportFilizola(string pathfilename)
        {
            string lsLine = "\r\n";

            var StringBuilder = new StringBuilder();

            // delete file
            try
            {
                // If the old file cannot be deleted, the error is logged and rethrown and nothing
                // is written.
                if (File.Exists(pathfilename))
                {
                    File.Delete(pathfilename);
                }
            }
            catch (Exception dpe)
            {
                Utils.Log.Write(dpe);
                throw;
            }

            // get file contents
            foreach (ItemBE item in GlobalVars.GlobalListItemBE)
            {
                int id;
                // Items whose KeyId is not an integer are skipped.
                if (!int.TryParse(item.KeyId, out id))
                {
                    continue;
                }
                // Ids 9000 to 9099 are kept for weight (P) items; other items there are left out.
                if (id < 9000 || id > 9099 || item.ItemType == (int)ItemType.Weight)
                {
                    StringBuilder.Append(id.ToString("000000"));
                    if (item.ItemType == (int)ItemType.Weight)
                    {
                        StringBuilder.Append("P"); // peso
                    }
                    else
                    {
                        StringBuilder.Append("U");  // unidade
                    }

                    if (item.Description.Length > 22)
                    {
                        StringBuilder.Append(item.Description.Substring(0, 22));
                    }
                    else
                    {
                        StringBuilder.Append(item.Description.PadRight(22,' '));
                    }

                    // Example: price 3.5 formats as 00003.50 and becomes 0000350, so item 42, a
                    // unit item named Bread, gives 000042U, then Bread padded to 22 characters,
                    // then 0000350.
                    var price = item.RetailPrice1.ToString("00000.00");
                    // Both separators are removed so the digits come out the same whether the
                    // culture writes a comma or a point.
                    price = price.Replace(",", "");
                    price = price.Replace(".", "");
                    StringBuilder.Append(price);
                    StringBuilder.Append(lsLine);
                }
            }

            // Create a file to write to 
            try
            {
                // Encoding.UTF8 makes File.WriteAllText write a byte order mark at the start of
                // the file.
                File.WriteAllText(pathfilename, StringBuilder.ToString(), Encoding.UTF8);
            }
            catch (Exception dpe)
            {
                Utils.Log.Write(dpe);
                throw;
            }
        }
    }
}
